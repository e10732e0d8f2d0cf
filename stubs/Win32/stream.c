/* Stand-in for the scanner board's data stream on endpoint 0x82 (see board.c): combined records
   of the layout the board file names, made from its scene where the mirror and pan drives
   (drive.c) point, at the board file's record rate in real time.
   A record: header (1, length, source, order), per frequency the four words Sy, Sx, By, Bx,
   the mirror and pan encoder words (time count in the top byte, position below), the time;
   source 164 is the ADC board's C4 combined record of 10 words, Sy and Sx of up to three
   frequencies (in the order 1, 0, 2) against the fixed reference, the encoders, the time.
   The signal S has the wall's amplitude and a phase of 2*pi*range/ambiguity against the base B;
   a crosstalk line adds its constant (Sx, Sy) to the signal of every frequency of a C4 record,
   as light leaking inside the head would.
   The scene: walls (a range over a pan and mirror sector) and balls (sphere lines: the centre on
   the ray of a pan and mirror angle at a range, a radius), before a background. The ray of pan p
   and mirror angle m leaves the origin along (sin m sin p, sin m cos p, -cos m), as the
   processing's spherical deflector computes it for a mirror at 45 degrees without tilts or shifts;
   where it meets a ball it returns the range to the ball's near surface. The back face of the
   mirror (angles past 180) sends the ray of the front's 360 - m at pan + 180, so the scene is
   given for mirror 0..180 and both faces see it alike.
   Source 165 is the C5 record: the mirror (source 64) and pan (65) encoder records (header,
   position, time), then the C5 record of four points (header, packed words, time); a point is
   two groups of four channels (0, Sy or Sx of frequencies 0, 1, 2), each field its flag bit 1
   and a 16-bit value (12-bit mantissa and exponent), 31 bits a word, lowest bits first.
   With a tilt line in the board file, tilt records (source 0x55) of the head's two-axis
   inclinometer come between those records at the rate it names, see make_tilt. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>
#include <math.h>
#include <unistd.h>
#include "board.h"

#define MAXWALLS 64

struct wall { double p0, p1, m0, m1, range, amp; };
struct ball { double c[3], radius, amp; };

static struct wall walls[MAXWALLS];
static struct ball balls[MAXWALLS];
static int nwalls, nballs;
static int source_id, nfreq, reclen;
static double enc_pan, enc_mirror, t0, rate, ambiguity, background_range, background_amp;
static double xtalk_x, xtalk_y;   /* crosstalk added to Sx, Sy (amplitude units) */
static double tilt_rate, tilt_x, tilt_y, tilt_temp;   /* tilt records a second, tilt (arc-seconds), degrees C */
static uint64_t ntilt;
static int window;
static uint64_t nrec;
static uint16_t order;
static uint32_t pending[64];
static int npending, pendpos;

void scene_reset(void)
{
    nwalls = nballs = 0;
    source_id = 1; nfreq = 1;
    enc_pan = 1 << 20; enc_mirror = 1 << 16;
    rate = 250000; t0 = 0;
    ambiguity = 40; background_range = 30; background_amp = 200;
    window = 400;
    nrec = 0; order = 0; npending = pendpos = 0;
    tilt_rate = 0; ntilt = 0;
    xtalk_x = xtalk_y = 0;
}

/* The ray's direction at pan p and mirror angle m (degrees) */
static void ray(double p, double m, double d[3])
{
    p *= M_PI / 180; m *= M_PI / 180;
    d[0] = sin(m) * sin(p); d[1] = sin(m) * cos(p); d[2] = -cos(m);
}

void scene_line(const char *line)
{
    char key[32];
    struct wall w;
    double p, m, r;
    int i;
    if (sscanf(line, "%31s", key) != 1) return;
    if (!strcmp(key, "record")) sscanf(line, "%*s %i %i", &source_id, &nfreq);
    else if (!strcmp(key, "encoders")) sscanf(line, "%*s %lf %lf", &enc_pan, &enc_mirror);
    else if (!strcmp(key, "rate")) sscanf(line, "%*s %lf %d", &rate, &window);
    else if (!strcmp(key, "ambiguity")) sscanf(line, "%*s %lf", &ambiguity);
    else if (!strcmp(key, "crosstalk")) sscanf(line, "%*s %lf %lf", &xtalk_x, &xtalk_y);
    else if (!strcmp(key, "tilt")) sscanf(line, "%*s %lf %lf %lf %lf", &tilt_rate, &tilt_x, &tilt_y, &tilt_temp);
    else if (!strcmp(key, "background")) sscanf(line, "%*s %lf %lf", &background_range, &background_amp);
    else if (!strcmp(key, "wall") && nwalls < MAXWALLS
             && sscanf(line, "%*s %lf %lf %lf %lf %lf %lf", &w.p0, &w.p1, &w.m0, &w.m1, &w.range, &w.amp) == 6)
        walls[nwalls++] = w;
    else if (!strcmp(key, "sphere") && nballs < MAXWALLS
             && sscanf(line, "%*s %lf %lf %lf %lf %lf", &p, &m, &r, &balls[nballs].radius, &balls[nballs].amp) == 5) {
        ray(p, m, balls[nballs].c);
        for (i = 0; i < 3; i++) balls[nballs].c[i] *= r;
        nballs++;
    }
}

/* The stream starts (again) now */
void stream_go(uint32_t mode) { if (mode) { t0 = board_ms(); nrec = 0; ntilt = 0; } }

static int32_t word(double v) { return (int32_t)lrint(v) & ~0xff; }

/* The range and amplitude of the scene where the drives point at time t */
static void look(double t, double *range, double *amp)
{
    double pan = 360.0 * drive_position(1, t) / enc_pan, mirror = 360.0 * drive_position(0, t) / enc_mirror;
    double d[3], b, q, hit, near = 0;
    int i;
    *range = background_range; *amp = background_amp;
    pan -= 360.0 * floor(pan / 360.0); mirror -= 360.0 * floor(mirror / 360.0);
    if (mirror > 180) {                      /* the back face: the same ray as the front's at pan + 180 */
        mirror = 360 - mirror; pan = pan < 180 ? pan + 180 : pan - 180;
    }
    ray(pan, mirror, d);
    for (i = 0; i < nballs; i++) {           /* the nearest ball the ray meets */
        struct ball *s = &balls[i];
        b = d[0] * s->c[0] + d[1] * s->c[1] + d[2] * s->c[2];
        q = b * b - (s->c[0] * s->c[0] + s->c[1] * s->c[1] + s->c[2] * s->c[2]) + s->radius * s->radius;
        if (q < 0) continue;
        hit = b - sqrt(q);
        if (hit > 0 && (near == 0 || hit < near)) { near = hit; *amp = s->amp; }
    }
    if (near > 0) { *range = near; return; }
    for (i = 0; i < nwalls; i++)
        if (pan >= walls[i].p0 && pan < walls[i].p1 && mirror >= walls[i].m0 && mirror < walls[i].m1) {
            *range = walls[i].range; *amp = walls[i].amp; return;
        }
}

static int32_t code16(double v)       /* the inverse of the C5 value's exponent coding */
{
    int32_t x = (int32_t)lrint(fabs(v)), s = 1;
    if (x > 524287) x = 524287;
    if (x >= 8192) { while ((x >> s) >= 8192) s++; x = ((s + 1) << 12) | ((x >> s) - 4096); }
    return v < 0 ? ~x : x;
}

static uint64_t bits; static int nbits, nw5;
static void put_field(int32_t v)
{
    bits |= (uint64_t)((((uint32_t)v & 0xffff) << 1) | 1) << nbits;
    for (nbits += 17; nbits >= 31; nbits -= 31, bits >>= 31) pending[nw5++] = (uint32_t)(bits & 0x7fffffff);
}

/* The encoder records and a C5 record of four points into pending[] */
static void make_c5(void)
{
    double t = t0 + nrec * 1e3 / rate, sx[3], sy[3];
    int p, f, g, n = 0;
    uint32_t time = (uint32_t)((nrec * window) & 0x7fffffff);
    for (f = 0; f < 2; f++) {
        pending[n++] = ((uint32_t)(0x8000 + (3 << 8) + 64 + f) << 16) | order++;
        pending[n++] = drive_encoder(f, t);
        pending[n++] = time;
    }
    pending[n] = ((uint32_t)(0x8000 + (20 << 8) + 165) << 16) | order++;
    nw5 = n + 1; bits = 0; nbits = 0;
    for (p = 0; p < 4; p++) {
        double tp = t + p * 1e3 / rate;
        double range, amp;
        look(tp, &range, &amp);
        for (f = 0; f < 3; f++) {
            sy[f] = f < nfreq ? 64 * amp * sin(2 * M_PI * range / ambiguity * (f + 1)) : 0;
            sx[f] = f < nfreq ? 64 * amp * cos(2 * M_PI * range / ambiguity * (f + 1)) : 0;
        }
        for (g = 0; g < 2; g++) {
            put_field(0);
            for (f = 0; f < 3; f++) put_field(code16(g ? sx[f] : sy[f]));
        }
    }
    if (nbits) pending[nw5++] = (uint32_t)(bits & 0x7fffffff);
    pending[nw5++] = time;
    npending = nw5; pendpos = 0;
    nrec += 4;
}

/* A tilt record into pending[] when the next one is due: header, extension mask 1 in the top
   byte, 0, the temperature in 1/200 degree, sensor 0, 0, sensor 1, the time. The sensors turn
   with the head: at pan a (the pan encoder's) they read x cos a + y sin a and x sin a - y cos a,
   2^19 units a degree, 24 bits offset by 2^23. */
static int make_tilt(double t)
{
    double a, s0, s1;
    int n = 0;
    if (tilt_rate <= 0 || nrec * tilt_rate < ntilt * rate) return 0;
    a = 2 * M_PI * (((int32_t)(drive_encoder(1, t) << 8)) >> 8) / enc_pan;
    s0 = tilt_x * cos(a) + tilt_y * sin(a);
    s1 = tilt_x * sin(a) - tilt_y * cos(a);
    pending[n++] = ((uint32_t)(0x8000 + (8 << 8) + 0x55) << 16) | order++;
    pending[n++] = 1u << 24;
    pending[n++] = 0;
    pending[n++] = (uint32_t)lrint(tilt_temp * 200) & 0x7fff;
    pending[n++] = ((uint32_t)lrint(s0 * 524288 / 3600) + 0x800000) & 0xffffff;
    pending[n++] = 0;
    pending[n++] = ((uint32_t)lrint(s1 * 524288 / 3600) + 0x800000) & 0xffffff;
    pending[n++] = (uint32_t)((nrec * window) & 0x7fffffff);
    npending = n; pendpos = 0;
    ntilt++;
    return 1;
}

/* The next record into pending[] */
static void make_record(void)
{
    double t = t0 + nrec * 1e3 / rate;
    double range, amp, phi;
    int f, n = 0;
    if (make_tilt(t)) return;
    if (source_id == 165) { make_c5(); return; }
    look(t, &range, &amp);
    reclen = source_id == 164 ? 10 : 4 * nfreq + 4;
    pending[n++] = ((uint32_t)(0x8000 + (reclen << 8) + source_id) << 16) | order++;
    if (source_id == 164) {                  /* the C4 combined record: Sy, Sx of frequencies 1, 0, 2 */
        for (f = 0; f < 6; f++) pending[n + f] = 0;
        for (f = 0; f < nfreq && f < 3; f++) {
            int k = f == 0 ? 2 : f == 1 ? 0 : 4;
            phi = 2 * M_PI * range / ambiguity * (f + 1);
            pending[n + k] = (uint32_t)word((amp * sin(phi) + xtalk_y) * 65536.0);
            pending[n + k + 1] = (uint32_t)word((amp * cos(phi) + xtalk_x) * 65536.0);
        }
        n += 6;
    }
    else for (f = 0; f < nfreq; f++) {
        phi = 2 * M_PI * range / ambiguity * (f + 1);
        pending[n++] = (uint32_t)word(amp * 65536.0 * sin(phi));     /* Sy */
        pending[n++] = (uint32_t)word(amp * 65536.0 * cos(phi));     /* Sx */
        pending[n++] = 0;                                            /* By */
        pending[n++] = (uint32_t)word(1 << 26);                      /* Bx */
    }
    pending[n++] = drive_encoder(0, t);
    pending[n++] = drive_encoder(1, t);
    pending[n++] = (uint32_t)((nrec * window) & 0x7fffffff);
    npending = n; pendpos = 0;
    nrec++;
}

/* Fills len bytes with whole words of the endless record stream; the board makes each record
   at its time (within a millisecond), where the drives point then. */
int stream_read(uint8_t *buf, int len)
{
    uint32_t *w = (uint32_t *)buf;
    int i, nw = len / 4;
    double due;
    if (t0 == 0) t0 = board_ms();
    for (i = 0; i < nw; i++) {
        if (pendpos >= npending) {
            due = t0 + nrec * 1e3 / rate - board_ms();
            if (due > 1) usleep((useconds_t)(due * 1e3));
            make_record();
        }
        w[i] = pending[pendpos++];
    }
    return nw * 4;
}
