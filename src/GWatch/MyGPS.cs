/*
 * Gathers positions from either of two kinds of source into one shared NmeaParser and reports them
 * through getters that take a lock. With driver 0, the Gps wrapper pushes positions from its own
 * thread into intermediate_LocationChanged. With the other drivers, ReadNmea opens a serial port
 * or Bluetooth stream on a thread of its own, splits the bytes into lines and hands each line to
 * Parse. Every access to the parser and the state goes through locker, since the source thread and
 * the caller share them. Dispose sets Stopping, closes the source, waits for the reader and ends
 * in Stopped.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using GWatch.GPSIntermediate;
using GWatch.IO.Serial;
using GWatch.IO.Serial.GPS;
using Microsoft.WindowsMobile.SharedSource.Bluetooth;

namespace GWatch
{
    /// <summary>
    /// A position in signed decimal degrees (north and east positive) and metres of altitude.
    /// </summary>
    public class MyGPSPosition
    {
        /// <summary>
        /// These default to 0, which is also what MyGPS reports when the driver gives no valid fix.
        /// </summary>
        public decimal Latitude = 0;
        public decimal Longitude = 0;
        public decimal Altitude = 0;

        /// <summary>
        /// Copies field by field; all fields are decimal values, so the copy shares nothing with
        /// the original.
        /// </summary>
        public MyGPSPosition clone()
        {
            MyGPSPosition p = new MyGPSPosition();
            p.Latitude = this.Latitude;
            p.Longitude = this.Longitude;
            p.Altitude = this.Altitude;
            return p;
        }
    }

    /// <summary>
    /// The GPS receiver. Start() opens the source chosen by Variables.GPSDriver (0 = GPS
    /// Intermediate Driver, 1 and 2 = NMEA from ComPort at BaudRateInt, 3 = NMEA from the
    /// Bluetooth device BTName/BTAddress) and reads it on a background thread. Status() is
    /// Starting until the source is open and gave valid data, Running while it does, and Stopped
    /// once the source ended, failed or the object was disposed.
    /// </summary>
    public class MyGPS
    {
        public enum GPSStates
        {
            Starting,
            Running,
            Stopping,
            Stopped
        }

        // Serial port profile service class
        private static readonly Guid SerialPortServiceGuid = new Guid("00001101-0000-1000-8000-00805F9B34FB");
        private const double EarthRadiusKm = 6371.0;

        public BaudRates BaudRate = BaudRates.CBR_4800;
        public int BaudRateInt = 4800;
        public string ComPort = "COM1:";
        public string BTAddress = "";
        public string BTName = "";

        /// <summary>
        /// Guards state, btStream and every field of nmea, which the reader or driver thread writes
        /// while the caller's thread reads.
        /// </summary>
        private object locker = new object();
        private GPSStates state = GPSStates.Stopped;
        private NmeaParser nmea = new NmeaParser();
        /// <summary>
        /// Volatile, so the reader loop sees the stop request from Dispose without taking the lock.
        /// </summary>
        private volatile bool stop;
        private Thread thread;
        /// <summary>
        /// Kept only so Dispose can close the stream from another thread; ReadNmea holds its own
        /// local reference.
        /// </summary>
        private NetworkStream btStream;
        private Gps intermediate;

        public void Start()
        {
            lock (this.locker)
            {
                // Starting is set before any source opens, so a failed open can then move the
                // state to Stopped.
                this.state = GPSStates.Starting;
            }
            this.stop = false;
            if (Variables.GPSDriver == 0)
            {
                this.intermediate = new Gps();
                this.intermediate.LocationChanged += new LocationChangedEventHandler(this.intermediate_LocationChanged);
                this.intermediate.Open();
                // If the intermediate driver fails to open, the state goes straight to Stopped and
                // no thread is started.
                if (!this.intermediate.Opened)
                {
                    this.SetState(GPSStates.Stopped);
                }
            }
            else
            {
                // The port or Bluetooth link is opened on the thread, so Start returns without
                // waiting for it.
                this.thread = new Thread(new ThreadStart(this.ReadNmea));
                this.thread.IsBackground = true;
                this.thread.Start();
            }
        }

        public void Dispose()
        {
            // Stopping is set first because Parse and the driver event only promote Starting; a
            // late sentence or event then cannot mark the object Running during shutdown.
            this.SetState(GPSStates.Stopping);
            this.stop = true;
            if (this.intermediate != null)
            {
                // Close joins the driver's thread, so no further LocationChanged arrives after
                // this.
                this.intermediate.Close();
                this.intermediate = null;
            }
            lock (this.locker)
            {
                // Closing the Bluetooth stream ends a Read that is waiting on it.
                if (this.btStream != null)
                {
                    this.btStream.Close();
                }
            }
            if (this.thread != null)
            {
                // Joined only after the stream was closed. For the serial port, the loop ends at
                // its next return from Read once stop is seen.
                this.thread.Join();
                this.thread = null;
            }
            // Stopped is set again after the reader's own EndReading, so the final state is
            // Stopped on every path.
            this.SetState(GPSStates.Stopped);
        }

        public GPSStates Status()
        {
            lock (this.locker)
            {
                return this.state;
            }
        }

        public MyGPSPosition GetPosition()
        {
            // The three values are copied under one lock, so they come from the same update; the
            // separate getters below can each see a different update.
            MyGPSPosition p = new MyGPSPosition();
            lock (this.locker)
            {
                p.Latitude = this.nmea.Latitude;
                p.Longitude = this.nmea.Longitude;
                p.Altitude = this.nmea.Altitude;
            }
            return p;
        }

        public decimal Latitude()
        {
            lock (this.locker)
            {
                return this.nmea.Latitude;
            }
        }

        public decimal Longitude()
        {
            lock (this.locker)
            {
                return this.nmea.Longitude;
            }
        }

        public decimal Altitude()
        {
            lock (this.locker)
            {
                return this.nmea.Altitude;
            }
        }

        public int ValidSatellites()
        {
            lock (this.locker)
            {
                return this.nmea.Satellites;
            }
        }

        public double HDOP()
        {
            lock (this.locker)
            {
                return this.nmea.HDOP;
            }
        }

        public double VDOP()
        {
            lock (this.locker)
            {
                return this.nmea.VDOP;
            }
        }

        public double PDOP()
        {
            lock (this.locker)
            {
                return this.nmea.PDOP;
            }
        }

        /// <summary>
        /// e.g. "N 50° 12.345"
        /// </summary>
        public string LatitudeString()
        {
            decimal lat = this.Latitude();
            // The hemisphere comes from the sign and the digits from the absolute value; the
            // degrees are padded to two digits.
            return (lat >= 0 ? "N " : "S ") + Format(lat, 2);
        }

        /// <summary>
        /// e.g. "E 008° 41.234"
        /// </summary>
        public string LongitudeString()
        {
            decimal lon = this.Longitude();
            // Longitude pads the degrees to three digits, so 8.6872 gives "E 008° 41.232".
            return (lon >= 0 ? "E " : "W ") + Format(lon, 3);
        }

        /// <summary>
        /// Degrees and decimal minutes of the absolute value, e.g. 50.20575 gives "50° 12.345";
        /// the caller adds the hemisphere.
        /// </summary>
        public string ConvertToString(decimal value)
        {
            return Format(value, 1);
        }

        private static string Format(decimal value, int degreeDigits)
        {
            // Rounded to thousandths of a minute first, so 59.9999' carries into the degrees.
            long thousandths = (long)Math.Round(Math.Abs(value) * 60000);
            long degrees = thousandths / 60000;
            decimal minutes = (thousandths % 60000) / 1000M;
            // InvariantCulture keeps the minutes' decimal separator a dot in every locale; the
            // degree count is padded with zeros to degreeDigits.
            return degrees.ToString(new string('0', degreeDigits)) + "\u00B0 " + minutes.ToString("00.000", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Great-circle (haversine) distance between two positions in the unit asked.
        /// </summary>
        public static decimal CalculateDistance(MyGPSPosition from, MyGPSPosition to, Units unit)
        {
            double lat1 = ToRadians((double)from.Latitude);
            double lat2 = ToRadians((double)to.Latitude);
            double dLat = lat2 - lat1;
            double dLon = ToRadians((double)(to.Longitude - from.Longitude));
            // Haversine: a is the square of half the chord between the points, from 0 to 1. The
            // Atan2 form turns it into the central angle in radians, which the Earth radius scales
            // to kilometres.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            switch (unit)
            {
                // Miles are converted through metres; every other unit gets the kilometre value
                // unchanged.
                case Units.Miles:
                    return Misc.MetersToMiles((decimal)(km * 1000));
            }
            return (decimal)km;
        }

        /// <summary>
        /// Initial course from one position to the other in degrees from north (0 to 360).
        /// </summary>
        public decimal CalculateBearing(MyGPSPosition from, MyGPSPosition to)
        {
            double lat1 = ToRadians((double)from.Latitude);
            double lat2 = ToRadians((double)to.Latitude);
            double dLon = ToRadians((double)(to.Longitude - from.Longitude));
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            // Atan2 gives -180 to 180 degrees; adding 360 and taking the remainder maps -90 to 270
            // and keeps 90 at 90.
            double bearing = Math.Atan2(y, x) * 180.0 / Math.PI;
            return (decimal)((bearing + 360.0) % 360.0);
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private void SetState(GPSStates newState)
        {
            lock (this.locker)
            {
                this.state = newState;
            }
        }

        /// <summary>
        /// A parsed sentence turns Starting into Running, but never revives a GPS being stopped.
        /// </summary>
        private void Parse(string sentence)
        {
            lock (this.locker)
            {
                // Every line goes to nmea.Parse, but only a true result promotes Starting to
                // Running; Stopping and Stopped stay as they are.
                if (this.nmea.Parse(sentence) && this.state == GPSStates.Starting)
                {
                    this.state = GPSStates.Running;
                }
            }
        }

        private void intermediate_LocationChanged(object sender, LocationChangedEventArgs args)
        {
            GpsPosition p = args.Position;
            lock (this.locker)
            {
                // Without a valid latitude and longitude, all four values are reset to 0, so a
                // lost fix reads as 0,0 rather than the last position.
                if (p.LatitudeValid && p.LongitudeValid)
                {
                    this.nmea.Latitude = (decimal)p.Latitude;
                    this.nmea.Longitude = (decimal)p.Longitude;
                    this.nmea.Altitude = p.SeaLevelAltitudeValid ? (decimal)p.SeaLevelAltitude : 0;
                    this.nmea.Satellites = p.SatelliteCountValid ? p.SatelliteCount : 0;
                }
                else
                {
                    this.nmea.Latitude = 0;
                    this.nmea.Longitude = 0;
                    this.nmea.Altitude = 0;
                    this.nmea.Satellites = 0;
                }
                // The dilution values are updated even without a fix, each falling back to 0 when
                // its own flag is clear.
                this.nmea.HDOP = p.HorizontalDilutionOfPrecisionValid ? p.HorizontalDilutionOfPrecision : 0;
                this.nmea.VDOP = p.VerticalDilutionOfPrecisionValid ? p.VerticalDilutionOfPrecision : 0;
                this.nmea.PDOP = p.PositionDilutionOfPrecisionValid ? p.PositionDilutionOfPrecision : 0;
                // Any event from the driver promotes Starting, whether or not it carried a valid
                // fix.
                if (this.state == GPSStates.Starting)
                {
                    this.state = GPSStates.Running;
                }
            }
        }

        /// <summary>
        /// Reader thread of drivers 1 to 3: collects lines from the port or the Bluetooth stream
        /// and parses them until the source ends or Dispose asks to stop.
        /// </summary>
        private void ReadNmea()
        {
            Port port = null;
            NetworkStream stream = null;
            if (Variables.GPSDriver == 3)
            {
                // The address string is turned back into bytes for the device; a null stream from
                // Connect means no link.
                stream = new BluetoothDevice(this.BTName, ParseAddress(this.BTAddress)).Connect(SerialPortServiceGuid);
                lock (this.locker)
                {
                    // Published under the lock, so Dispose either sees this stream and closes it
                    // or sees null.
                    this.btStream = stream;
                }
                if (stream == null)
                {
                    this.EndReading();
                    return;
                }
            }
            else
            {
                // Drivers 1 and 2 both open ComPort at BaudRateInt and take the same path from
                // here on.
                port = new Port(this.ComPort, this.BaudRateInt);
                if (!port.Open())
                {
                    this.EndReading();
                    return;
                }
            }

            // Bytes arrive in arbitrary chunks, so a sentence may span several reads; line carries
            // the partial text between them.
            byte[] buffer = new byte[512];
            StringBuilder line = new StringBuilder();
            while (!this.stop)
            {
                int read;
                if (port != null)
                {
                    read = port.Read(buffer);
                }
                else
                {
                    try
                    {
                        read = stream.Read(buffer, 0, buffer.Length);
                        if (read == 0)
                        {
                            // Zero bytes means the remote end closed; this is treated like an
                            // error and ends the loop.
                            read = -1;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception ends the loop the same way as the end of the stream.
                        read = -1;
                    }
                }
                if (read < 0)
                {
                    break;
                }
                for (int i = 0; i < read; i++)
                {
                    // Each byte becomes one char, which suits the ASCII text of NMEA sentences.
                    char c = (char)buffer[i];
                    if (c == '\n')
                    {
                        // Each line reaches Parse without its line break and carriage return, and
                        // empty lines are passed on too.
                        this.Parse(line.ToString());
                        // A partial line left when the loop ends is dropped.
                        line.Length = 0;
                    }
                    else if (c != '\r')
                    {
                        line.Append(c);
                    }
                }
            }

            if (port != null)
            {
                port.Close();
            }
            if (stream != null)
            {
                stream.Close();
            }
            // Reached on every exit from the loop, so the state ends at Stopped and the published
            // stream is cleared.
            this.EndReading();
        }

        private void EndReading()
        {
            lock (this.locker)
            {
                // Clearing btStream keeps Dispose from closing a stream this thread has already
                // closed.
                this.btStream = null;
                this.state = GPSStates.Stopped;
            }
        }

        /// <summary>
        /// "00-11-22-33-44-55" (BitConverter.ToString) back to its bytes.
        /// </summary>
        private static byte[] ParseAddress(string address)
        {
            // An empty address gives an empty byte array.
            if (address.Length == 0)
            {
                return new byte[0];
            }
            string[] parts = address.Split('-');
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // Each dash-separated part is read as base 16, so the six parts give the bytes
                // 0x00, 0x11, 0x22, 0x33, 0x44 and 0x55. A part that is not hexadecimal makes
                // Convert.ToByte throw.
                bytes[i] = Convert.ToByte(parts[i], 16);
            }
            return bytes;
        }
    }
}
