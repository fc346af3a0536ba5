/*
 * Stands in for gpsapi.dll, the Windows Mobile GPS Intermediate Driver, for the calls Gps.cs makes.
 * GPSOpenDevice opens the receiver's port "COM1:", a path relative to the working folder (NULL when
 * it is missing). GPSGetPosition reads what the port has without blocking, keeps the last GGA and
 * GSA sentences whose checksum is right and fills GPS_POSITION from them: latitude and longitude
 * when GGA has a fix, sea-level altitude and satellite count from GGA, PDOP/HDOP/VDOP from GSA,
 * each with its valid bit. GPSCloseDevice closes the port.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define GPS_VALID_LATITUDE 0x00000002
#define GPS_VALID_LONGITUDE 0x00000004
#define GPS_VALID_ALTITUDE_WRT_SEA_LEVEL 0x00000040
#define GPS_VALID_POSITION_DILUTION_OF_PRECISION 0x00000100
#define GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION 0x00000200
#define GPS_VALID_VERTICAL_DILUTION_OF_PRECISION 0x00000400
#define GPS_VALID_SATELLITE_COUNT 0x00000800

/* GPS_POSITION up to the satellite count, laid out as GpsPosition.cs declares it. */
typedef struct
{
	uint32_t dwVersion;
	uint32_t dwSize;
	uint32_t dwValidFields;
	uint32_t dwFlags;
	uint16_t stUTCTime[8];
	double dblLatitude;
	double dblLongitude;
	float flSpeed;
	float flHeading;
	double dblMagneticVariation;
	float flAltitudeWRTSeaLevel;
	float flAltitudeWRTEllipsoid;
	uint32_t FixQuality;
	uint32_t FixType;
	uint32_t SelectionType;
	float flPositionDilutionOfPrecision;
	float flHorizontalDilutionOfPrecision;
	float flVerticalDilutionOfPrecision;
	uint32_t dwSatelliteCount;
} GPS_POSITION;

typedef struct
{
	int fd;
	size_t len;
	char line[128];
	char gga[128];
	char gsa[128];
} GPS_DEVICE;

/* A "$...*HH" sentence whose HH is the XOR of the characters between $ and *. */
static int checked(const char *s)
{
	const char *star = strchr(s, '*');
	unsigned char sum = 0;
	if (s[0] != '$' || star == NULL || strlen(star) != 3)
	{
		return 0;
	}
	while (++s < star)
	{
		sum ^= (unsigned char)*s;
	}
	return strtol(star + 1, NULL, 16) == sum;
}

/* Field n of a sentence (what follows its n-th comma); "" when it has fewer. */
static const char *field(const char *s, int n)
{
	for (; n > 0 && (s = strchr(s, ',')) != NULL; n--)
	{
		s++;
	}
	return s != NULL ? s : "";
}

/* Tells whether field n holds a number, and puts it in *v. */
static int number(const char *s, int n, double *v)
{
	char *end;
	const char *f = field(s, n);
	*v = strtod(f, &end);
	return end != f;
}

/* Signed degrees from the (d)ddmm.mmmm field n and its hemisphere letter in field n + 1. */
static int degrees(const char *s, int n, char negative, double *v)
{
	double deg;
	if (!number(s, n, v))
	{
		return 0;
	}
	deg = (int)(*v / 100);
	*v = (deg + (*v - deg * 100) / 60) * (*field(s, n + 1) == negative ? -1 : 1);
	return 1;
}

/* Puts the number of field n into *f and sets bit in *valid when there is one. */
static void value(const char *s, int n, float *f, uint32_t *valid, uint32_t bit)
{
	double v;
	if (number(s, n, &v))
	{
		*f = (float)v;
		*valid |= bit;
	}
}

void *GPSOpenDevice(void *hNewLocationData, void *hDeviceStateChange, const char *szDeviceName, int dwFlags)
{
	GPS_DEVICE *d;
	int fd = open("COM1:", O_RDONLY | O_NOCTTY | O_NONBLOCK);
	if (fd < 0)
	{
		return NULL;
	}
	d = calloc(1, sizeof(GPS_DEVICE));
	d->fd = fd;
	return d;
}

int GPSGetPosition(void *hGPSDevice, void *pGPSPosition, int dwMaximumAge, int dwFlags)
{
	GPS_DEVICE *d = hGPSDevice;
	GPS_POSITION *p = pGPSPosition;
	double v;
	char c;

	while (read(d->fd, &c, 1) == 1)
	{
		if (c != '\r' && c != '\n')
		{
			if (d->len < sizeof(d->line) - 1)
			{
				d->line[d->len++] = c;
			}
			continue;
		}
		d->line[d->len] = '\0';
		d->len = 0;
		if (!checked(d->line))
		{
			continue;
		}
		if (strncmp(d->line + 3, "GGA,", 4) == 0)
		{
			strcpy(d->gga, d->line);
		}
		else if (strncmp(d->line + 3, "GSA,", 4) == 0)
		{
			strcpy(d->gsa, d->line);
		}
	}

	p->dwValidFields = 0;
	if (number(d->gga, 6, &v) && v > 0 && degrees(d->gga, 2, 'S', &p->dblLatitude) && degrees(d->gga, 4, 'W', &p->dblLongitude))
	{
		p->dwValidFields |= GPS_VALID_LATITUDE | GPS_VALID_LONGITUDE;
	}
	value(d->gga, 9, &p->flAltitudeWRTSeaLevel, &p->dwValidFields, GPS_VALID_ALTITUDE_WRT_SEA_LEVEL);
	value(d->gsa, 15, &p->flPositionDilutionOfPrecision, &p->dwValidFields, GPS_VALID_POSITION_DILUTION_OF_PRECISION);
	value(d->gsa, 16, &p->flHorizontalDilutionOfPrecision, &p->dwValidFields, GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION);
	value(d->gsa, 17, &p->flVerticalDilutionOfPrecision, &p->dwValidFields, GPS_VALID_VERTICAL_DILUTION_OF_PRECISION);
	if (number(d->gga, 7, &v))
	{
		p->dwSatelliteCount = (uint32_t)v;
		p->dwValidFields |= GPS_VALID_SATELLITE_COUNT;
	}
	return 0;
}

int GPSCloseDevice(void *hGPSDevice)
{
	GPS_DEVICE *d = hGPSDevice;
	close(d->fd);
	free(d);
	return 0;
}
