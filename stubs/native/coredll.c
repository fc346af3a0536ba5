/*
 * Stands in for coredll.dll, the Windows CE system library, for every coredll entry point the
 * C# code declares. Power, backlight, idle-timer, LED and sound calls answer success, there is no
 * icon and no native registry, AlphaBlend draws nothing (it cannot reach libgdiplus images), the
 * power notification queue never delivers a message. The serial calls work on POSIX: CreateFile
 * opens the named port path relative to the working folder (a "COM1:" link to a pty), and a
 * handle is the file descriptor plus one.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define MAX_FDS 1024
#define DEFAULT_READ_TIMEOUT 500

typedef struct
{
	uint8_t BlendOp;
	uint8_t BlendFlags;
	uint8_t SourceConstantAlpha;
	uint8_t AlphaFormat;
} BLENDFUNCTION;

/* Win32 DCB; only BaudRate and the byte format are used. */
typedef struct
{
	uint32_t DCBlength;
	uint32_t BaudRate;
	uint32_t flags;
	uint16_t wReserved;
	uint16_t XonLim;
	uint16_t XoffLim;
	uint8_t ByteSize;
	uint8_t Parity;
	uint8_t StopBits;
	int8_t XonChar;
	int8_t XoffChar;
	int8_t ErrorChar;
	int8_t EofChar;
	int8_t EvtChar;
	uint16_t wReserved1;
} DCB;

typedef struct
{
	uint32_t ReadIntervalTimeout;
	uint32_t ReadTotalTimeoutMultiplier;
	uint32_t ReadTotalTimeoutConstant;
	uint32_t WriteTotalTimeoutMultiplier;
	uint32_t WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

static intptr_t next_handle = 0x100;
static int read_timeout[MAX_FDS];

static void *new_handle(void)
{
	return (void *)__sync_add_and_fetch(&next_handle, 1);
}

static int handle_fd(void *h)
{
	return (int)((intptr_t)h - 1);
}

/* Drawing and icons */

int AlphaBlend(void *hdcDest, int xDest, int yDest, int cxDest, int cyDest,
	void *hdcSrc, int xSrc, int ySrc, int cxSrc, int cySrc, BLENDFUNCTION blendFunction)
{
	return 1;
}

int ExtractIconEx(const char *szFileName, int nIconIndex, void **phiconLarge, void **phiconSmall, uint32_t nIcons)
{
	return 0;
}

int DestroyIcon(void *hIcon)
{
	return 1;
}

/* Power, idle timer, backlight, vibration, sound */

void *SetPowerRequirement(const char *device, int state, uint32_t flags, void *systemState, uint64_t stateFlags)
{
	return new_handle();
}

int ReleasePowerRequirement(void *handle)
{
	return ERROR_SUCCESS;
}

void SystemIdleTimerReset(void)
{
}

int PowerPolicyNotify(int dwMessage, int dwData)
{
	return 1;
}

int SetSystemPowerState(const char *psState, int StateFlags, int Options)
{
	return ERROR_SUCCESS;
}

int SetDevicePower(const char *pvDevice, int dwDeviceFlags, int DeviceState)
{
	return ERROR_SUCCESS;
}

int NLedSetDevice(int nDeviceId, void *info)
{
	return 1;
}

int PlaySound(const char *pszSound, void *hmod, int fdwSound)
{
	return 1;
}

int waveOutSetVolume(void *hwo, uint32_t dwVolume)
{
	return 0;
}

/* Registry (SafeNativeMethods): nothing is stored natively */

int RegOpenKeyEx(void *hKey, const char *lpSubKey, int ulOptions, int samDesired, void **phkResult)
{
	return ERROR_FILE_NOT_FOUND;
}

int RegCloseKey(void *hKey)
{
	return ERROR_FILE_NOT_FOUND;
}

int RegDeleteKey(void *hKey, const char *lpSubKey)
{
	return ERROR_FILE_NOT_FOUND;
}

int RegCreateKeyEx(void *hKey, const char *lpSubKey, int reserved, const char *lpClass, int dwOptions,
	int samDesired, void *lpSecurityAttributes, void **phkResult, void **lpdwDisposition)
{
	return ERROR_FILE_NOT_FOUND;
}

int RegSetValueEx(void *hKey, const char *lpValueName, int reserved, int dwType, unsigned char *lpData, int dbData)
{
	return ERROR_FILE_NOT_FOUND;
}

int RegQueryValueEx(void *hKey, const char *lpValueName, int reserved, int *dwType, unsigned char *lpData, int *lpcbData)
{
	return ERROR_FILE_NOT_FOUND;
}

int RegEnumKeyEx(void *hKey, int dwIndex, char *lpName, int *lpcName, void *lpReserved,
	void *lpClass, void *lpcbClass, void *lpftLastWriteTime)
{
	return ERROR_FILE_NOT_FOUND;
}

/* High resolution timer */

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(int64_t *freq)
{
	*freq = 1000000000LL;
	return 1;
}

/* Serial port */

void *CreateFile(const char *lpFileName, uint32_t dwDesiredAccess, uint32_t dwShareMode, void *lpSecurityAttributes,
	uint32_t dwCreationDisposition, uint32_t dwFlagsAndAttributes, void *hTemplateFile)
{
	struct termios tio;
	int fd = open(lpFileName, O_RDWR | O_NOCTTY | O_NONBLOCK);
	if (fd < 0)
	{
		return INVALID_HANDLE_VALUE;
	}
	if (fd >= MAX_FDS)
	{
		close(fd);
		return INVALID_HANDLE_VALUE;
	}
	if (tcgetattr(fd, &tio) == 0)
	{
		cfmakeraw(&tio);
		tio.c_cflag |= CLOCAL | CREAD;
		tio.c_cc[VMIN] = 0;
		tio.c_cc[VTIME] = 0;
		tcsetattr(fd, TCSANOW, &tio);
	}
	read_timeout[fd] = DEFAULT_READ_TIMEOUT;
	return (void *)(intptr_t)(fd + 1);
}

static const struct
{
	uint32_t baud;
	speed_t speed;
} speeds[] = {
	{ 1200, B1200 }, { 2400, B2400 }, { 4800, B4800 }, { 9600, B9600 },
	{ 19200, B19200 }, { 38400, B38400 }, { 57600, B57600 }, { 115200, B115200 },
};

int GetCommState(void *h, DCB *dcb)
{
	struct termios tio;
	size_t i;
	if (tcgetattr(handle_fd(h), &tio) != 0)
	{
		return 0;
	}
	for (i = 0; i < sizeof(speeds) / sizeof(speeds[0]); i++)
	{
		if (speeds[i].speed == cfgetospeed(&tio))
		{
			dcb->BaudRate = speeds[i].baud;
		}
	}
	/* raw mode: 8 data bits, no parity, one stop bit */
	dcb->ByteSize = 8;
	dcb->Parity = 0;
	dcb->StopBits = 0;
	return 1;
}

int SetCommState(void *h, DCB *dcb)
{
	struct termios tio;
	size_t i;
	int fd = handle_fd(h);
	if (tcgetattr(fd, &tio) != 0)
	{
		return 0;
	}
	for (i = 0; i < sizeof(speeds) / sizeof(speeds[0]); i++)
	{
		if (speeds[i].baud == dcb->BaudRate)
		{
			cfsetispeed(&tio, speeds[i].speed);
			cfsetospeed(&tio, speeds[i].speed);
			return tcsetattr(fd, TCSANOW, &tio) == 0;
		}
	}
	return 0;
}

int SetCommTimeouts(void *h, COMMTIMEOUTS *t)
{
	read_timeout[handle_fd(h)] = (int)t->ReadTotalTimeoutConstant;
	return 1;
}

/* Waits up to the read timeout: a timeout reads 0 bytes and succeeds; end of input (the other
 * pty end closed: EOF, EIO or hangup) or an error fails, so the reader learns the source ended. */
int ReadFile(void *h, unsigned char *buffer, int nNumberOfBytesToRead, int *lpNumberOfBytesRead, void *lpOverlapped)
{
	struct pollfd p;
	ssize_t n;
	int r;
	int fd = handle_fd(h);

	*lpNumberOfBytesRead = 0;
	p.fd = fd;
	p.events = POLLIN;
	p.revents = 0;
	do
	{
		r = poll(&p, 1, read_timeout[fd]);
	} while (r < 0 && errno == EINTR);
	if (r < 0)
	{
		return 0;
	}
	if (r == 0)
	{
		return 1;
	}
	if (!(p.revents & POLLIN))
	{
		return 0;
	}
	n = read(fd, buffer, nNumberOfBytesToRead);
	if (n > 0)
	{
		*lpNumberOfBytesRead = (int)n;
		return 1;
	}
	if (n < 0 && (errno == EAGAIN || errno == EINTR))
	{
		return 1;
	}
	return 0;
}

int CloseHandle(void *h)
{
	close(handle_fd(h));
	return 1;
}

/* Power notifications: the queue opens but no message ever arrives */

void *CreateMsgQueue(const char *lpszName, void *opts)
{
	return new_handle();
}

void *RequestPowerNotifications(void *hMsgQ, int Flags)
{
	return new_handle();
}

int ReadMsgQueue(void *hMsgQ, unsigned char *lpBuffer, int cbBufferSize, int *lpNumberOfBytesRead, int dwTimeout, int *pdwFlags)
{
	int ms = (dwTimeout < 0 || dwTimeout > 1000) ? 1000 : dwTimeout;
	struct timespec ts;
	ts.tv_sec = ms / 1000;
	ts.tv_nsec = (long)(ms % 1000) * 1000000L;
	nanosleep(&ts, NULL);
	*lpNumberOfBytesRead = 0;
	*pdwFlags = 0;
	return 0;
}

int StopPowerNotifications(void *h)
{
	return 1;
}

int CloseMsgQueue(void *h)
{
	return 1;
}
