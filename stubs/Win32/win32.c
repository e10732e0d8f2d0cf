/* Stand-in for the Windows DLLs setupapi.dll and kernel32.dll (the calls of 006's
   norlania.lib.system.Usb, melvania.lib.HWEnv.DriverInfo and Memory), doing their work on Linux:
   device lists from the USB devices in sysfs, memory figures from sysinfo, /proc and getrlimit,
   memory from mmap/mlock. Mono maps the DLL names to this library (Melvania.Foundation.dll.config). */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/resource.h>
#include <sys/sysinfo.h>
#include <unistd.h>

/* ---- setupapi: device information sets ---- */

/* The scanner's USB board answers to these vendor:product IDs; its device interface classes
   (and the driver's) are the GUIDs below, by their first 32 bits. */
static const char *scanner_ids[] = { "04b4:1004", "22bd:1001", 0 };
static const uint32_t scanner_guids[] = { 0x95b80895u, 0x3d9e57abu, 0x2efece59u, 0 };
int board_present(void);
extern const char *board_path;

#define MAXSETS 16
#define MAXDEV 8
typedef struct { int used, n; char path[MAXDEV][256]; } devset;
static devset sets[MAXSETS];   /* handle = index + 1, so it fits any pointer size */

static int read_line(const char *fn, char *buf, int len)
{
	FILE *f = fopen(fn, "r");
	if (!f) return 0;
	int ok = fgets(buf, len, f) != 0;
	fclose(f);
	if (ok) buf[strcspn(buf, "\n")] = 0;
	return ok;
}

static intptr_t class_devs(uint32_t guid1)
{
	int h, k;
	for (h = 0; h < MAXSETS && sets[h].used; h++) ;
	if (h == MAXSETS) return -1;
	devset *s = &sets[h];
	s->used = 1; s->n = 0;
	for (k = 0; scanner_guids[k] && scanner_guids[k] != guid1; k++) ;
	if (!scanner_guids[k]) return h + 1;          /* a class with no USB device behind it */
	DIR *d = opendir("/sys/bus/usb/devices");
	struct dirent *e;
	while (d && (e = readdir(d)) && s->n < MAXDEV) {
		char fn[512], vid[16], pid[16], id[40];
		snprintf(fn, sizeof fn, "/sys/bus/usb/devices/%s/idVendor", e->d_name);
		if (!read_line(fn, vid, sizeof vid)) continue;
		snprintf(fn, sizeof fn, "/sys/bus/usb/devices/%s/idProduct", e->d_name);
		if (!read_line(fn, pid, sizeof pid)) continue;
		snprintf(id, sizeof id, "%s:%s", vid, pid);
		for (k = 0; scanner_ids[k]; k++)
			if (!strcasecmp(id, scanner_ids[k]))
				snprintf(s->path[s->n++], 256, "/sys/bus/usb/devices/%.200s", e->d_name);
	}
	if (d) closedir(d);
	if (guid1 == scanner_guids[0] && board_present() && s->n < MAXDEV)   /* the simulated board (board.c) */
		snprintf(s->path[s->n++], 256, "%s", board_path);
	return h + 1;
}

static devset *set_of(intptr_t h) { return h >= 1 && h <= MAXSETS && sets[h - 1].used ? &sets[h - 1] : 0; }

intptr_t SetupDiGetClassDevs(const uint8_t *guid, void *enumerator, void *hwnd, uint32_t flags)
{ uint32_t g; memcpy(&g, guid, 4); return class_devs(g); }

intptr_t SetupDiGetClassDevsA(const uint8_t *guid, uint32_t enumerator, void *hwnd, uint32_t flags)
{ return SetupDiGetClassDevs(guid, 0, hwnd, flags); }

int SetupDiDestroyDeviceInfoList(intptr_t h)
{ devset *s = set_of(h); if (!s) return 0; s->used = 0; return 1; }

/* SP_DEVICE_INTERFACE_DATA: cbSize, the class GUID, flags. */
int SetupDiEnumDeviceInterfaces(intptr_t h, void *devinfo, const uint8_t *guid, uint32_t index, uint8_t *data)
{
	devset *s = set_of(h);
	if (!s || index >= (uint32_t)s->n) { errno = ENOENT; return 0; }
	memcpy(data + 4, guid, 16);
	memset(data + 20, 0, 4);
	return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA: cbSize, then the device path in UTF-16. Only the first
   interface of a set is asked for. */
int SetupDiGetDeviceInterfaceDetail(intptr_t h, void *ifdata, uint8_t *detail, int size, void *required, void *devinfo)
{
	devset *s = set_of(h);
	if (!s || s->n == 0) { errno = ENOENT; return 0; }
	uint16_t *p = (uint16_t *)(detail + 4);
	int i, max = (size - 4) / 2 - 1;
	for (i = 0; s->path[0][i] && i < max; i++) p[i] = (uint8_t)s->path[0][i];
	p[i] = 0;
	return 1;
}

/* SP_DEVINFO_DATA of the device at index. */
int SetupDiEnumDeviceInfo(intptr_t h, uint32_t index, uint8_t *data)
{
	devset *s = set_of(h);
	if (!s || index >= (uint32_t)s->n) { errno = ENOENT; return 0; }
	int32_t inst = (int32_t)index + 1;
	memcpy(data + 20, &inst, 4);
	return 1;
}

/* ---- kernel32: memory ---- */

static int last_error;
static int fail(void) { last_error = errno; return 0; }

int GetLastError(void) { return last_error; }
int GetCurrentProcess(void) { return -1; }

typedef struct {
	int32_t dwLength; uint32_t dwMemoryLoad;
	uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile;
	uint64_t ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

static uint64_t meminfo(const char *key)
{
	char line[256]; unsigned long long v = 0;
	FILE *f = fopen("/proc/meminfo", "r");
	if (!f) return 0;
	while (fgets(line, sizeof line, f))
		if (!strncmp(line, key, strlen(key)) && sscanf(line + strlen(key), " %llu", &v) == 1) break;
	fclose(f);
	return (uint64_t)v * 1024;
}

int GlobalMemoryStatusEx(MEMORYSTATUSEX *st)
{
	struct sysinfo si;
	struct rlimit rl;
	if (sysinfo(&si)) return fail();
	st->ullTotalPhys = (uint64_t)si.totalram * si.mem_unit;
	st->ullAvailPhys = meminfo("MemAvailable:");
	if (!st->ullAvailPhys) st->ullAvailPhys = (uint64_t)si.freeram * si.mem_unit;
	st->ullTotalPageFile = st->ullTotalPhys + (uint64_t)si.totalswap * si.mem_unit;
	st->ullAvailPageFile = st->ullAvailPhys + (uint64_t)si.freeswap * si.mem_unit;
	st->dwMemoryLoad = st->ullTotalPhys ? (uint32_t)(100 - st->ullAvailPhys * 100 / st->ullTotalPhys) : 0;
	st->ullTotalVirtual = getrlimit(RLIMIT_AS, &rl) == 0 && rl.rlim_cur != RLIM_INFINITY ? rl.rlim_cur : (uint64_t)1 << 47;
	st->ullAvailVirtual = st->ullTotalVirtual - meminfo("VmSize:");
	st->ullAvailExtendedVirtual = 0;
	return 1;
}

/* The working set: its minimum is what may be locked (RLIMIT_MEMLOCK), its maximum the
   resident limit (RLIMIT_RSS, or the physical memory when there is none); both as 32-bit
   sizes, as the caller declares them. */
static uint32_t clamp32(uint64_t v) { return v > 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)v; }

int GetProcessWorkingSetSize(int process, uint32_t *min, uint32_t *max)
{
	struct rlimit lock, rss;
	struct sysinfo si;
	if (getrlimit(RLIMIT_MEMLOCK, &lock) || getrlimit(RLIMIT_RSS, &rss) || sysinfo(&si)) return fail();
	*min = clamp32(lock.rlim_cur == RLIM_INFINITY ? (uint64_t)si.totalram * si.mem_unit : lock.rlim_cur);
	*max = clamp32(rss.rlim_cur == RLIM_INFINITY ? (uint64_t)si.totalram * si.mem_unit : rss.rlim_cur);
	return 1;
}

int SetProcessWorkingSetSize(int process, uint32_t min, uint32_t max)
{
	struct rlimit lock, rss;
	if (getrlimit(RLIMIT_MEMLOCK, &lock) || getrlimit(RLIMIT_RSS, &rss)) return fail();
	lock.rlim_cur = min;
	rss.rlim_cur = max;
	if (setrlimit(RLIMIT_MEMLOCK, &lock) || setrlimit(RLIMIT_RSS, &rss)) return fail();
	return 1;
}

#define MAXALLOC 64
static struct { void *a; size_t n; } allocs[MAXALLOC];

void *VirtualAlloc(void *addr, uint32_t size, uint32_t type, uint32_t protect)
{
	int i, prot = protect == 0x01 ? PROT_NONE : protect == 0x02 ? PROT_READ : PROT_READ | PROT_WRITE;
	for (i = 0; i < MAXALLOC && allocs[i].a; i++) ;
	if (i == MAXALLOC || size == 0) { errno = ENOMEM; fail(); return 0; }
	void *a = mmap(addr, size, prot, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
	if (a == MAP_FAILED) { fail(); return 0; }
	allocs[i].a = a; allocs[i].n = size;
	return a;
}

/* MEM_RELEASE (size 0) frees the whole region VirtualAlloc returned. */
int VirtualFree(void *addr, uint32_t size, uint32_t type)
{
	int i;
	for (i = 0; i < MAXALLOC && allocs[i].a != addr; i++) ;
	if (i == MAXALLOC || !addr) { errno = EINVAL; return fail(); }
	if (munmap(addr, allocs[i].n)) return fail();
	allocs[i].a = 0;
	return 1;
}

int VirtualLock(void *addr, uint32_t size) { return mlock(addr, size) ? fail() : 1; }
int VirtualUnlock(void *addr, uint32_t size) { return munlock(addr, size) ? fail() : 1; }
