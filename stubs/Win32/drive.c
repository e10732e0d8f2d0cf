/* Stand-in for the two motor drives behind the scanner board's UARTs (see board.c): channel 0
   turns the mirror, channel 1 the pan. A plain drive: it answers the TML frames the host sends
   (sync 0xFF -> 0x0D, each command acknowledged with 0x4F, value requests answered with a value
   frame), holds the parameters written to it, and its position follows the commands: speed
   mode turns at CSPD, position mode moves by CPOS at CSPD and stops there, its speed changing
   at CACC on the way (braking in time to stop at the target); Stp stops, AxisOff and Reset
   switch it off. Units are the drive's counts and milliseconds, and each drive's encoder
   (counts the same) feeds the board's encoder counter registers. */
#include <string.h>
#include <stdint.h>
#include <math.h>
#include <time.h>
#include <pthread.h>
#include "board.h"

#define UARTDAT0 14
#define UARTDAT1 16
#define ENC0 19                              /* AROTL, AROTH, ACNTL, ACNTH of encoder 0; encoder 1 at 23 */

enum { MODE_NONE, MODE_SPEED, MODE_POSITION };

struct drive {
    uint8_t frame[16]; int flen;             /* frame being received */
    uint8_t out[64]; int ohead, otail;       /* bytes to the host */
    uint16_t mem[0x1000];                    /* parameters by address */
    int on, mode, pending, relative;
    double pos, speed, cruise, target, t;    /* counts, counts/ms (now and commanded), ms */
    double zero;                             /* encoder counter cleared here */
};

static struct drive drives[2];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

double board_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1e3 + ts.tv_nsec / 1e6;
}

static int32_t get_long(struct drive *d, int a) { return (int32_t)(d->mem[a & 0xfff] | ((uint32_t)d->mem[(a + 1) & 0xfff] << 16)); }
static double get_fixed(struct drive *d, int a) { return (int16_t)d->mem[(a + 1) & 0xfff] + d->mem[a & 0xfff] / 65536.0; }

/* The drive moves on to time t (ms) in steps of at most 0.05 ms: its speed goes at CACC (counts
   per ms squared; none written: at once) towards the commanded one, which a position move
   lowers so as to stop at its target. A time before the last state is taken back linearly. */
static double pos_at(struct drive *d, double t)
{
    double acc = fabs(get_fixed(d, 674)), v, want, h, p;
    if (t <= d->t) return d->pos - d->speed * (d->t - t);
    for (; d->t < t; d->t += h) {
        h = fmin(t - d->t, 0.05);
        want = d->mode == MODE_SPEED ? d->cruise : 0;
        if (d->mode == MODE_POSITION) {
            want = fmin(d->cruise, acc > 0 ? sqrt(2 * acc * fabs(d->target - d->pos)) : d->cruise);
            if (d->target < d->pos) want = -want;
        }
        if (d->speed == want && (d->mode != MODE_POSITION || d->pos == d->target)) h = t - d->t;
        v = acc <= 0 || fabs(want - d->speed) <= acc * h ? want : d->speed + (want > d->speed ? acc * h : -acc * h);
        p = d->pos + (d->speed + v) / 2 * h;
        d->speed = v;
        if (d->mode == MODE_POSITION && (d->target - d->pos) * (d->target - p) <= 0) { p = d->target; d->speed = 0; }
        d->pos = p;
    }
    d->t = t;
    return d->pos;
}

static void advance(struct drive *d) { pos_at(d, board_ms()); }

static void halt(struct drive *d) { advance(d); d->speed = d->cruise = 0; d->mode = MODE_NONE; }

static void put(struct drive *d, uint8_t b)
{
    if (d->otail - d->ohead < (int)sizeof(d->out)) d->out[d->otail++ % sizeof(d->out)] = b;
}

/* The value at address a as the drive reports it */
static uint16_t word(struct drive *d, int a)
{
    int32_t v;
    switch (a) {
    case 552: case 553:                      /* APOS */
        v = (int32_t)lrint(d->pos);
        return (uint16_t)(a == 552 ? v : v >> 16);
    case 556: case 557:                      /* ASPD, 16.16 */
        v = (int32_t)lrint(d->speed * 65536);
        return (uint16_t)(a == 556 ? v : v >> 16);
    case 776:                                /* MSR: axis on, motion complete */
        return (uint16_t)((d->on ? 0x2000 : 0) | ((d->mode == MODE_POSITION ? d->pos == d->target : d->speed == 0 && d->cruise == 0) ? 0x200 : 0));
    }
    return d->mem[a & 0xfff];
}

static void reply_value(struct drive *d, const uint8_t *f)
{
    int a = (f[7] << 8) | f[8], n = f[4] == 5 ? 12 : 10, i, s = 0;
    uint8_t r[14] = { 0 };
    advance(d);
    r[0] = (uint8_t)n;
    r[1] = f[5]; r[2] = f[6];                /* from the host's axis */
    r[3] = f[1]; r[4] = f[2];
    r[9] = word(d, a) >> 8; r[10] = word(d, a) & 0xff;
    if (n == 12) { r[11] = word(d, a + 1) >> 8; r[12] = word(d, a + 1) & 0xff; }
    for (i = 0; i <= n; i++) s += r[i];
    r[n + 1] = (uint8_t)s;
    for (i = 0; i < n + 2; i++) put(d, r[i]);
}

static void execute(struct drive *d, const uint8_t *f)
{
    int n = f[0] - 2, op1 = f[3], op2 = f[4];
    advance(d);
    if (n == 2) {
        if (op1 == 0x01 && op2 == 0x08) {    /* Upd: the motion set up starts */
            double cspd = get_fixed(d, 672);
            if (d->pending == MODE_SPEED) { d->mode = MODE_SPEED; d->cruise = d->on ? cspd : 0; }
            else if (d->pending == MODE_POSITION) {
                d->mode = MODE_POSITION;
                d->target = (d->relative ? d->pos : 0) + get_long(d, 670);
                d->cruise = d->on ? fabs(cspd) : 0;
            }
        }
        else if (op1 == 0x01 && op2 == 0xC4) halt(d);                    /* Stp */
        else if (op1 == 0x01 && op2 == 0x02) d->on = 1;                  /* AxisOn */
        else if ((op1 == 0x00 && op2 == 0x02) || (op1 == 0x04 && op2 == 0x02)) { halt(d); d->on = 0; } /* AxisOff, Reset */
    } else if (op1 == 0x59 && op2 == 0x09) {  /* mode and reference words */
        if (f[5] == 0xBB) d->pending = MODE_SPEED;
        else if (f[5] == 0xBD) d->pending = MODE_POSITION;
        else if (f[5] == 0xB1) d->pending = MODE_NONE;
        else if (f[5] == 0xDF) d->relative = 1;                          /* Cpr */
    } else if ((op1 & 0xFE) == 0x20 || (op1 & 0xFE) == 0x24) {          /* set int, long, fixed */
        int a = 0x200 | ((op1 & 1) << 8) | op2;
        d->mem[a] = (uint16_t)((f[5] << 8) | f[6]);
        if (n == 6) d->mem[a + 1] = (uint16_t)((f[7] << 8) | f[8]);
        if (a == 672 && d->mode == MODE_SPEED && d->on) d->cruise = get_fixed(d, 672);
    }
}

/* A byte from the host */
static void receive(struct drive *d, uint8_t b)
{
    int i, s = 0;
    if (d->flen == 0 && b == 0xFF) { d->ohead = d->otail = 0; put(d, 0x0D); return; }
    d->frame[d->flen++] = b;
    if (d->frame[0] < 4 || d->frame[0] > 8) { d->flen = 0; return; }
    if (d->flen < d->frame[0] + 2) return;
    d->flen = 0;
    for (i = 0; i <= d->frame[0]; i++) s += d->frame[i];
    if ((uint8_t)s != d->frame[d->frame[0] + 1]) return;
    put(d, 0x4F);
    if (d->frame[3] == 0xB0) reply_value(d, d->frame);
    else execute(d, d->frame);
}

/* The encoder counter of drive c: counts since it was cleared, within the turn the AROT
   registers set, and the turns passed */
static uint32_t counter(int c, double p, int *turns)
{
    struct drive *d = &drives[c];
    uint32_t rot = ((uint32_t)(Board.xil[ENC0 + 4 * c + 1] & 0xff) << 16 | Board.xil[ENC0 + 4 * c]) + 1;
    double q = floor(p - d->zero + 0.5);
    if (rot == 1) rot = 1u << 24;
    if (turns) *turns = (int)floor(q / rot);
    return (uint32_t)(q - floor(q / rot) * rot);
}

/* Encoder position word of drive c at time t for the stream (24 bits) */
uint32_t drive_encoder(int c, double t)
{
    uint32_t v;
    pthread_mutex_lock(&lock);
    v = counter(c, pos_at(&drives[c], t), 0) & 0xffffff;
    pthread_mutex_unlock(&lock);
    return v;
}

/* Position of drive c at time t, counts from its index */
double drive_position(int c, double t)
{
    double p;
    pthread_mutex_lock(&lock);
    p = pos_at(&drives[c], t);
    pthread_mutex_unlock(&lock);
    return p;
}

/* A register write that reaches the drives or the encoders; 1 when handled */
int drive_write(int reg, uint16_t v)
{
    int c = reg == UARTDAT0 ? 0 : reg == UARTDAT1 ? 1 : -1;
    pthread_mutex_lock(&lock);
    if (c >= 0) receive(&drives[c], (uint8_t)v);
    else if ((reg == ENC0 + 1 || reg == ENC0 + 5) && (v & 0x4000)) {  /* AROTH.CLR */
        struct drive *d = &drives[reg == ENC0 + 1 ? 0 : 1];
        advance(d);
        d->zero = d->pos;
    }
    pthread_mutex_unlock(&lock);
    return c >= 0;
}

/* A register read from the drives or the encoders; 1 when handled */
int drive_read(int reg, uint16_t *v)
{
    int c, k, turns, done = 1;
    struct drive *d;
    pthread_mutex_lock(&lock);
    if (reg == UARTDAT0 || reg == UARTDAT1) {
        d = &drives[reg == UARTDAT0 ? 0 : 1];
        *v = d->ohead < d->otail ? (uint16_t)(0x100 | d->out[d->ohead++ % sizeof(d->out)]) : 0;
    } else if (reg >= ENC0 && reg < ENC0 + 8) {
        c = (reg - ENC0) / 4; k = (reg - ENC0) % 4; d = &drives[c];
        advance(d);
        uint32_t cnt = counter(c, d->pos, &turns), mark = counter(c, 0, 0);  /* index at drive position 0 */
        if (k == 0) *v = (uint16_t)mark;
        else if (k == 1) *v = (uint16_t)((Board.xil[reg] & 0xff00) | ((mark >> 16) & 0xff));
        else if (k == 2) *v = (uint16_t)cnt;
        else *v = (uint16_t)(((cnt >> 16) & 0xff) | ((turns & 15) << 8));
    } else done = 0;
    pthread_mutex_unlock(&lock);
    return done;
}
