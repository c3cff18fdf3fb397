/*
 * Stand-in for the Windows print spooler API (winspool.drv), which these machines lack, with only
 * the functions that InstallPrintDriver's Win32 class imports; and for kernel32's two WOW64
 * file-system redirection calls, which Mono lacks (there is no redirection here: disabling and
 * reverting it succeed and change nothing).
 *
 * The spooler's monitors, ports, driver packages, drivers and printers are files in a folder,
 * $SOLRIFEN_SPOOLER_DIR or else solrifen-spooler under $TMPDIR (or /tmp):
 *   monitors/<name>  the monitor's DLL          ports/<name>     the port's monitor
 *   packages/<inf>   the uploaded INF (a copy)  drivers/<name>   the driver's package
 *   printers/<name>  the printer's port and driver
 * What is missing or already there is refused as the real API refuses it: with the Win32 error
 * in errno (Mono hands it to Marshal.GetLastWin32Error) or as an HRESULT.
 * Mono loads it as libwinspool.drv.so from beside InstallPrintDriver.dll, where the build puts it.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int BOOL;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_UNKNOWN_PORT 1796
#define ERROR_UNKNOWN_PRINTER_DRIVER 1797
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_PRINTER_ALREADY_EXISTS 1802
#define ERROR_UNKNOWN_PRINT_MONITOR 3000
#define ERROR_PRINT_MONITOR_ALREADY_INSTALLED 3006
#define HRESULT_FROM_WIN32(e) ((int)(0x80070000u | (e)))
#define XCV_MONITOR ",XcvMonitor "

typedef struct { WCHAR *pName, *pEnvironment, *pDLLName; } MONITOR_INFO_2;
/* Only the leading members of PRINTER_INFO_2 are read. */
typedef struct { WCHAR *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName; } PRINTER_INFO_2;

/* UTF-16 to UTF-8 (the names are from the Basic Multilingual Plane). */
static char *utf8(const WCHAR *s, char *out)
{
	char *o = out;
	for (; s && *s; s++)
		if (*s < 0x80) *o++ = (char)*s;
		else if (*s < 0x800) { *o++ = (char)(0xC0 | *s >> 6); *o++ = (char)(0x80 | (*s & 0x3F)); }
		else { *o++ = (char)(0xE0 | *s >> 12); *o++ = (char)(0x80 | (*s >> 6 & 0x3F)); *o++ = (char)(0x80 | (*s & 0x3F)); }
	*o = 0;
	return out;
}

/* UTF-8 to UTF-16; returns the length. */
static uint32_t utf16(const char *s, WCHAR *out)
{
	const unsigned char *u = (const unsigned char *)s;
	WCHAR *o = out;
	while (*u)
		if (*u < 0x80) *o++ = *u++;
		else if (*u < 0xE0) { *o++ = (WCHAR)((u[0] & 0x1F) << 6 | (u[1] & 0x3F)); u += 2; }
		else { *o++ = (WCHAR)((u[0] & 0x0F) << 12 | (u[1] & 0x3F) << 6 | (u[2] & 0x3F)); u += 3; }
	*o = 0;
	return (uint32_t)(o - out);
}

/* The path of an entry: <folder>/<kind>/<name>; the folders are made on first use. */
static char *entry(const char *kind, const char *name, char *path)
{
	const char *root = getenv("SOLRIFEN_SPOOLER_DIR"), *tmp = getenv("TMPDIR");
	if (root && *root) snprintf(path, 4096, "%s", root);
	else snprintf(path, 4096, "%s/solrifen-spooler", tmp && *tmp ? tmp : "/tmp");
	mkdir(path, 0777);
	snprintf(path + strlen(path), 4096 - strlen(path), "/%s", kind);
	mkdir(path, 0777);
	snprintf(path + strlen(path), 4096 - strlen(path), "/%s", name);
	return path;
}

static int exists(const char *path)
{
	struct stat st;
	return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static BOOL put(const char *path, const char *text)
{
	FILE *f = fopen(path, "w");
	if (!f) return 0;
	fputs(text, f);
	return fclose(f) == 0;
}

static char *get(const char *path, char *text)
{
	FILE *f = fopen(path, "r");
	size_t n = f ? fread(text, 1, 4095, f) : 0;
	text[n] = 0;
	if (f) fclose(f);
	return f ? text : NULL;
}

static BOOL fail(int error)
{
	errno = error;
	return 0;
}

BOOL AddMonitor(WCHAR *pName, uint32_t Level, MONITOR_INFO_2 *pMonitors)
{
	char n[1024], path[4096], dll[4096];
	if (exists(entry("monitors", utf8(pMonitors->pName, n), path))) return fail(ERROR_PRINT_MONITOR_ALREADY_INSTALLED);
	return put(path, utf8(pMonitors->pDLLName, dll));
}

/* The monitor's ports go with it. */
BOOL DeleteMonitor(WCHAR *pName, WCHAR *pEnvironment, WCHAR *pMonitorName)
{
	char n[1024], path[4096], ports[4096], port[4400], owner[4096];
	struct dirent *e;
	DIR *d;
	if (!exists(entry("monitors", utf8(pMonitorName, n), path))) return fail(ERROR_UNKNOWN_PRINT_MONITOR);
	unlink(path);
	d = opendir(entry("ports", "", ports));
	while (d && (e = readdir(d)))
	{
		snprintf(port, sizeof port, "%s%s", ports, e->d_name);
		if (exists(port) && get(port, owner) && !strcmp(owner, n)) unlink(port);
	}
	if (d) closedir(d);
	return 1;
}

/* A handle is the name it was opened with: a printer, or ",XcvMonitor <monitor>". */
BOOL OpenPrinter(WCHAR *pPrinterName, void **phPrinter, void *pDefault)
{
	char n[1024], path[4096];
	int xcv = !strncmp(utf8(pPrinterName, n), XCV_MONITOR, strlen(XCV_MONITOR));
	*phPrinter = NULL;
	if (!exists(xcv ? entry("monitors", n + strlen(XCV_MONITOR), path) : entry("printers", n, path))) return fail(ERROR_INVALID_PRINTER_NAME);
	*phPrinter = strdup(n);
	return 1;
}

BOOL ClosePrinter(void *hPrinter)
{
	free(hPrinter);
	return 1;
}

/* The monitor's "AddPort" with the port name as data; the outcome is in pdwStatus. */
BOOL XcvData(void *hXcv, WCHAR *pszDataName, uint8_t *pInputData, uint32_t cbInputData, uint8_t *pOutputData,
	uint32_t cbOutputData, uint32_t *pcbOutputNeeded, uint32_t *pdwStatus)
{
	char n[1024], path[4096];
	const char *monitor = (const char *)hXcv + strlen(XCV_MONITOR);
	*pcbOutputNeeded = 0;
	if (strncmp(hXcv, XCV_MONITOR, strlen(XCV_MONITOR)) || strcmp(utf8(pszDataName, n), "AddPort")) *pdwStatus = ERROR_INVALID_PARAMETER;
	else if (exists(entry("ports", utf8((WCHAR *)pInputData, n), path))) *pdwStatus = ERROR_ALREADY_EXISTS;
	else *pdwStatus = put(path, monitor) ? 0 : (uint32_t)errno;
	return 1;
}

int UploadPrinterDriverPackage(WCHAR *pszServer, WCHAR *pszInfPath, WCHAR *pszEnvironment, uint32_t dwFlags, void *hwnd,
	WCHAR *pszDestInfPath, uint32_t *pcchDestInfPath)
{
	char inf[4096], path[4096], text[4096], *name;
	FILE *in = fopen(utf8(pszInfPath, inf), "r"), *out;
	size_t n;
	if (!in) return HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND);
	name = strrchr(inf, '/');
	entry("packages", name ? name + 1 : inf, path);
	if (strlen(path) >= *pcchDestInfPath) { fclose(in); return HRESULT_FROM_WIN32(ERROR_INSUFFICIENT_BUFFER); }
	out = fopen(path, "w");
	while (out && (n = fread(text, 1, sizeof text, in)) > 0) fwrite(text, 1, n, out);
	fclose(in);
	if (!out || fclose(out)) return HRESULT_FROM_WIN32(errno);
	*pcchDestInfPath = utf16(path, pszDestInfPath) + 1;
	return 0;
}

int InstallPrinterDriverFromPackage(WCHAR *pszServer, WCHAR *pszInfPath, WCHAR *pszDriverName, WCHAR *pszEnvironment, uint32_t dwFlags)
{
	char inf[4096], n[1024], path[4096];
	if (!exists(utf8(pszInfPath, inf))) return HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND);
	return put(entry("drivers", utf8(pszDriverName, n), path), inf) ? 0 : HRESULT_FROM_WIN32(errno);
}

BOOL DeletePrinterDriverEx(WCHAR *pName, WCHAR *pEnvironment, WCHAR *pDriverName, uint32_t dwDeleteFlag, uint32_t dwVersionFlag)
{
	char n[1024], path[4096];
	if (!exists(entry("drivers", utf8(pDriverName, n), path))) return fail(ERROR_UNKNOWN_PRINTER_DRIVER);
	return unlink(path) == 0;
}

int DeletePrinterDriverPackage(WCHAR *pszServer, WCHAR *pszInfPath, WCHAR *pszEnvironment)
{
	char inf[4096];
	if (!exists(utf8(pszInfPath, inf))) return HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND);
	return unlink(inf) ? HRESULT_FROM_WIN32(errno) : 0;
}

/* Returns the new printer's handle, or NULL. */
void *AddPrinter(WCHAR *pName, uint32_t Level, PRINTER_INFO_2 *pPrinter)
{
	char n[1024], port[1024], driver[1024], path[4096], text[4096];
	if (exists(entry("printers", utf8(pPrinter->pPrinterName, n), path))) return fail(ERROR_PRINTER_ALREADY_EXISTS), NULL;
	if (!exists(entry("ports", utf8(pPrinter->pPortName, port), text))) return fail(ERROR_UNKNOWN_PORT), NULL;
	if (!exists(entry("drivers", utf8(pPrinter->pDriverName, driver), text))) return fail(ERROR_UNKNOWN_PRINTER_DRIVER), NULL;
	snprintf(text, sizeof text, "%s\n%s\n", port, driver);
	return put(path, text) ? strdup(n) : NULL;
}

BOOL DeletePrinter(void *hPrinter)
{
	char path[4096];
	if (!exists(entry("printers", hPrinter, path))) return fail(ERROR_INVALID_PRINTER_NAME);
	return unlink(path) == 0;
}

BOOL Wow64DisableWow64FsRedirection(void **OldValue)
{
	*OldValue = NULL;
	return 1;
}

BOOL Wow64RevertWow64FsRedirection(void *OldValue)
{
	return 1;
}
