/* Stand-in for the scanner's USB board (BY73/BY74, 04B4:1004) behind winusb.dll and setupapi.dll:
   one simulated board. The board is plugged in while the environment variable MELVANIA_BOARD
   names its board file (CBUS stations and the scene it looks at, see the README).
   Control requests: 32 data-flow write, 33 EMB cell, 34 XIL register, 36 SPI register,
   37 state. Registers and EMB cells hold what was written (the XTEST register answers the
   complement); a command written to the CBUS transmit cell is answered in the receive cell by
   the station at its address (id, version, parameters, EEPROM, signals, ADC channels and 1-Wire
   thermometers as the board file sets them); the UART registers reach the motor drives of drive.c; endpoint 0x82
   delivers the stream made by stream.c. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <errno.h>
#include <sys/stat.h>
#include <math.h>
#include "board.h"

#define EMB_CBUSXMT 50
#define EMB_CBUSRCV 51
#define EMB_PGMVER 55
#define EMB_SSERNUM 72
#define EMB_ISOGO 6

struct station { int addr, id, ver; uint16_t prm[64]; uint8_t ee[256]; uint8_t sigs[8]; uint16_t adc[32]; int chan, present;
                 uint8_t pad[4][9]; int dsn, dsrd, dswr, latch; };   /* 1-Wire thermometers: scratchpads */

struct board Board;
static struct station stations[256];
static int loaded;
static const char *loaded_from;
static struct timespec loaded_mtime;
static off_t loaded_size;

static void load_board(const char *path)
{
    char line[512];
    FILE *f;
    memset(&Board, 0, sizeof(Board));
    memset(stations, 0, sizeof(stations));
    scene_reset();
    f = fopen(path, "r");
    if (!f) return;
    while (fgets(line, sizeof(line), f)) {
        char key[32];
        int a, id, ver = 1;
        double deg;
        if (sscanf(line, "%31s", key) != 1 || key[0] == '#') continue;
        if (!strcmp(key, "station") && sscanf(line, "%*s %i %i %i", &a, &id, &ver) >= 2 && a >= 0 && a < 256) {
            stations[a].present = 1; stations[a].addr = a; stations[a].id = id; stations[a].ver = ver;
        } else if (!strcmp(key, "signals") && sscanf(line, "%*s %i %i %i", &a, &id, &ver) == 3 && a >= 0 && a < 256) {
            stations[a].sigs[id & 7] = (uint8_t)ver;
        } else if (!strcmp(key, "adc") && sscanf(line, "%*s %i %i %i", &a, &id, &ver) == 3 && a >= 0 && a < 256) {
            stations[a].adc[id & 31] = (uint16_t)ver;
        } else if (!strcmp(key, "temperature") && sscanf(line, "%*s %i %i %lf", &a, &id, &deg) == 3 && a >= 0 && a < 256) {
            int16_t t = (int16_t)lrint(deg * 16);                /* DS18B20: 1/16 degree */
            stations[a].pad[id & 3][0] = t & 0xff;
            stations[a].pad[id & 3][1] = (t >> 8) & 0xff;
        } else if (!strcmp(key, "serial")) {
            sscanf(line, "%*s %u", &Board.emb[EMB_SSERNUM]);
        } else {
            scene_line(line);
        }
    }
    fclose(f);
}

/* The board file named by MELVANIA_BOARD, loaded again when it names another file or the file
   changed; 0 when unplugged. */
int board_present(void)
{
    const char *p = getenv("MELVANIA_BOARD");
    struct stat st;
    if (!p || !*p) return 0;
    if (stat(p, &st) != 0) memset(&st, 0, sizeof(st));
    if (!loaded || strcmp(p, loaded_from) || st.st_size != loaded_size
        || st.st_mtim.tv_sec != loaded_mtime.tv_sec || st.st_mtim.tv_nsec != loaded_mtime.tv_nsec) {
        load_board(p);
        loaded_mtime = st.st_mtim;
        loaded_size = st.st_size;
        free((void *)loaded_from);
        loaded_from = strdup(p);
        loaded = 1;
    }
    return 1;
}

/* A CBUS command: address, op, two argument bytes. Answer: status in bits 8-15 (0 success,
   2 error when no station answers), data byte in bits 0-7. */
static uint32_t cbus(uint32_t code)
{
    int adr = code & 0xff, op = (code >> 8) & 0xff, a0 = (code >> 16) & 0xff, a1 = (code >> 24) & 0xff;
    struct station *s = &stations[adr];
    int data = 0;
    if (!s->present) return 2 << 8;
    if (op == 6) data = s->id;                                  /* ID */
    else if (op == 16) data = s->ver;                           /* VER */
    else if (op == 1) data = 0x10;                              /* QSTAT: idle, the last move done */
    else if (op == 4) s->ee[a0] = a1;                           /* WEE */
    else if (op == 5) data = s->ee[a0];                         /* REE */
    else if ((op >= 8 && op <= 15) || (op >= 25 && op <= 28) || (op >= 41 && op <= 44) || (op >= 54 && op <= 69)) {
        int n = op <= 15 ? op - 8 : op <= 28 ? op - 17 : op <= 44 ? op - 29 : op - 38;
        s->prm[n] = a0 | (a1 << 8);                             /* WPRMn */
    }
    else if (op == 49) data = (s->prm[a0 & 63] >> (a1 ? 8 : 0)) & 0xff;   /* RPRM */
    else if (op == 18) s->sigs[a0 & 7] = (s->sigs[a0 & 7] & 0xfe) | (a1 & 1); /* WSIGS: the alarm latch */
    else if (op == 19) data = s->sigs[a0 & 7];                  /* RSIGS */
    else if (op == 36) s->chan = a0 & 31;                       /* ADCN: select channel */
    else if (op == 22) {                                        /* DSCMD: thermometer a0, command a1 */
        s->dsn = a0 & 3;
        if (a1 == 0xBE) s->dsrd = 0;                            /* read scratchpad */
        if (a1 == 0x4E) s->dswr = 2;                            /* write scratchpad: TH, TL, config */
    }
    else if (op == 24) { if (s->dswr < 9) s->pad[s->dsn][s->dswr++] = a0; }   /* DSWBT */
    else if (op == 7) s->latch = 0x100 | s->pad[s->dsn][s->dsrd < 9 ? s->dsrd++ : 8];   /* RVAL: next byte */
    else if (op == 21 && s->latch) { data = s->latch & 0xff; s->latch = 0; }  /* RDAT of a byte read */
    else if (op == 21) data = (s->adc[s->chan] >> (a0 ? 8 : 0)) & 0xff;   /* RDAT */
    else if (op == 51) data = (s->adc[a1 & 31] >> (a0 ? 8 : 0)) & 0xff;   /* ADCD */
    else if (op == 2 || op == 3 || op == 37 || op == 38 || op == 70) data = 0; /* ACT0/1, ADCS, ADCR, CMEAS */
    else if (op == 52) data = 25;                               /* TMPD: 25 degrees */
    else data = 0;
    return (uint32_t)(data & 0xff);
}

static uint32_t get_le(const uint8_t *b, int n) { uint32_t v = 0; while (n--) v = (v << 8) | b[n]; return v; }
static void put_le(uint8_t *b, int n, uint32_t v) { int i; for (i = 0; i < n; i++) { b[i] = v & 0xff; v >>= 8; } }

/* One vendor control request; returns the bytes moved or -1. */
int board_control(int type, int req, int value, int index, uint8_t *buf, int len)
{
    int in = (type & 0x80) != 0;
    switch (req) {
    case 32:                                   /* data-flow unit write (firmware, SPI groups) */
        return len;
    case 33:                                   /* EMB cell */
        index &= 0xff;
        if (in) {
            uint32_t v = Board.emb[index];
            if (index == EMB_PGMVER && !v) v = 20;
            put_le(buf, len < 4 ? len : 4, v);
        } else {
            Board.emb[index] = get_le(buf, len < 4 ? len : 4);
            if (index == EMB_CBUSXMT) Board.emb[EMB_CBUSRCV] = cbus(Board.emb[index]);
            if (index == EMB_ISOGO) stream_go(Board.emb[index]);
        }
        return len;
    case 34:                                   /* XIL register, 16 bits; XTEST (0) answers the complement; */
        index &= 0xff;                         /* the UARTs and encoder counters are the drives' (drive.c) */
        if (in) {
            uint16_t v = index == 0 ? (uint16_t)~Board.xil[0] : Board.xil[index];
            drive_read(index, &v);
            put_le(buf, len < 2 ? len : 2, v);
        } else if (!drive_write(index, (uint16_t)get_le(buf, len < 2 ? len : 2)))
            Board.xil[index] = (uint16_t)get_le(buf, len < 2 ? len : 2);
        return len;
    case 36:                                   /* SPI register: index | 0x100 writes value */
        if (index & 0x100) Board.spi[index & 0xff] = (uint16_t)value;
        else { memset(buf, 0, len); put_le(buf, len < 2 ? len : 2, Board.spi[index & 0xff]); }
        return len;
    case 37:                                   /* state: configuration done */
        if (len > 0) buf[0] = 0x80;
        return len;
    }
    return -1;
}
