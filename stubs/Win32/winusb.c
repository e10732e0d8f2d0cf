/* Stand-in for winusb.dll: the calls the scanner transport makes, answered by the simulated board
   of board.c (win32.c lists the board among the devices while it is plugged in). */
#include <string.h>
#include <errno.h>
#include <stdint.h>
#include "board.h"

#define BOARD_FILE ((void *)(intptr_t)0x7ffe0001)   /* device handle from CreateFile */
#define BOARD_USB  ((void *)(intptr_t)0x7ffe0002)   /* WinUSB interface handle */
#define ERROR_INVALID_HANDLE 6
#define ERROR_SEM_TIMEOUT 121

const char *board_path = "\\\\?\\usb#vid_04b4&pid_1004#sim#{95b80895-a54c-4157-9ddc-28da9b53add6}";

#pragma pack(push, 1)
typedef struct { uint8_t RequestType, Request; uint16_t Value, Index, Length; } WINUSB_SETUP_PACKET;
#pragma pack(pop)
typedef struct { uintptr_t Internal, InternalHigh; uint32_t Offset, OffsetHigh; void *hEvent; } OVERLAPPED;

int board_is_file(void *h) { return h == BOARD_FILE; }
void *board_file(void) { return BOARD_FILE; }

static int usable(void *h)
{
    if (h != BOARD_USB || !board_present()) { errno = ERROR_INVALID_HANDLE; return 0; }
    return 1;
}

int WinUsb_Initialize(void *dev, void **iface)
{
    if (dev != BOARD_FILE || !board_present()) { errno = ERROR_INVALID_HANDLE; return 0; }
    *iface = BOARD_USB;
    return 1;
}

int WinUsb_Free(void *h) { return 1; }
int WinUsb_FlushPipe(void *h, uint8_t pipe) { return usable(h); }
int WinUsb_ResetPipe(void *h, uint8_t pipe) { return usable(h); }
int WinUsb_AbortPipe(void *h, uint8_t pipe) { return usable(h); }
int WinUsb_SetPipePolicy(void *h, uint8_t pipe, uint32_t type, uint32_t len, uint32_t *value) { return usable(h); }

int WinUsb_ControlTransfer(void *h, WINUSB_SETUP_PACKET setup, uint8_t *buf, uint32_t len, uint32_t *done, void *ov)
{
    int n;
    if (!usable(h)) return 0;
    n = board_control(setup.RequestType, setup.Request, setup.Value, setup.Index, buf, (int)len);
    if (n < 0) { errno = 31; return 0; }
    *done = (uint32_t)n;
    return 1;
}

int WinUsb_WritePipe(void *h, uint8_t pipe, uint8_t *buf, uint32_t len, uint32_t *done, void *ov)
{
    if (!usable(h)) return 0;
    *done = len;
    return 1;
}

/* Endpoint 0x82 is the stream; a read completes at once, its length kept in the OVERLAPPED. */
int WinUsb_ReadPipe(void *h, uint8_t pipe, uint8_t *buf, uint32_t len, uint32_t *done, OVERLAPPED *ov)
{
    int n;
    if (!usable(h)) return 0;
    n = pipe == 0x82 ? stream_read(buf, (int)len) : 0;
    if (n < 0) { errno = ERROR_SEM_TIMEOUT; return 0; }
    if (pipe != 0x82) { memset(buf, 0, len); n = (int)len; }
    *done = (uint32_t)n;
    if (ov) ov->InternalHigh = (uintptr_t)n;
    return 1;
}

int WinUsb_GetOverlappedResult(void *h, OVERLAPPED *ov, uint32_t *done, int wait)
{
    if (!usable(h)) return 0;
    *done = (uint32_t)ov->InternalHigh;
    return 1;
}
