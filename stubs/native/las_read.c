/* Shared LAS file reader of the native stand-ins (see las_read.h): compiled into liblas_c and EncapPdal. */
#define _FILE_OFFSET_BITS 64
#include "las_read.h"
#include <stdlib.h>
#include <string.h>

static uint64_t rdu(const unsigned char *b, int n) { uint64_t v = 0; while (n--) v = (v << 8) | b[n]; return v; }
static double rdd(const unsigned char *b) { uint64_t u = rdu(b, 8); double d; memcpy(&d, &u, 8); return d; }
static int32_t rdi32(const unsigned char *b) { return (int32_t)(uint32_t)rdu(b, 4); }

/* minimum record length of point formats 0-10 */
static const int min_len[11] = { 20, 28, 26, 34, 57, 63, 30, 36, 38, 59, 67 };

las_file *las_open(const char *path)
{
    unsigned char h[375];
    las_file *lf = NULL;
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) goto fail;
    size_t got = fread(h, 1, sizeof h, f);
    if (got < 227 || memcmp(h, "LASF", 4) != 0) goto fail;
    lf = calloc(1, sizeof *lf);
    las_header *H = &lf->h;
    H->ver_major = h[24]; H->ver_minor = h[25];
    H->header_size = (uint16_t)rdu(h + 94, 2);
    H->data_offset = (uint32_t)rdu(h + 96, 4);
    H->format = h[104];
    H->rec_len = (uint16_t)rdu(h + 105, 2);
    H->count = rdu(h + 107, 4);
    for (int i = 0; i < 3; i++) {
        H->scale[i] = rdd(h + 131 + 8 * i);
        H->offset[i] = rdd(h + 155 + 8 * i);
        H->max[i] = rdd(h + 179 + 16 * i);
        H->min[i] = rdd(h + 187 + 16 * i);
    }
    if (H->ver_major != 1 || H->ver_minor > 4) goto fail;
    if (H->ver_minor >= 4 && got >= 255 && H->header_size >= 255) {
        uint64_t c64 = rdu(h + 247, 8);
        if (c64) H->count = c64;
    }
    if ((H->format & 0xC0) || H->format > 10 || H->rec_len < min_len[H->format]    /* LAZ, unknown format */
        || H->data_offset < H->header_size || H->scale[0] == 0 || H->scale[1] == 0 || H->scale[2] == 0) goto fail;
    lf->f = f;
    lf->buf = malloc(H->rec_len);
    lf->next = (uint64_t)-1;
    return lf;
fail:
    if (f) fclose(f);
    free(lf);
    return NULL;
}

int las_read_at(las_file *lf, uint64_t idx, las_point *p)
{
    if (!lf || idx >= lf->h.count) return -1;
    const las_header *H = &lf->h;
    if (idx != lf->next && fseeko(lf->f, (off_t)H->data_offset + (off_t)idx * H->rec_len, SEEK_SET) != 0) return -1;
    if (fread(lf->buf, 1, H->rec_len, lf->f) != H->rec_len) { lf->next = (uint64_t)-1; return -1; }
    lf->next = idx + 1;
    const unsigned char *b = lf->buf;
    int fmt = H->format, ext = fmt >= 6;
    memset(p, 0, sizeof *p);
    p->x = rdi32(b) * H->scale[0] + H->offset[0];
    p->y = rdi32(b + 4) * H->scale[1] + H->offset[1];
    p->z = rdi32(b + 8) * H->scale[2] + H->offset[2];
    p->intensity = (uint16_t)rdu(b + 12, 2);
    if (ext) {
        p->return_number = b[14] & 15; p->number_of_returns = b[14] >> 4;
        p->classification = b[16];
        p->gps_time = rdd(b + 22);
    } else {
        p->return_number = b[14] & 7; p->number_of_returns = (b[14] >> 3) & 7;
        p->classification = b[15] & 31;
        if (fmt == 1 || fmt >= 3) p->gps_time = rdd(b + 20);
    }
    int rgb = fmt == 2 ? 20 : (fmt == 3 || fmt == 5) ? 28 : (fmt == 7 || fmt == 8 || fmt == 10) ? 30 : 0;
    if (rgb) {
        p->red = (uint16_t)rdu(b + rgb, 2);
        p->green = (uint16_t)rdu(b + rgb + 2, 2);
        p->blue = (uint16_t)rdu(b + rgb + 4, 2);
    }
    return 0;
}

void las_close(las_file *lf)
{
    if (!lf) return;
    if (lf->f) fclose(lf->f);
    free(lf->buf);
    free(lf);
}
