/*
 * Stand-in for the vendor's radar and IR-camera detection drivers wunhe_radar and wunhe_irdetect
 * (see ../../README.md), which src/Assets/Scripts/detect/ExternalCall.cs reaches through
 * [DllImport("wunhe_radar")] and [DllImport("wunhe_irdetect")]. There is no radar or IR camera
 * here: open keeps a device's callback, set keeps its detection area (four corners and the output
 * size), close stops it. The host or a test hands detected points to standin_detect (a name outside
 * the vendor's), and an open device gives them back through its callback as detectAreaPoints.
 *
 * Built by wunhe.targets with gcc into libwunhe_radar.so and libwunhe_irdetect.so (this one file
 * for both: each library keeps its own devices).
 */
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_DEVICES 16

typedef struct { int devId; int *x; int *y; int length; } detectAreaPoints;
typedef void (*pCallbackDetectedMoving)(detectAreaPoints points);

static pCallbackDetectedMoving callbacks[MAX_DEVICES];
static int areas[MAX_DEVICES][10];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int open_device(int i, pCallbackDetectedMoving cb)
{
    if (i < 0 || i >= MAX_DEVICES || !cb) return -1;
    pthread_mutex_lock(&lock);
    callbacks[i] = cb;
    pthread_mutex_unlock(&lock);
    return 0;
}

static int close_device(int i)
{
    if (i < 0 || i >= MAX_DEVICES) return -1;
    pthread_mutex_lock(&lock);
    callbacks[i] = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

static int set_area(int i, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int w, int h)
{
    if (i < 0 || i >= MAX_DEVICES) return -1;
    int a[10] = { x1, y1, x2, y2, x3, y3, x4, y4, w, h };
    pthread_mutex_lock(&lock);
    for (int k = 0; k < 10; k++) areas[i][k] = a[k];
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int wh_kem_OpenRadarDetectMove(int i, pCallbackDetectedMoving cb) { return open_device(i, cb); }
EXPORT int wh_kem_CloseRadarDetectMove(int i) { return close_device(i); }
EXPORT int wh_kem_SetRadarDetectArg(int i, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int w, int h)
{ return set_area(i, x1, y1, x2, y2, x3, y3, x4, y4, w, h); }
EXPORT int wh_kem_OpenIrCamDetectMove(int i, pCallbackDetectedMoving cb) { return open_device(i, cb); }
EXPORT int wh_kem_CloseIrCamDetectMove(int i) { return close_device(i); }
EXPORT int wh_kem_SetIrCamDetectArg(int i, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int w, int h)
{ return set_area(i, x1, y1, x2, y2, x3, y3, x4, y4, w, h); }

/* The device detects points: an open device calls back with them; -1 when it is closed. */
EXPORT int standin_detect(int i, int *x, int *y, int length)
{
    if (i < 0 || i >= MAX_DEVICES) return -1;
    pthread_mutex_lock(&lock);
    pCallbackDetectedMoving cb = callbacks[i];
    pthread_mutex_unlock(&lock);
    if (!cb) return -1;
    detectAreaPoints p = { i, x, y, length };
    cb(p);
    return 0;
}
