/* Stand-in for libLAS's C API (liblas_c.dll, Tool/Dll3rd/NotManaged/Liblas): the functions the
   managed wrapper LASReader/LASHeader/LASPoint (Core.Src.DotnetLiblas) needs, with libLAS's names and
   signatures. Reads LAS 1.0-1.4 files of point formats 0-5 like libLAS 1.8 does; the LAS 1.4-only
   formats 6-10 are refused (libLAS cannot read them; the caller then falls back to PDAL). */
#include "las_read.h"
#include <stdlib.h>
#include <string.h>

typedef struct { las_file *lf; las_point pt; uint64_t cur; } reader;

void *LASReader_Create(const char *filename)
{
    las_file *lf = las_open(filename);
    if (!lf) return NULL;
    if (lf->h.format > 5) { las_close(lf); return NULL; }    /* LAS 1.4-only formats: not for libLAS */
    reader *r = calloc(1, sizeof *r);
    r->lf = lf;
    return r;
}

void LASReader_Destroy(void *h)
{
    reader *r = h;
    if (r) { las_close(r->lf); free(r); }
}

/* The point returned is owned by the reader and valid until its next read. NULL at the end (as in libLAS,
   sequential reading does not start over: GetPointAt reads any record). */
void *LASReader_GetNextPoint(void *h)
{
    reader *r = h;
    if (!r || las_read_at(r->lf, r->cur, &r->pt) != 0) return NULL;
    r->cur++;
    return &r->pt;
}

void *LASReader_GetPointAt(void *h, uint32_t position)
{
    reader *r = h;
    return r && las_read_at(r->lf, position, &r->pt) == 0 ? &r->pt : NULL;
}

/* As in libLAS, a copy of the header: free it with LASHeader_Destroy. */
void *LASReader_GetHeader(void *h)
{
    reader *r = h;
    if (!r) return NULL;
    las_header *c = malloc(sizeof *c);
    *c = r->lf->h;
    return c;
}

void LASHeader_Destroy(void *h) { free(h); }

uint32_t LASHeader_GetPointRecordsCount(void *h) { return h ? (uint32_t)((las_header *)h)->count : 0; }
double LASHeader_GetMinX(void *h) { return h ? ((las_header *)h)->min[0] : 0; }
double LASHeader_GetMinY(void *h) { return h ? ((las_header *)h)->min[1] : 0; }
double LASHeader_GetMinZ(void *h) { return h ? ((las_header *)h)->min[2] : 0; }
double LASHeader_GetMaxX(void *h) { return h ? ((las_header *)h)->max[0] : 0; }
double LASHeader_GetMaxY(void *h) { return h ? ((las_header *)h)->max[1] : 0; }
double LASHeader_GetMaxZ(void *h) { return h ? ((las_header *)h)->max[2] : 0; }

double LASPoint_GetX(void *p) { return p ? ((las_point *)p)->x : 0; }
double LASPoint_GetY(void *p) { return p ? ((las_point *)p)->y : 0; }
double LASPoint_GetZ(void *p) { return p ? ((las_point *)p)->z : 0; }
