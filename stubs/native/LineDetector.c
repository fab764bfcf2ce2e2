/* Stand-in for LineDetector.dll (Tool/Dll3rd/NotManaged/Rotate): turn_to_positive finds the rotation
   about Z that squares the cloud's main wall direction to the X/Y axes. The wall points (the floor and
   ceiling band cut off by z) are projected on the xy plane; for each trial angle in [-45, 45) degrees the
   rotated x and y coordinates are binned, and the angle whose histograms are sharpest (largest sum of
   squared bin counts: walls collapse into few bins when parallel to an axis) wins, searched at 0.5
   degree steps and refined at 0.01 degree. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

#define NB 1000

static int cmpd(const void *a, const void *b) { double x = *(const double *)a, y = *(const double *)b; return (x > y) - (x < y); }

static double score(const double *u, const double *v, long m, double R, double th, unsigned *hx, unsigned *hy)
{
    double c = cos(th), s = sin(th), k = NB / (2 * R), sum = 0;
    memset(hx, 0, NB * sizeof *hx); memset(hy, 0, NB * sizeof *hy);
    for (long i = 0; i < m; i++) {
        long bx = (long)((c * u[i] - s * v[i] + R) * k), by = (long)((s * u[i] + c * v[i] + R) * k);
        if (bx >= 0 && bx < NB) hx[bx]++;
        if (by >= 0 && by < NB) hy[by]++;
    }
    for (int b = 0; b < NB; b++) sum += (double)hx[b] * hx[b] + (double)hy[b] * hy[b];
    return sum;
}

/* outputMatrix: 9 floats, row-major 3x3 R with p' = R p. Returns 1 (true) when a rotation was found. */
int turn_to_positive(int64_t psSize, const float *xs, const float *ys, const float *zs, float *outputMatrix)
{
    float *o = outputMatrix;
    if (o) { memset(o, 0, 9 * sizeof *o); o[0] = o[4] = o[8] = 1; }
    if (!o || !xs || !ys || psSize < 3) return 0;
    double cx = 0, cy = 0, zmin = INFINITY, zmax = -INFINITY;
    for (int64_t i = 0; i < psSize; i++) {
        cx += xs[i]; cy += ys[i];
        if (zs) { if (zs[i] < zmin) zmin = zs[i]; if (zs[i] > zmax) zmax = zs[i]; }
    }
    cx /= psSize; cy /= psSize;
    double zlo = -INFINITY, zhi = INFINITY;
    if (zs && zmax > zmin) { zlo = zmin + 0.15 * (zmax - zmin); zhi = zmax - 0.15 * (zmax - zmin); }
    int64_t step = psSize / 200000 + 1;
    long m = 0, cap = (long)(psSize / step + 1);
    double *u = malloc(cap * sizeof *u), *v = malloc(cap * sizeof *v), *r = malloc(cap * sizeof *r);
    for (int64_t i = 0; i < psSize && m < cap; i += step) {
        if (zs && (zs[i] < zlo || zs[i] > zhi)) continue;
        u[m] = xs[i] - cx; v[m] = ys[i] - cy; r[m] = hypot(u[m], v[m]); m++;
    }
    int ok = 0;
    if (m >= 3) {
        qsort(r, m, sizeof *r, cmpd);
        double R = r[(long)(0.98 * (m - 1))] * 1.01;
        if (R > 0) {
            unsigned *hx = malloc(NB * sizeof *hx), *hy = malloc(NB * sizeof *hy);
            double best = -1, bt = 0, d2r = M_PI / 180;
            for (double a = -45; a < 45; a += 0.5) {
                double sc = score(u, v, m, R, a * d2r, hx, hy);
                if (sc > best) { best = sc; bt = a; }
            }
            double c0 = bt;
            for (double a = c0 - 0.5; a <= c0 + 0.5; a += 0.01) {
                double sc = score(u, v, m, R, a * d2r, hx, hy);
                if (sc > best) { best = sc; bt = a; }
            }
            double c = cos(bt * d2r), s = sin(bt * d2r);
            o[0] = (float)c; o[1] = (float)-s; o[3] = (float)s; o[4] = (float)c;
            ok = 1;
            free(hx); free(hy);
        }
    }
    free(u); free(v); free(r);
    return ok;
}
