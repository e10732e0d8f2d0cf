/* Stand-in for the kernel32 file, memory, heap and timer calls of the scanner control: files
   and memory are the real ones of this machine; the board's device path opens the board. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <fcntl.h>
#include <unistd.h>
#include <time.h>
#include "board.h"

extern const char *board_path;
int board_is_file(void *h);
void *board_file(void);

#define INVALID ((void *)(intptr_t)-1)
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *sec, uint32_t creation, uint32_t flags, void *tmpl)
{
    int mode = 0, fd;
    if (!strcmp(name, board_path)) {
        if (!board_present()) { errno = 2; return INVALID; }
        return board_file();
    }
    mode = (access & GENERIC_WRITE) ? ((access & GENERIC_READ) ? O_RDWR : O_WRONLY) : O_RDONLY;
    switch (creation) {
    case 1: mode |= O_CREAT | O_EXCL; break;            /* CREATE_NEW */
    case 2: mode |= O_CREAT | O_TRUNC; break;           /* CREATE_ALWAYS */
    case 4: mode |= O_CREAT; break;                     /* OPEN_ALWAYS */
    case 5: mode |= O_TRUNC; break;                     /* TRUNCATE_EXISTING */
    }
    fd = open(name, mode, 0644);
    if (fd < 0) { errno = errno == ENOENT ? 2 : 5; return INVALID; }
    return (void *)(intptr_t)fd;
}

int CloseHandle(void *h)
{
    if (board_is_file(h)) return 1;
    return close((int)(intptr_t)h) == 0;
}

int ReadFile(void *h, void *buf, uint32_t size, uint32_t *done, void *ov)
{
    ssize_t n = read((int)(intptr_t)h, buf, size);
    if (n < 0) { errno = 6; return 0; }
    *done = (uint32_t)n;
    return 1;
}

int WriteFile(void *h, const void *buf, uint32_t size, uint32_t *done, void *ov)
{
    ssize_t n = write((int)(intptr_t)h, buf, size);
    if (n < 0) { errno = 6; return 0; }
    *done = (uint32_t)n;
    return 1;
}

int FlushFileBuffers(void *h) { return fsync((int)(intptr_t)h) == 0 || errno == EINVAL; }

uint32_t SetFilePointer(void *h, int32_t low, int32_t *high, int method)
{
    int64_t off = high ? (((int64_t)*high) << 32) | (uint32_t)low : low;
    off_t r = lseek((int)(intptr_t)h, off, method);
    if (r < 0) { errno = 131; return 0xFFFFFFFFu; }
    if (high) *high = (int32_t)(r >> 32);
    return (uint32_t)r;
}

int GetOverlappedResult(void *h, void *ov, uint32_t *done, int wait)
{
    *done = (uint32_t)((uintptr_t *)ov)[1];
    return 1;
}

int CancelIo(void *h) { return 1; }
int ResetEvent(void *h) { return 1; }

void CopyMemory(void *d, const void *s, int n) { memcpy(d, s, n); }
void MoveMemory(void *d, const void *s, int n) { memmove(d, s, n); }
void ZeroMemory(void *d, int n) { memset(d, 0, n); }

int QueryPerformanceFrequency(int64_t *f) { *f = 1000000000LL; return 1; }
int QueryPerformanceCounter(int64_t *c)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *c = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

/* Heap blocks keep their size in front of the data. */
int GetProcessHeap(void) { return 1; }

void *HeapAlloc(int heap, int flags, int size)
{
    size_t *p = (flags & 8) ? calloc(1, size + sizeof(size_t)) : malloc(size + sizeof(size_t));
    if (!p) return NULL;
    *p = (size_t)size;
    return p + 1;
}

int HeapFree(int heap, int flags, void *block)
{
    if (block) free((size_t *)block - 1);
    return 1;
}

int HeapSize(int heap, int flags, void *block) { return block ? (int)((size_t *)block)[-1] : -1; }

void *HeapReAlloc(int heap, int flags, void *block, int size)
{
    size_t old = ((size_t *)block)[-1];
    size_t *p = realloc((size_t *)block - 1, size + sizeof(size_t));
    if (!p) return NULL;
    if ((flags & 8) && (size_t)size > old) memset((char *)(p + 1) + old, 0, size - old);
    *p = (size_t)size;
    return p + 1;
}
