/* Shared LAS file reader of the native stand-ins (liblas_c and EncapPdal are built from it):
   reads the public header and the point records of LAS 1.0-1.4 files, point formats 0-10
   (uncompressed; LAZ is refused). Coordinates are returned scaled and offset. */
#ifndef LAS_READ_H
#define LAS_READ_H
#include <stdio.h>
#include <stdint.h>

typedef struct {
    uint8_t ver_major, ver_minor, format;
    uint16_t header_size, rec_len;
    uint32_t data_offset;
    uint64_t count;            /* 64-bit count of LAS 1.4 when set, else the legacy 32-bit count */
    double scale[3], offset[3], min[3], max[3];
} las_header;

typedef struct {
    double x, y, z, gps_time;
    uint16_t intensity, red, green, blue;
    uint8_t return_number, number_of_returns, classification;
} las_point;

typedef struct {
    FILE *f;
    las_header h;
    uint64_t next;             /* index of the next record a sequential read returns */
    unsigned char *buf;        /* one record */
} las_file;

/* Opens and checks the file (signature, version, format, record length); NULL when it cannot be read. */
las_file *las_open(const char *path);
/* Reads record idx into p; returns 0 on success, -1 past the end or on a read error. */
int las_read_at(las_file *lf, uint64_t idx, las_point *p);
void las_close(las_file *lf);

#endif
