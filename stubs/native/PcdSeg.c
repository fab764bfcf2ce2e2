/* Stand-in for PcdSeg.dll (Tool/Dll3rd/NotManaged/Slice), the point-cloud slicer PsOperator_Calc calls:
   keeps a copy of the cloud; setMat stores a 4x4 row-major matrix (p' = M p, translation in 3/7/11);
   run selects the points whose transformed coordinate along the major axis (0 x, 1 y, 2 z) lies in
   [majorMin, majorMax] (and, for x/y, whose other horizontal coordinate lies in [minorMin, minorMax]),
   thinned by a voxel grid when asked; write2DXF writes the selection as DXF POINT entities, transformed
   or original; prepareFloorCeilZ takes the floor and ceiling from the densest z bins of the lower and
   upper half of the cloud; prepareRotationMat uses LineDetector's turn_to_positive. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <locale.h>

int turn_to_positive(int64_t psSize, const float *xs, const float *ys, const float *zs, float *outputMatrix);

typedef struct {
    int n, nsel;
    double *p;                 /* x, y, z per point */
    int *sel;
    float mat[16], rot[16], floorZ, ceilZ;
    char *log;
} slicer;

static const float ident[16] = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

static void tf(const slicer *s, int i, double *o)
{
    const double *q = s->p + 3 * i;
    const float *m = s->mat;
    for (int r = 0; r < 3; r++) o[r] = m[4 * r] * q[0] + m[4 * r + 1] * q[1] + m[4 * r + 2] * q[2] + m[4 * r + 3];
}

static void logf_(slicer *s, const char *fmt, double a, double b)
{
    FILE *f = s->log ? fopen(s->log, "a") : NULL;
    if (!f) return;
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(c);
    fprintf(f, fmt, a, b);
    uselocale(old); freelocale(c);
    fclose(f);
}

void *createSlicerHandlerByPs(int psSize, const double *xs, const double *ys, const double *zs)
{
    if (psSize <= 0 || !xs || !ys || !zs) return NULL;
    slicer *s = calloc(1, sizeof *s);
    s->n = psSize;
    s->p = malloc((size_t)psSize * 3 * sizeof *s->p);
    for (int i = 0; i < psSize; i++) { s->p[3 * i] = xs[i]; s->p[3 * i + 1] = ys[i]; s->p[3 * i + 2] = zs[i]; }
    memcpy(s->mat, ident, sizeof ident);
    memcpy(s->rot, ident, sizeof ident);
    s->floorZ = s->ceilZ = NAN;
    return s;
}

int getPsSize(void *h) { return h ? ((slicer *)h)->n : 0; }
static double get(void *h, int i, int k) { slicer *s = h; return s && i >= 0 && i < s->n ? s->p[3 * i + k] : NAN; }
double getX(void *h, int i) { return get(h, i, 0); }
double getY(void *h, int i) { return get(h, i, 1); }
double getZ(void *h, int i) { return get(h, i, 2); }

void setPlaneLogFilePath(void *h, const char *path)
{
    slicer *s = h;
    if (!s) return;
    free(s->log);
    s->log = path && *path ? strdup(path) : NULL;
}

/* floor / ceiling z of the points after the current matrix */
int prepareFloorCeilZ(void *h)
{
    enum { NZ = 200 };
    slicer *s = h;
    if (!s) return 0;
    double lo = INFINITY, hi = -INFINITY, q[3];
    for (int i = 0; i < s->n; i++) { tf(s, i, q); if (q[2] < lo) lo = q[2]; if (q[2] > hi) hi = q[2]; }
    if (!(hi > lo)) return 0;
    int cnt[NZ] = { 0 };
    double sum[NZ] = { 0 }, w = (hi - lo) / NZ;
    for (int i = 0; i < s->n; i++) {
        tf(s, i, q);
        int b = (int)((q[2] - lo) / w);
        if (b >= NZ) b = NZ - 1;
        cnt[b]++; sum[b] += q[2];
    }
    int fb = 0, cb = NZ - 1;
    for (int b = 0; b < NZ / 2; b++) if (cnt[b] > cnt[fb]) fb = b;
    for (int b = NZ - 1; b >= NZ / 2; b--) if (cnt[b] > cnt[cb]) cb = b;
    s->floorZ = (float)(sum[fb] / cnt[fb]);
    s->ceilZ = (float)(sum[cb] / cnt[cb]);
    logf_(s, "prepareFloorCeilZ floorZ=%.3f ceilZ=%.3f\n", s->floorZ, s->ceilZ);
    return 1;
}
float getFloorZ(void *h) { return h ? ((slicer *)h)->floorZ : NAN; }
float getCeilZ(void *h) { return h ? ((slicer *)h)->ceilZ : NAN; }

/* rotation about Z squaring the walls of the points after the current matrix (4x4 row-major) */
int prepareRotationMat(void *h)
{
    slicer *s = h;
    if (!s) return 0;
    float *f = malloc((size_t)s->n * 3 * sizeof *f), r[9];
    double q[3];
    for (int i = 0; i < s->n; i++) { tf(s, i, q); f[i] = (float)q[0]; f[s->n + i] = (float)q[1]; f[2 * s->n + i] = (float)q[2]; }
    int ok = turn_to_positive(s->n, f, f + s->n, f + 2 * s->n, r);
    free(f);
    memcpy(s->rot, ident, sizeof ident);
    for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) s->rot[4 * i + j] = r[3 * i + j];
    logf_(s, "prepareRotationMat angle=%.3f deg ok=%.0f\n", atan2(r[3], r[0]) * 180 / M_PI, ok);
    return ok;
}
float *getRotationMat(void *h) { return h ? ((slicer *)h)->rot : NULL; }

void setMat(void *h, const float *val)
{
    slicer *s = h;
    if (s) memcpy(s->mat, val ? val : ident, sizeof s->mat);
}
float *getMat(void *h) { return h ? ((slicer *)h)->mat : NULL; }

typedef struct { int64_t k[3]; int i; } vox;
static int cmpv(const void *a, const void *b)
{
    const vox *x = a, *y = b;
    for (int j = 0; j < 3; j++) if (x->k[j] != y->k[j]) return x->k[j] < y->k[j] ? -1 : 1;
    return x->i - y->i;
}

int run(void *h, int downsampleFlag, int majorIndex, float majorMin, float majorMax, float minorMin, float minorMax)
{
    slicer *s = h;
    if (!s || majorIndex < 0 || majorIndex > 2) return 0;
    int minor = majorIndex == 0 ? 1 : majorIndex == 1 ? 0 : -1;
    if (!(minorMin < minorMax)) minor = -1;           /* no minor range given (z sections pass 0, 0) */
    free(s->sel);
    s->sel = malloc((size_t)s->n * sizeof *s->sel);
    s->nsel = 0;
    double q[3], lo[3] = { INFINITY, INFINITY, INFINITY }, hi[3] = { -INFINITY, -INFINITY, -INFINITY };
    for (int i = 0; i < s->n; i++) {
        tf(s, i, q);
        if (q[majorIndex] < majorMin || q[majorIndex] > majorMax) continue;
        if (minor >= 0 && (q[minor] < minorMin || q[minor] > minorMax)) continue;
        s->sel[s->nsel++] = i;
        for (int k = 0; k < 3; k++) { if (q[k] < lo[k]) lo[k] = q[k]; if (q[k] > hi[k]) hi[k] = q[k]; }
    }
    if (downsampleFlag && s->nsel > 1) {
        /* voxel grid, leaf = 1/1000 of the selection's diagonal: one point kept per voxel */
        double leaf = sqrt((hi[0] - lo[0]) * (hi[0] - lo[0]) + (hi[1] - lo[1]) * (hi[1] - lo[1]) + (hi[2] - lo[2]) * (hi[2] - lo[2])) / 1000;
        if (leaf > 0) {
            vox *v = malloc((size_t)s->nsel * sizeof *v);
            for (int j = 0; j < s->nsel; j++) {
                tf(s, s->sel[j], q);
                for (int k = 0; k < 3; k++) v[j].k[k] = (int64_t)floor((q[k] - lo[k]) / leaf);
                v[j].i = s->sel[j];
            }
            qsort(v, s->nsel, sizeof *v, cmpv);
            int m = 0;
            for (int j = 0; j < s->nsel; j++)
                if (j == 0 || memcmp(v[j].k, v[j - 1].k, sizeof v[j].k) != 0) s->sel[m++] = v[j].i;
            s->nsel = m;
            free(v);
        }
    }
    return s->nsel > 0;
}

int write2DXF(void *h, const char *dxf_FilePath, int transformed)
{
    slicer *s = h;
    FILE *f = s && dxf_FilePath ? fopen(dxf_FilePath, "w") : NULL;
    if (!f) return 0;
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(c);
    fputs("  0\nSECTION\n  2\nHEADER\n  9\n$ACADVER\n  1\nAC1009\n  0\nENDSEC\n  0\nSECTION\n  2\nENTITIES\n", f);
    double q[3];
    for (int j = 0; j < s->nsel; j++) {
        if (transformed) tf(s, s->sel[j], q); else memcpy(q, s->p + 3 * s->sel[j], sizeof q);
        fprintf(f, "  0\nPOINT\n  8\n0\n 10\n%.4f\n 20\n%.4f\n 30\n%.4f\n", q[0], q[1], q[2]);
    }
    fputs("  0\nENDSEC\n  0\nEOF\n", f);
    uselocale(old); freelocale(c);
    return fclose(f) == 0;
}

/* drops the current selection (the points stay for the next run) */
void clear(void *h)
{
    slicer *s = h;
    if (!s) return;
    free(s->sel);
    s->sel = NULL;
    s->nsel = 0;
}
