/*
 * Stand-in for the native MPEG-7 descriptor library "MPEG-7.dll", which cannot be had here.
 * Written from its callers (the offline parts' MPEG7 classes): it computes two real descriptors
 * from the pixels it is given,
 *   - a colour histogram: 64 bins (4 x 4 x 4 levels of R, G, B), the share of pixels in each;
 *   - an edge histogram in the manner of MPEG-7's: the image split into 4 x 4 sub-images, and in
 *     each the share of image blocks whose strongest edge is vertical, horizontal, 45 degrees,
 *     135 degrees or non-directional (80 bins);
 * and the distance between two such vectors is the L1 distance. Built by the project's build
 * with gcc into bin/offline/libMPEG-7.so, the file Mono loads for that name.
 */
#include <math.h>
#include <stddef.h>

#define COLOUR_BINS 64
#define EDGE_BINS 80
#define FEATURE_COUNT (COLOUR_BINS + EDGE_BINS)
#define EDGE_THRESHOLD 11.0

int Initialize(void) { return 1; }

int Terminate(void) { return 1; }

int GetFeatureCount(void) { return FEATURE_COUNT; }

static double gray_at(const unsigned char *rgb, const unsigned char *gray, int width, int x, int y)
{
    size_t i = (size_t)y * width + x;
    if (gray) return gray[i];
    return 0.299 * rgb[3 * i] + 0.587 * rgb[3 * i + 1] + 0.114 * rgb[3 * i + 2];
}

/* Mean grey level of the cell of side s at (x, y). */
static double cell_mean(const unsigned char *rgb, const unsigned char *gray, int width, int x, int y, int s)
{
    double sum = 0.0;
    for (int j = 0; j < s; j++)
        for (int i = 0; i < s; i++)
            sum += gray_at(rgb, gray, width, x + i, y + j);
    return sum / (s * s);
}

int GetFeatures(const unsigned char *rgb, const unsigned char *gray, int width, int height, float *features)
{
    if (!features) return 0;
    for (int i = 0; i < FEATURE_COUNT; i++) features[i] = 0.0f;
    if (!rgb || width < 1 || height < 1) return 0;

    /* colour histogram */
    size_t pixels = (size_t)width * height;
    for (size_t i = 0; i < pixels; i++)
        features[(rgb[3 * i] >> 6) * 16 + (rgb[3 * i + 1] >> 6) * 4 + (rgb[3 * i + 2] >> 6)] += 1.0f;
    for (int i = 0; i < COLOUR_BINS; i++) features[i] /= (float)pixels;

    /* edge histogram over image blocks of 2 x 2 cells */
    float *edges = features + COLOUR_BINS;
    int blocks[16] = { 0 };
    int side = (width >= 8 && height >= 8) ? 4 : 2, cell = side / 2;
    for (int y = 0; y + side <= height; y += side)
        for (int x = 0; x + side <= width; x += side)
        {
            double a0 = cell_mean(rgb, gray, width, x, y, cell);
            double a1 = cell_mean(rgb, gray, width, x + cell, y, cell);
            double a2 = cell_mean(rgb, gray, width, x, y + cell, cell);
            double a3 = cell_mean(rgb, gray, width, x + cell, y + cell, cell);
            double strength[5] = {
                fabs(a0 - a1 + a2 - a3),                 /* vertical */
                fabs(a0 + a1 - a2 - a3),                 /* horizontal */
                fabs(M_SQRT2 * a0 - M_SQRT2 * a3),       /* 45 degrees */
                fabs(M_SQRT2 * a1 - M_SQRT2 * a2),       /* 135 degrees */
                fabs(2 * a0 - 2 * a1 - 2 * a2 + 2 * a3)  /* non-directional */
            };
            int type = 0;
            for (int t = 1; t < 5; t++)
                if (strength[t] > strength[type]) type = t;
            int sub = (y * 4 / height) * 4 + (x * 4 / width);
            blocks[sub]++;
            if (strength[type] >= EDGE_THRESHOLD) edges[sub * 5 + type] += 1.0f;
        }
    for (int sub = 0; sub < 16; sub++)
        if (blocks[sub] > 0)
            for (int t = 0; t < 5; t++) edges[sub * 5 + t] /= (float)blocks[sub];

    return 1;
}

double GetDistance(const float *a, const float *b)
{
    if (!a || !b) return -1.0;
    double distance = 0.0;
    for (int i = 0; i < FEATURE_COUNT; i++) distance += fabs((double)a[i] - (double)b[i]);
    return distance;
}
