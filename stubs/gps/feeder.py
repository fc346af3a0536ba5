#!/usr/bin/env python3
# Stand-in for a serial NMEA GPS receiver: creates a pty, links its slave end as the port name
# (e.g. COM1:) in the app's working folder, and writes GGA, RMC and GSA sentences computed from a
# track file of "lat;lon;alt" rows, one row per interval; it ends by itself after the last row.
import argparse
import datetime
import errno
import fcntl
import math
import os
import signal
import sys
import time
import tty


def checksum(body):
    c = 0
    for ch in body.encode("ascii"):
        c ^= ch
    return "%02X" % c


def sentence(body):
    return "$%s*%s\r\n" % (body, checksum(body))


def nmea_coord(value, deg_digits, pos, neg):
    hemi = pos if value >= 0 else neg
    value = abs(value)
    deg = int(value)
    minutes = (value - deg) * 60
    if round(minutes, 4) >= 60:
        deg += 1
        minutes = 0.0
    return "%0*d%07.4f" % (deg_digits, deg, minutes), hemi


def distance_bearing(lat1, lon1, lat2, lon2):
    r = 6371000.0
    p1, p2 = math.radians(lat1), math.radians(lat2)
    dp, dl = p2 - p1, math.radians(lon2 - lon1)
    a = math.sin(dp / 2) ** 2 + math.cos(p1) * math.cos(p2) * math.sin(dl / 2) ** 2
    d = 2 * r * math.atan2(math.sqrt(a), math.sqrt(1 - a))
    y = math.sin(dl) * math.cos(p2)
    x = math.cos(p1) * math.sin(p2) - math.sin(p1) * math.cos(p2) * math.cos(dl)
    return d, (math.degrees(math.atan2(y, x)) + 360) % 360


def sentences(now, lat, lon, alt, speed_knots, course):
    hms = now.strftime("%H%M%S.") + "%02d" % (now.microsecond // 10000)
    la, ns = nmea_coord(lat, 2, "N", "S")
    lo, ew = nmea_coord(lon, 3, "E", "W")
    gga = "GPGGA,%s,%s,%s,%s,%s,1,08,0.9,%.1f,M,47.0,M,," % (hms, la, ns, lo, ew, alt)
    rmc = "GPRMC,%s,A,%s,%s,%s,%s,%.1f,%.1f,%s,,,A" % (
        hms, la, ns, lo, ew, speed_knots, course, now.strftime("%d%m%y"))
    gsa = "GPGSA,A,3,04,05,09,12,17,20,23,25,,,,,1.6,0.9,1.3"
    return sentence(gga) + sentence(rmc) + sentence(gsa)


def read_track(path):
    rows = []
    with open(path) as f:
        for line in f:
            line = line.strip()
            if not line:
                continue
            lat, lon, alt = line.split(";")[:3]
            rows.append((float(lat), float(lon), float(alt)))
    return rows


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", default="COM1:", help="link name in the working folder")
    ap.add_argument("--track", required=True, help="file of lat;lon;alt rows")
    ap.add_argument("--dir", default=".", help="the app's working folder")
    ap.add_argument("--interval", type=float, default=1.0, help="seconds between fixes")
    args = ap.parse_args()

    rows = read_track(args.track)
    # A kill ends the feeder like the end of the track: the link goes away.
    signal.signal(signal.SIGTERM, lambda signum, frame: sys.exit(0))
    master, slave = os.openpty()
    tty.setraw(slave)
    # Nobody may be reading: drop sentences rather than block on a full pty.
    fcntl.fcntl(master, fcntl.F_SETFL, fcntl.fcntl(master, fcntl.F_GETFL) | os.O_NONBLOCK)
    link = os.path.join(args.dir, args.port)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print("%s -> %s, %d rows" % (link, os.ttyname(slave), len(rows)), flush=True)

    try:
        prev = None
        for lat, lon, alt in rows:
            start = time.monotonic()
            speed, course = 0.0, 0.0
            if prev is not None:
                d, course = distance_bearing(prev[0], prev[1], lat, lon)
                speed = d / args.interval / 0.514444  # m/s to knots
            prev = (lat, lon)
            data = sentences(datetime.datetime.utcnow(), lat, lon, alt, speed, course)
            try:
                os.write(master, data.encode("ascii"))
            except OSError as e:
                if e.errno not in (errno.EAGAIN, errno.EIO):
                    raise
            time.sleep(max(0.0, args.interval - (time.monotonic() - start)))
    finally:
        if os.path.islink(link):
            os.remove(link)
        os.close(slave)
        os.close(master)


if __name__ == "__main__":
    main()
