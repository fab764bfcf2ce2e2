/* Stand-in for MVS.dll (Tool/Func/PTS2CAD), the plane segmentation and section sketching AutoDrawLocal
   calls.
   PlaneFit(n, xs, ys, zs, is, dir): finds the planes of the cloud one after the other (RANSAC on a sample,
   least-squares refit, then all remaining points within the tolerance) and writes
     dir/eqn/planes.txt        "tol <t>" then one line per plane: "<id> <a> <b> <c> <d> <count>" (ax+by+cz+d=0)
     dir/xyz/plane_<id>.xyz    the plane's points, "x y z" per line
   (eqn, xyz = GlobalConfig.json Eqn_FolderName, Xyz_FolderName: AutoDrawLocal's mEqn/mXyz_FolderPath).
   sketch(dir, rMin, rMax, "x"|"y"|"z", out, sMin, sMax): takes the points of the planes crossing the slab
   rMin..rMax along that axis (and sMin..sMax along the other horizontal axis for x/y), traces each plane
   as a line in the section (split where its points have gaps), joins the traces at their corners and writes
     out/wall.txt          the walls as "3dpoly", "x,y,z" rows, "close" when the outline closes, blank line;
     out/projections.json  {"left":[...],"right":[...]} of {"original_point":[x,y,z],"projection_point":[x,y,z]}:
                           the mean wall position in three stretches of each trace and its foot on the
                           fitted line (left / right of the line's direction).
   Coordinates are those given to PlaneFit; the section lines lie at the middle of the slab. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <locale.h>
#include <sys/stat.h>

#define MAXPL 64
#define WALL_TXT "wall.txt"          /* = GlobalConfig.json WallTxt_FileName */
#define PROJ_JSON "projections.json" /* = GlobalConfig.json ProjectionsJson_FileName */

static uint64_t rng = 88172645463325252ULL;
static uint64_t rnd(void) { rng ^= rng << 13; rng ^= rng >> 7; rng ^= rng << 17; return rng; }

static locale_t c_locale(locale_t *old)
{
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    *old = uselocale(c);
    return c;
}

/* eigenvector of the smallest eigenvalue of a symmetric 3x3 matrix (Jacobi rotations) */
static void normal_of(double A[3][3], double *v)
{
    double V[3][3] = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
    for (int sweep = 0; sweep < 50; sweep++) {
        if (A[0][1] * A[0][1] + A[0][2] * A[0][2] + A[1][2] * A[1][2] < 1e-30) break;
        for (int p = 0; p < 2; p++) for (int q = p + 1; q < 3; q++) {
            if (fabs(A[p][q]) < 1e-300) continue;
            double th = (A[q][q] - A[p][p]) / (2 * A[p][q]);
            double t = (th >= 0 ? 1 : -1) / (fabs(th) + sqrt(th * th + 1)), c = 1 / sqrt(t * t + 1), s = t * c;
            for (int k = 0; k < 3; k++) { double a = A[k][p], b = A[k][q]; A[k][p] = c * a - s * b; A[k][q] = s * a + c * b; }
            for (int k = 0; k < 3; k++) { double a = A[p][k], b = A[q][k]; A[p][k] = c * a - s * b; A[q][k] = s * a + c * b; }
            for (int k = 0; k < 3; k++) { double a = V[k][p], b = V[k][q]; V[k][p] = c * a - s * b; V[k][q] = s * a + c * b; }
        }
    }
    int m = 0;
    for (int i = 1; i < 3; i++) if (A[i][i] < A[m][m]) m = i;
    for (int k = 0; k < 3; k++) v[k] = V[k][m];
}

/* least-squares plane of the points idx[0..m) */
static void fit(const double *P, const int *idx, int m, double *pl)
{
    double c[3] = { 0 }, A[3][3] = { { 0 } };
    for (int j = 0; j < m; j++) for (int k = 0; k < 3; k++) c[k] += P[3 * idx[j] + k] / m;
    for (int j = 0; j < m; j++) {
        const double *p = P + 3 * idx[j];
        for (int a = 0; a < 3; a++) for (int b = 0; b < 3; b++) A[a][b] += (p[a] - c[a]) * (p[b] - c[b]);
    }
    normal_of(A, pl);
    pl[3] = -(pl[0] * c[0] + pl[1] * c[1] + pl[2] * c[2]);
}

static double dist(const double *pl, const double *p) { return pl[0] * p[0] + pl[1] * p[1] + pl[2] * p[2] + pl[3]; }

int PlaneFit(int64_t psSize, const float *xs, const float *ys, const float *zs, const float *is, const char *outputFNcc)
{
    (void)is;                  /* intensities do not take part in the geometry */
    if (psSize < 3 || !xs || !ys || !zs || !outputFNcc || psSize > INT32_MAX) return 0;
    int n = (int)psSize;
    rng = 88172645463325252ULL;                            /* same cloud, same planes */
    char path[4096];
    mkdir(outputFNcc, 0777);
    snprintf(path, sizeof path, "%s/eqn", outputFNcc); mkdir(path, 0777);
    snprintf(path, sizeof path, "%s/xyz", outputFNcc); mkdir(path, 0777);
    snprintf(path, sizeof path, "%s/eqn/planes.txt", outputFNcc);
    FILE *eq = fopen(path, "w");
    if (!eq) return 0;
    locale_t old, cl = c_locale(&old);

    double *P = malloc((size_t)n * 3 * sizeof *P), lo[3] = { INFINITY, INFINITY, INFINITY }, hi[3] = { -INFINITY, -INFINITY, -INFINITY };
    for (int i = 0; i < n; i++) {
        P[3 * i] = xs[i]; P[3 * i + 1] = ys[i]; P[3 * i + 2] = zs[i];
        for (int k = 0; k < 3; k++) { if (P[3 * i + k] < lo[k]) lo[k] = P[3 * i + k]; if (P[3 * i + k] > hi[k]) hi[k] = P[3 * i + k]; }
    }
    double diag = sqrt((hi[0] - lo[0]) * (hi[0] - lo[0]) + (hi[1] - lo[1]) * (hi[1] - lo[1]) + (hi[2] - lo[2]) * (hi[2] - lo[2]));
    double tol = diag * 0.0015 > 1e-9 ? diag * 0.0015 : 1e-9;
    int minPts = n / 200 > 30 ? n / 200 : 30, planes = 0, left = n;
    int *free_ = malloc((size_t)n * sizeof *free_), *S = malloc(20000 * sizeof *S), *in = malloc((size_t)n * sizeof *in);
    char *used = calloc(n, 1);
    fprintf(eq, "tol %.6f\n", tol);

    while (planes < MAXPL && left >= minPts) {
        int nf = 0;
        for (int i = 0; i < n; i++) if (!used[i]) free_[nf++] = i;
        int ns = nf < 20000 ? nf : 20000;
        for (int j = 0; j < ns; j++) S[j] = nf <= 20000 ? free_[j] : free_[rnd() % nf];
        double best[4] = { 0 };
        int bestCnt = 0;
        for (int it = 0; it < 500; it++) {
            const double *a = P + 3 * S[rnd() % ns], *b = P + 3 * S[rnd() % ns], *c = P + 3 * S[rnd() % ns];
            double u[3] = { b[0] - a[0], b[1] - a[1], b[2] - a[2] }, v[3] = { c[0] - a[0], c[1] - a[1], c[2] - a[2] };
            double pl[4] = { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0], 0 };
            double len = sqrt(pl[0] * pl[0] + pl[1] * pl[1] + pl[2] * pl[2]);
            if (len < 1e-12 * diag * diag) continue;
            for (int k = 0; k < 3; k++) pl[k] /= len;
            pl[3] = -(pl[0] * a[0] + pl[1] * a[1] + pl[2] * a[2]);
            int cnt = 0;
            for (int j = 0; j < ns; j++) if (fabs(dist(pl, P + 3 * S[j])) < tol) cnt++;
            if (cnt > bestCnt) { bestCnt = cnt; memcpy(best, pl, sizeof best); }
        }
        if ((double)bestCnt / ns * nf < minPts) break;
        /* refit on the sample's inliers, then take all free points within the tolerance */
        int m = 0;
        for (int j = 0; j < ns; j++) if (fabs(dist(best, P + 3 * S[j])) < tol) in[m++] = S[j];
        fit(P, in, m, best);
        m = 0;
        for (int j = 0; j < nf; j++) if (fabs(dist(best, P + 3 * free_[j])) < tol) in[m++] = free_[j];
        if (m < minPts) break;
        snprintf(path, sizeof path, "%s/xyz/plane_%d.xyz", outputFNcc, planes);
        FILE *f = fopen(path, "w");
        if (!f) break;
        for (int j = 0; j < m; j++) { const double *p = P + 3 * in[j]; fprintf(f, "%.4f %.4f %.4f\n", p[0], p[1], p[2]); used[in[j]] = 1; }
        fclose(f);
        fprintf(eq, "%d %.9f %.9f %.9f %.6f %d\n", planes, best[0], best[1], best[2], best[3], m);
        planes++;
        left -= m;
    }
    fclose(eq);
    uselocale(old); freelocale(cl);
    free(P); free(free_); free(S); free(in); free(used);
    return planes > 0;
}

/* ---------------------------------------------------------------- sketch */

typedef struct { double e[2][2], d[2], len; } seg;           /* wall trace in section coordinates (u, v) */
typedef struct { double o[2], p[2]; int left; } dev;        /* mean wall position and its foot on the trace */

static double num(const char *s)
{
    char b[64], *end;
    if (!s) return NAN;
    snprintf(b, sizeof b, "%s", s);
    for (char *p = b; *p; p++) if (*p == ',') *p = '.';
    double v = strtod(b, &end);
    return end == b ? NAN : v;
}

static int cmpt(const void *a, const void *b) { double x = ((const double *)a)[0], y = ((const double *)b)[0]; return (x > y) - (x < y); }
static double cross2(const double *a, const double *b) { return a[0] * b[1] - a[1] * b[0]; }
static int same(const double *a, const double *b, double eps) { return hypot(a[0] - b[0], a[1] - b[1]) < eps; }

static void put3(FILE *f, const double *uv, int iu, int iv, int ia, double mid, const char *sep)
{
    double p[3];
    p[iu] = uv[0]; p[iv] = uv[1]; p[ia] = mid;
    fprintf(f, "%.3f%s%.3f%s%.3f", p[0], sep, p[1], sep, p[2]);
}

/* returns the number of wall polylines written, -1 when the plane data or the output cannot be used */
int sketch(const char *folderNamecc, const char *rMincc, const char *rMaxcc, const char *direcc, const char *outputFNcc,
           const char *sMincc, const char *sMaxcc)
{
    if (!folderNamecc || !direcc || !outputFNcc) return -1;
    int ia = (direcc[0] | 32) == 'x' ? 0 : (direcc[0] | 32) == 'y' ? 1 : (direcc[0] | 32) == 'z' ? 2 : -1;
    if (ia < 0) return -1;
    int iu = ia == 0 ? 1 : 0, iv = ia == 2 ? 1 : 2, minor = ia == 0 ? 1 : ia == 1 ? 0 : -1;
    locale_t old, cl = c_locale(&old);
    double rMin = num(rMincc), rMax = num(rMaxcc), sMin = num(sMincc), sMax = num(sMaxcc), mid = (rMin + rMax) / 2, tol = 0;
    if (!(sMin < sMax)) minor = -1;
    char path[4096];
    snprintf(path, sizeof path, "%s/eqn/planes.txt", folderNamecc);
    FILE *eq = fopen(path, "r"), *wt = NULL, *pj = NULL;
    int nseg = 0, ndev = 0, res = -1, id, cnt;
    seg *sg = NULL;
    dev *dv = NULL;
    double *buf = NULL, pl[4];                           /* (t, s) of the plane's points in the slab */
    size_t cap = 0;
    if (!eq || fscanf(eq, " tol %lf", &tol) != 1 || !(rMin <= rMax)) goto done;
    while (fscanf(eq, "%d %lf %lf %lf %lf %d", &id, &pl[0], &pl[1], &pl[2], &pl[3], &cnt) == 6) {
        double nl = hypot(pl[iu], pl[iv]);
        if (fabs(pl[ia]) > 0.5 || nl < 1e-9) continue;   /* plane (nearly) parallel to the section */
        snprintf(path, sizeof path, "%s/xyz/plane_%d.xyz", folderNamecc, id);
        FILE *f = fopen(path, "r");
        if (!f) continue;
        double p[3], c[2] = { 0, 0 };
        size_t m = 0;
        while (fscanf(f, "%lf %lf %lf", &p[0], &p[1], &p[2]) == 3) {
            if (p[ia] < rMin || p[ia] > rMax || (minor >= 0 && (p[minor] < sMin || p[minor] > sMax))) continue;
            if (2 * m + 2 > cap) { cap = cap ? 2 * cap : 4096; buf = realloc(buf, cap * sizeof *buf); }
            buf[2 * m] = p[iu]; buf[2 * m + 1] = p[iv]; m++;
            c[0] += p[iu]; c[1] += p[iv];
        }
        fclose(f);
        if (m < 5) continue;
        c[0] /= m; c[1] /= m;
        double nn[2] = { pl[iu] / nl, pl[iv] / nl }, d[2] = { -nn[1], nn[0] };
        for (size_t j = 0; j < m; j++) {
            double du = buf[2 * j] - c[0], dw = buf[2 * j + 1] - c[1];
            buf[2 * j] = du * d[0] + dw * d[1];            /* along the trace */
            buf[2 * j + 1] = du * nn[0] + dw * nn[1];      /* off the trace */
        }
        qsort(buf, m, 2 * sizeof *buf, cmpt);
        for (size_t a = 0, b; a < m; a = b) {             /* runs without gaps: one trace each */
            for (b = a + 1; b < m && buf[2 * b] - buf[2 * (b - 1)] <= 15 * tol; b++);
            double t0 = buf[2 * a], t1 = buf[2 * (b - 1)], L = t1 - t0;
            if (b - a < 5 || L < 3 * tol) continue;
            sg = realloc(sg, (nseg + 1) * sizeof *sg);
            seg *s = &sg[nseg++];
            for (int k = 0; k < 2; k++) { s->e[0][k] = c[k] + d[k] * t0; s->e[1][k] = c[k] + d[k] * t1; s->d[k] = d[k]; }
            s->len = L;
            for (int k = 0; k < 3; k++) {                  /* three stretches: mean offset from the line */
                double st = 0, so = 0;
                int q = 0;
                for (size_t j = a; j < b; j++) {
                    int bin = (int)((buf[2 * j] - t0) / L * 3);
                    if (bin == k || (k == 2 && bin == 3)) { st += buf[2 * j]; so += buf[2 * j + 1]; q++; }
                }
                if (q < 3 || fabs(so / q) < 0.02 * tol) continue;
                dv = realloc(dv, (ndev + 1) * sizeof *dv);
                dev *v = &dv[ndev++];
                for (int h = 0; h < 2; h++) { v->p[h] = c[h] + d[h] * st / q; v->o[h] = v->p[h] + nn[h] * so / q; }
                v->left = so > 0;
            }
        }
    }
    /* corners: move each end to the crossing with a non-parallel trace ending or passing near it */
    double snap = 15 * tol;
    for (int i = 0; i < nseg; i++) for (int e = 0; e < 2; e++) {
        double bestd = snap, X[2], bx[2];
        int found = 0;
        for (int j = 0; j < nseg; j++) {
            double den = cross2(sg[i].d, sg[j].d);
            if (j == i || fabs(den) < 0.5) continue;
            double w[2] = { sg[j].e[0][0] - sg[i].e[0][0], sg[j].e[0][1] - sg[i].e[0][1] }, a = cross2(w, sg[j].d) / den;
            X[0] = sg[i].e[0][0] + sg[i].d[0] * a; X[1] = sg[i].e[0][1] + sg[i].d[1] * a;
            double bj = (X[0] - sg[j].e[0][0]) * sg[j].d[0] + (X[1] - sg[j].e[0][1]) * sg[j].d[1];
            double dd = hypot(X[0] - sg[i].e[e][0], X[1] - sg[i].e[e][1]);
            if (bj < -snap || bj > sg[j].len + snap || dd >= bestd) continue;
            bestd = dd; bx[0] = X[0]; bx[1] = X[1]; found = 1;
        }
        if (found) { sg[i].e[e][0] = bx[0]; sg[i].e[e][1] = bx[1]; }
    }
    snprintf(path, sizeof path, "%s/" WALL_TXT, outputFNcc);
    wt = fopen(path, "w");
    snprintf(path, sizeof path, "%s/" PROJ_JSON, outputFNcc);
    pj = fopen(path, "w");
    if (!wt || !pj) goto done;
    /* chain the traces sharing ends into polylines */
    res = 0;
    char *used = calloc(nseg + 1, 1);
    double (*pt)[2] = malloc((2 * nseg + 2) * sizeof *pt), (*bk)[2] = malloc((2 * nseg + 2) * sizeof *bk), eps = tol * 0.5;
    for (int k = 0; k < nseg; k++) {
        if (used[k]) continue;
        used[k] = 1;
        int np = 2, nb = 0;
        memcpy(pt[0], sg[k].e[0], sizeof pt[0]); memcpy(pt[1], sg[k].e[1], sizeof pt[1]);
        for (int dir = 0; dir < 2; dir++) {
            for (int grown = 1; grown;) {
                grown = 0;
                double *end = dir ? (nb ? bk[nb - 1] : pt[0]) : pt[np - 1];
                for (int j = 0; j < nseg && !grown; j++) {
                    if (used[j]) continue;
                    int e = same(sg[j].e[0], end, eps) ? 1 : same(sg[j].e[1], end, eps) ? 0 : -1;
                    if (e < 0) continue;
                    used[j] = grown = 1;
                    memcpy(dir ? bk[nb++] : pt[np++], sg[j].e[e], sizeof pt[0]);
                }
            }
        }
        fputs("3dpoly\n", wt);
        int total = nb + np, closed = total >= 4;
        const double *first = nb ? bk[nb - 1] : pt[0];
        closed = closed && same(first, pt[np - 1], eps);
        for (int j = nb - 1; j >= 0; j--) { put3(wt, bk[j], iu, iv, ia, mid, ","); fputc('\n', wt); }
        for (int j = 0; j < np - closed; j++) { put3(wt, pt[j], iu, iv, ia, mid, ","); fputc('\n', wt); }
        fputs(closed ? "close\n\n" : "\n", wt);
        res++;
    }
    free(used); free(pt); free(bk);
    for (int side = 1; side >= 0; side--) {
        fprintf(pj, "%s\"%s\": [", side ? "{" : ", ", side ? "left" : "right");
        for (int j = 0, k = 0; j < ndev; j++) {
            if (dv[j].left != side) continue;
            fprintf(pj, "%s{\"original_point\": [", k++ ? ", " : "");
            put3(pj, dv[j].o, iu, iv, ia, mid, ", ");
            fputs("], \"projection_point\": [", pj);
            put3(pj, dv[j].p, iu, iv, ia, mid, ", ");
            fputs("]}", pj);
        }
        fputs("]", pj);
    }
    fputs("}\n", pj);
done:
    if (eq) fclose(eq);
    if (wt) fclose(wt);
    if (pj) fclose(pj);
    uselocale(old); freelocale(cl);
    free(buf); free(sg); free(dv);
    return res;
}
