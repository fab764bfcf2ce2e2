/* Stand-in for EncapPdal.dll (Tool/Dll3rd/NotManaged/Pdal), the product's wrapper of PDAL's LAS reader:
   the functions NativeMethods_Pdal declares. LASReader_Create opens and checks the file and reads its
   header; LasDatas_Search runs the read (PDAL's readers.las into one point view, id 0) loading every point
   record (LAS 1.0-1.4, point formats 0-10); the *At getters read that view. */
#include "las_read.h"
#include <stdlib.h>
#include <string.h>
#include <math.h>

typedef struct {
    las_header h;              /* first member: the header handle is the reader's address */
    las_file *lf;
    int loaded;
    uint64_t n;
    double *xyz;
    uint16_t *ired;            /* intensity, red per point */
} reader;

void *LASReader_Create(const char *las_FilePath)
{
    las_file *lf = las_open(las_FilePath);
    if (!lf) return NULL;
    reader *r = calloc(1, sizeof *r);
    r->h = lf->h;
    r->lf = lf;
    return r;
}

void *LASReader_GetHeader(void *r) { return r; }

void LAS_Destroy(void *hr, void *hh)
{
    reader *r = hr ? hr : hh;
    if (!r) return;
    las_close(r->lf);
    free(r->xyz);
    free(r->ired);
    free(r);
}

int64_t LASHeader_GetRecordsCount(void *h) { return h ? (int64_t)((las_header *)h)->count : 0; }
double LASHeader_GetScaleX(void *h) { return h ? ((las_header *)h)->scale[0] : 0; }
double LASHeader_GetScaleY(void *h) { return h ? ((las_header *)h)->scale[1] : 0; }
double LASHeader_GetScaleZ(void *h) { return h ? ((las_header *)h)->scale[2] : 0; }
double LASHeader_GetOffsetX(void *h) { return h ? ((las_header *)h)->offset[0] : 0; }
double LASHeader_GetOffsetY(void *h) { return h ? ((las_header *)h)->offset[1] : 0; }
double LASHeader_GetOffsetZ(void *h) { return h ? ((las_header *)h)->offset[2] : 0; }
double LASHeader_GetMinX(void *h) { return h ? ((las_header *)h)->min[0] : 0; }
double LASHeader_GetMinY(void *h) { return h ? ((las_header *)h)->min[1] : 0; }
double LASHeader_GetMinZ(void *h) { return h ? ((las_header *)h)->min[2] : 0; }
double LASHeader_GetMaxX(void *h) { return h ? ((las_header *)h)->max[0] : 0; }
double LASHeader_GetMaxY(void *h) { return h ? ((las_header *)h)->max[1] : 0; }
double LASHeader_GetMaxZ(void *h) { return h ? ((las_header *)h)->max[2] : 0; }
uint8_t LASHeader_GetVersionMajor(void *h) { return h ? ((las_header *)h)->ver_major : 0; }
uint8_t LASHeader_GetVersionMinor(void *h) { return h ? ((las_header *)h)->ver_minor : 0; }

/* Reads every point record into the point view; returns its id (0), -1 when the file cannot be read. */
int LasDatas_Search(void *hr)
{
    reader *r = hr;
    if (!r) return -1;
    if (r->loaded) return r->loaded > 0 ? 0 : -1;
    uint64_t n = r->h.count;
    r->xyz = malloc(n ? n * 3 * sizeof(double) : 1);
    r->ired = malloc(n ? n * 2 * sizeof(uint16_t) : 1);
    las_point p;
    for (r->n = 0; r->n < n && las_read_at(r->lf, r->n, &p) == 0; r->n++) {
        double *c = r->xyz + 3 * r->n;
        uint16_t *v = r->ired + 2 * r->n;
        c[0] = p.x; c[1] = p.y; c[2] = p.z;
        v[0] = p.intensity; v[1] = p.red;
    }
    r->loaded = r->n == n ? 1 : -1;   /* a truncated file is a failed read */
    return r->loaded > 0 ? 0 : -1;
}

/* point pIdx of view dataIdx (the view is read first if LasDatas_Search was not called); NaN / 0 when
   there is no such point */
static int at(reader *r, int id, int64_t i)
{
    if (!r || id != 0 || LasDatas_Search(r) != 0 || i < 0 || (uint64_t)i >= r->n) return 0;
    return 1;
}
double LASPoint_GetXAt(void *r, int id, int64_t i) { return at(r, id, i) ? ((reader *)r)->xyz[3 * i] : NAN; }
double LASPoint_GetYAt(void *r, int id, int64_t i) { return at(r, id, i) ? ((reader *)r)->xyz[3 * i + 1] : NAN; }
double LASPoint_GetZAt(void *r, int id, int64_t i) { return at(r, id, i) ? ((reader *)r)->xyz[3 * i + 2] : NAN; }
double LASPoint_GetIntensityAt(void *r, int id, int64_t i) { return at(r, id, i) ? ((reader *)r)->ired[2 * i] : 0; }
/* LAS point records have no reflectance dimension */
double LASPoint_GetReflectanceAt(void *r, int id, int64_t i) { (void)r; (void)id; (void)i; return 0; }
int LASPoint_GetRedAt(void *r, int id, int64_t i) { return at(r, id, i) ? ((reader *)r)->ired[2 * i + 1] : 0; }
