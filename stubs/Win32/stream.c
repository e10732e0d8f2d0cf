/* Stand-in for the scanner board's data stream on endpoint 0x82 (see board.c): combined records
   of the layout the board file names, made from its scene while the mirror and pan turn.
   A record: header (1, length, source, order), per frequency the four words Sy, Sx, By, Bx,
   the mirror and pan encoder words (time count in the top byte, position below), the time.
   The signal S has the wall's amplitude and a phase of 2*pi*range/ambiguity against the base B. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>
#include <math.h>
#include "board.h"

#define MAXWALLS 64

struct wall { double p0, p1, m0, m1, range, amp; };

static struct wall walls[MAXWALLS];
static int nwalls;
static int source_id, nfreq, reclen;
static double enc_pan, enc_mirror, mirror_tps, pan_tps, rate, ambiguity, background_range, background_amp;
static int window;
static uint64_t nrec;
static uint16_t order;
static uint32_t pending[64];
static int npending, pendpos;

void scene_reset(void)
{
    nwalls = 0;
    source_id = 1; nfreq = 1;
    enc_pan = 1 << 20; enc_mirror = 1 << 16;
    mirror_tps = 25; pan_tps = 25 * 0.036 / 360; rate = 250000;
    ambiguity = 40; background_range = 30; background_amp = 200;
    window = 400;
    nrec = 0; order = 0; npending = pendpos = 0;
}

void scene_line(const char *line)
{
    char key[32];
    struct wall w;
    if (sscanf(line, "%31s", key) != 1) return;
    if (!strcmp(key, "record")) sscanf(line, "%*s %i %i", &source_id, &nfreq);
    else if (!strcmp(key, "encoders")) sscanf(line, "%*s %lf %lf", &enc_pan, &enc_mirror);
    else if (!strcmp(key, "speed")) sscanf(line, "%*s %lf %lf", &mirror_tps, &pan_tps);
    else if (!strcmp(key, "rate")) sscanf(line, "%*s %lf %d", &rate, &window);
    else if (!strcmp(key, "ambiguity")) sscanf(line, "%*s %lf", &ambiguity);
    else if (!strcmp(key, "background")) sscanf(line, "%*s %lf %lf", &background_range, &background_amp);
    else if (!strcmp(key, "wall") && nwalls < MAXWALLS
             && sscanf(line, "%*s %lf %lf %lf %lf %lf %lf", &w.p0, &w.p1, &w.m0, &w.m1, &w.range, &w.amp) == 6)
        walls[nwalls++] = w;
}

void stream_go(uint32_t mode) { }

static int32_t word(double v) { return (int32_t)lrint(v) & ~0xff; }

/* The next record into pending[] */
static void make_record(void)
{
    double t = nrec / rate;
    double pan = fmod(360.0 * pan_tps * t, 360.0), mirror = fmod(360.0 * mirror_tps * t, 360.0);
    double range = background_range, amp = background_amp, phi;
    int i, f, n = 0;
    for (i = 0; i < nwalls; i++)
        if (pan >= walls[i].p0 && pan < walls[i].p1 && mirror >= walls[i].m0 && mirror < walls[i].m1) {
            range = walls[i].range; amp = walls[i].amp; break;
        }
    reclen = 4 * nfreq + 4;
    pending[n++] = ((uint32_t)(0x8000 + (reclen << 8) + source_id) << 16) | order++;
    for (f = 0; f < nfreq; f++) {
        phi = 2 * M_PI * range / ambiguity * (f + 1);
        pending[n++] = (uint32_t)word(amp * 65536.0 * sin(phi));     /* Sy */
        pending[n++] = (uint32_t)word(amp * 65536.0 * cos(phi));     /* Sx */
        pending[n++] = 0;                                            /* By */
        pending[n++] = (uint32_t)word(1 << 26);                      /* Bx */
    }
    pending[n++] = (0u << 24) | ((uint32_t)lrint(mirror / 360.0 * enc_mirror) & 0xffffff);
    pending[n++] = (0u << 24) | ((uint32_t)lrint(pan / 360.0 * enc_pan) & 0xffffff);
    pending[n++] = (uint32_t)((nrec * window) & 0x7fffffff);
    npending = n; pendpos = 0;
    nrec++;
}

/* Fills len bytes with whole words of the endless record stream. */
int stream_read(uint8_t *buf, int len)
{
    uint32_t *w = (uint32_t *)buf;
    int i, nw = len / 4;
    for (i = 0; i < nw; i++) {
        if (pendpos >= npending) make_record();
        w[i] = pending[pendpos++];
    }
    return nw * 4;
}
