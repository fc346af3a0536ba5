/*
 * Stands in for gpsapi.dll, the Windows Mobile GPS Intermediate Driver. The device opens and
 * never has a fix: GPSGetPosition clears dwValidFields (the uint at byte offset 8 of GPS_POSITION).
 */
#include <stdint.h>
#include <string.h>

void *GPSOpenDevice(void *hNewLocationData, void *hDeviceStateChange, const char *szDeviceName, int dwFlags)
{
	return (void *)(intptr_t)1;
}

int GPSGetPosition(void *hGPSDevice, void *pGPSPosition, int dwMaximumAge, int dwFlags)
{
	uint32_t valid = 0;
	memcpy((unsigned char *)pGPSPosition + 8, &valid, sizeof(valid));
	return 0;
}

int GPSCloseDevice(void *hGPSDevice)
{
	return 0;
}
