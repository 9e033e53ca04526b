/*
 * STAND-IN for the camera and its SDK (CameraSdk.dll): not the camera maker's library.
 * One simulated camera behind exactly the RC... functions that CamInterface calls, so that the
 * program runs without a camera. Under Mono, CDKCS.dll.config maps CameraSdk.dll to this
 * libCameraSdk.so. A capture renders a scene whose brightness spans many stops, scaled by the
 * exposure of Tv, Av and ISO: in RAW a TIFF of 16-bit samples holding 12-bit values, in JPEG a
 * JPEG. The mode dial's code comes from CAMERA_STAND_IN_MODE_DIAL (default 4, M).
 * For tests: CameraStandInTurnModeDial and CameraStandInUnplug.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>

#define OK 0u
#define ERR_NOT_STARTED 0x0001u
#define ERR_INVALID_HANDLE 0x0002u
#define ERR_INVALID_PARAMETER 0x0003u
#define ERR_ENUM_END 0x0004u
#define ERR_NO_DATA 0x0005u
#define ERR_STREAM 0x0006u

#define RELEASE_EVENT_PARAM_CHANGED 27u
#define RELEASE_EVENT_IMAGE 34u
#define CAMERA_EVENT_SHUTDOWN 0x00040001u
#define ISO_SETTING_ID 0x0002u
#define TYPE_PICTURE 1u
#define TYPE_PREVIEW_JPEG 5u
#define FORMAT_RAW 0u
#define FORMAT_JPEG 1u
#define QUALITY_RAW 3u
#define WIDTH 160
#define HEIGHT 100
#define SCENE_STOPS 14.0
#define MAX_LIST 64
#define MAX_PENDING 8

typedef uint32_t (*EventCallback)(uint32_t eventId, void *data, uint32_t dataSize, uint32_t context);
typedef uint32_t (*ProgressCallback)(uint32_t progress, uint32_t status, uint32_t context);

typedef struct { uint32_t Size, MajorVersion, MinorVersion; } cdVersionInfo;
typedef struct { uint32_t DeviceId; char Name[32]; } cdSourceInfo;
typedef struct { uint32_t SequenceID, DataType, Format, DataSize; } cdReleaseImageInfo;
typedef struct {
    void *context;
    uint32_t (*open)(void *context, uint32_t mode);
    void (*close)(void *context);
    uint32_t (*read)(void *context, void *buffer, uint32_t *size);
    uint32_t (*write)(void *context, const void *buffer, uint32_t *size);
    uint32_t (*seek)(void *context, int32_t offset, uint32_t origin);
    int32_t (*tell)(void *context);
} cdStream;

typedef struct { uint32_t id; unsigned char *data; uint32_t size; } Image;
typedef struct { const uint16_t *codes; int count, next, used; } Enumeration;

static pthread_mutex_t lock;
static pthread_once_t lockOnce = PTHREAD_ONCE_INIT;
static int started, sessionStarted;
static uint32_t openSource, nextHandle, callbackHandle, sequenceId;
static EventCallback cameraCallback, releaseCallback;
static uint32_t cameraContext, releaseContext;
static uint16_t tvCodes[MAX_LIST], avCodes[MAX_LIST], isoCodes[MAX_LIST];
static int tvCount, avCount, isoCount;
static uint16_t tv, av, iso, modeDial, quality;
static Image pending[MAX_PENDING];
static Enumeration enumerations[4];

static void initLock(void)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&lock, &attr);
}

static void enter(void) { pthread_once(&lockOnce, initLock); pthread_mutex_lock(&lock); }
static uint32_t leave(uint32_t result) { pthread_mutex_unlock(&lock); return result; }

/* Codes in thirds of a stop (the SDK's steps 0, 3 and 5 of each 8) from first to last. */
static int thirds(uint16_t *codes, uint16_t first, uint16_t last)
{
    int count = 0;
    for (uint16_t code = first; code <= last; code++)
        if ((code & 7) == 0 || (code & 7) == 3 || (code & 7) == 5)
            codes[count++] = code;
    return count;
}

static int contains(const uint16_t *codes, int count, uint16_t code)
{
    for (int i = 0; i < count; i++)
        if (codes[i] == code)
            return 1;
    return 0;
}

static int isOpen(uint32_t source) { return started && source != 0 && source == openSource; }

uint32_t RCStartSDK(cdVersionInfo *version, uint32_t options)
{
    (void)options;
    enter();
    if (version == NULL || version->Size != sizeof(cdVersionInfo) || version->MajorVersion != 1)
        return leave(ERR_INVALID_PARAMETER);
    const char *dial = getenv("CAMERA_STAND_IN_MODE_DIAL");
    tvCount = thirds(tvCodes, 0x10, 0x98);   /* 30 s to 1/4000 s */
    avCount = thirds(avCodes, 0x20, 0x50);   /* f/2.8 to f/22 */
    isoCount = thirds(isoCodes, 0x48, 0x68); /* ISO 100 to 1600 */
    tv = 0x68;
    av = 0x38;
    iso = 0x48;
    quality = 4;
    modeDial = dial != NULL ? (uint16_t)atoi(dial) : 4;
    started = 1;
    return leave(OK);
}

uint32_t RCFinishSDK(void)
{
    enter();
    if (!started)
        return leave(ERR_NOT_STARTED);
    for (int i = 0; i < MAX_PENDING; i++) {
        free(pending[i].data);
        pending[i].data = NULL;
    }
    started = sessionStarted = 0;
    openSource = 0;
    return leave(OK);
}

uint32_t RCShowDeviceSelectingUI(uint32_t owner, cdSourceInfo *info)
{
    (void)owner;
    enter();
    if (!started || info == NULL)
        return leave(ERR_NOT_STARTED);
    memset(info, 0, sizeof(*info));
    info->DeviceId = 1;
    strcpy(info->Name, "Camera stand-in");
    return leave(OK);
}

uint32_t RCOpenSource(cdSourceInfo *info, uint32_t *source)
{
    enter();
    if (!started || info == NULL || info->DeviceId != 1 || openSource != 0)
        return leave(ERR_INVALID_PARAMETER);
    openSource = *source = ++nextHandle;
    return leave(OK);
}

uint32_t RCCloseSource(uint32_t source)
{
    enter();
    if (!isOpen(source))
        return leave(ERR_INVALID_HANDLE);
    openSource = 0;
    return leave(OK);
}

uint32_t RCRegisterEventCallbackFunction(uint32_t source, EventCallback callback, uint32_t context, uint32_t *handle)
{
    enter();
    if (!isOpen(source) || callback == NULL)
        return leave(ERR_INVALID_HANDLE);
    cameraCallback = callback;
    cameraContext = context;
    *handle = callbackHandle = ++nextHandle;
    return leave(OK);
}

uint32_t RCUnregisterEventCallbackFunction(uint32_t source, uint32_t handle)
{
    enter();
    if (!isOpen(source) || handle == 0 || handle != callbackHandle)
        return leave(ERR_INVALID_HANDLE);
    cameraCallback = NULL;
    callbackHandle = 0;
    return leave(OK);
}

uint32_t RCStartCaptureSession(uint32_t source, EventCallback callback, uint32_t context)
{
    enter();
    if (!isOpen(source) || callback == NULL)
        return leave(ERR_INVALID_HANDLE);
    releaseCallback = callback;
    releaseContext = context;
    sessionStarted = 1;
    return leave(OK);
}

uint32_t RCEndCaptureSession(uint32_t source)
{
    enter();
    if (!isOpen(source) || !sessionStarted)
        return leave(ERR_INVALID_HANDLE);
    sessionStarted = 0;
    releaseCallback = NULL;
    return leave(OK);
}

uint32_t RCGetShootingMode(uint32_t source, uint16_t *mode)
{
    enter();
    if (!isOpen(source))
        return leave(ERR_INVALID_HANDLE);
    *mode = modeDial;
    return leave(OK);
}

static uint32_t enumReset(uint32_t source, const uint16_t *codes, int count, uint32_t *handle)
{
    if (!isOpen(source))
        return ERR_INVALID_HANDLE;
    for (int i = 0; i < 4; i++) {
        if (!enumerations[i].used) {
            enumerations[i] = (Enumeration){codes, count, 0, 1};
            *handle = (uint32_t)i + 1;
            return OK;
        }
    }
    return ERR_INVALID_PARAMETER;
}

static Enumeration *enumeration(uint32_t handle)
{
    if (handle < 1 || handle > 4 || !enumerations[handle - 1].used)
        return NULL;
    return &enumerations[handle - 1];
}

static uint32_t enumNext(uint32_t handle, uint16_t *value)
{
    Enumeration *e = enumeration(handle);
    if (e == NULL)
        return ERR_INVALID_HANDLE;
    if (e->next >= e->count)
        return ERR_ENUM_END;
    *value = e->codes[e->next++];
    return OK;
}

static uint32_t enumRelease(uint32_t handle)
{
    Enumeration *e = enumeration(handle);
    if (e == NULL)
        return ERR_INVALID_HANDLE;
    e->used = 0;
    return OK;
}

uint32_t RCEnumTvValueReset(uint32_t source, uint32_t *handle) { enter(); return leave(enumReset(source, tvCodes, tvCount, handle)); }
uint32_t RCEnumTvValueNext(uint32_t handle, uint16_t *value) { enter(); return leave(enumNext(handle, value)); }
uint32_t RCEnumTvValueRelease(uint32_t handle) { enter(); return leave(enumRelease(handle)); }
uint32_t RCEnumAvValueReset(uint32_t source, uint32_t *handle) { enter(); return leave(enumReset(source, avCodes, avCount, handle)); }
uint32_t RCEnumAvValueNext(uint32_t handle, uint16_t *value) { enter(); return leave(enumNext(handle, value)); }
uint32_t RCEnumAvValueRelease(uint32_t handle) { enter(); return leave(enumRelease(handle)); }

uint32_t RCEnumRelCamSettingDataReset(uint32_t source, uint32_t settingId, uint32_t *handle, uint32_t *bufferSize)
{
    enter();
    if (settingId != ISO_SETTING_ID)
        return leave(ERR_INVALID_PARAMETER);
    *bufferSize = sizeof(uint16_t);
    return leave(enumReset(source, isoCodes, isoCount, handle));
}

uint32_t RCEnumRelCamSettingDataNext(uint32_t handle, uint32_t bufferSize, void *buffer)
{
    enter();
    if (bufferSize != sizeof(uint16_t))
        return leave(ERR_INVALID_PARAMETER);
    return leave(enumNext(handle, (uint16_t *)buffer));
}

uint32_t RCEnumRelCamSettingDataRelease(uint32_t handle) { enter(); return leave(enumRelease(handle)); }

static uint32_t getValue(uint32_t source, uint16_t current, uint16_t *value)
{
    if (!isOpen(source))
        return ERR_INVALID_HANDLE;
    *value = current;
    return OK;
}

static uint32_t setValue(uint32_t source, const uint16_t *codes, int count, uint16_t value, uint16_t *current)
{
    if (!isOpen(source))
        return ERR_INVALID_HANDLE;
    if (!contains(codes, count, value))
        return ERR_INVALID_PARAMETER;
    *current = value;
    return OK;
}

uint32_t RCGetTvValue(uint32_t source, uint16_t *value) { enter(); return leave(getValue(source, tv, value)); }
uint32_t RCGetAvValue(uint32_t source, uint16_t *value) { enter(); return leave(getValue(source, av, value)); }
uint32_t RCSetTvValue(uint32_t source, uint16_t value) { enter(); return leave(setValue(source, tvCodes, tvCount, value, &tv)); }
uint32_t RCSetAvValue(uint32_t source, uint16_t value) { enter(); return leave(setValue(source, avCodes, avCount, value, &av)); }

uint32_t RCGetRelCamSettingData(uint32_t source, uint32_t settingId, uint32_t *bufferSize, void *buffer)
{
    enter();
    if (settingId != ISO_SETTING_ID || *bufferSize < sizeof(uint16_t))
        return leave(ERR_INVALID_PARAMETER);
    *bufferSize = sizeof(uint16_t);
    return leave(getValue(source, iso, (uint16_t *)buffer));
}

uint32_t RCSetRelCamSettingData(uint32_t source, uint32_t settingId, uint32_t bufferSize, void *buffer)
{
    enter();
    if (settingId != ISO_SETTING_ID || bufferSize != sizeof(uint16_t))
        return leave(ERR_INVALID_PARAMETER);
    return leave(setValue(source, isoCodes, isoCount, *(uint16_t *)buffer, &iso));
}

uint32_t RCSetImageFormatAttribute(uint32_t source, uint16_t imageQuality, uint16_t size)
{
    (void)size;
    enter();
    if (!isOpen(source))
        return leave(ERR_INVALID_HANDLE);
    if (imageQuality != 3 && imageQuality != 4)
        return leave(ERR_INVALID_PARAMETER);
    quality = imageQuality;
    return leave(OK);
}

/*
 * The scene: brightness doubles SCENE_STOPS times from the left edge to the right one. The
 * sensor value is that times the exposure (Tv 0x38 is 1 s, Av 0x08 is f/1.0, ISO 0x48 is 100,
 * 8 codes a stop), clipped to 12 bits.
 */
static void render(uint16_t *pixels)
{
    double exposure = pow(2.0, (0x38 - tv) / 8.0 + (0x08 - av) / 8.0 + (iso - 0x48) / 8.0);
    for (int y = 0; y < HEIGHT; y++) {
        for (int x = 0; x < WIDTH; x++) {
            double scene = pow(2.0, SCENE_STOPS * x / (WIDTH - 1)) * 0.25;
            double value = scene * exposure * 4096.0;
            pixels[y * WIDTH + x] = value > 4095.0 ? 4095 : (uint16_t)value;
        }
    }
}

static void put16(unsigned char *p, uint16_t v) { p[0] = v & 0xFF; p[1] = v >> 8; }
static void put32(unsigned char *p, uint32_t v) { put16(p, v & 0xFFFF); put16(p + 2, v >> 16); }

/* A little-endian TIFF: one grey 16-bit sample a pixel, one strip, no compression. */
static unsigned char *writeTiff(const uint16_t *pixels, uint32_t *size)
{
    static const uint16_t tags[][3] = {
        {256, 3, WIDTH}, {257, 3, HEIGHT}, {258, 3, 16}, {259, 3, 1}, {262, 3, 1},
        {273, 4, 0}, {277, 3, 1}, {278, 3, HEIGHT}, {279, 4, 0}};
    const int count = sizeof(tags) / sizeof(tags[0]);
    const uint32_t ifd = 8, dataOffset = ifd + 2 + count * 12 + 4, dataSize = WIDTH * HEIGHT * 2;
    *size = dataOffset + dataSize;
    unsigned char *tiff = calloc(1, *size);
    memcpy(tiff, "II*\0", 4);
    put32(tiff + 4, ifd);
    put16(tiff + ifd, (uint16_t)count);
    for (int i = 0; i < count; i++) {
        unsigned char *entry = tiff + ifd + 2 + i * 12;
        uint32_t value = tags[i][0] == 273 ? dataOffset : tags[i][0] == 279 ? dataSize : tags[i][2];
        put16(entry, tags[i][0]);
        put16(entry + 2, tags[i][1]);
        put32(entry + 4, 1);
        if (tags[i][1] == 3)
            put16(entry + 8, (uint16_t)value);
        else
            put32(entry + 8, value);
    }
    for (int i = 0; i < WIDTH * HEIGHT; i++)
        put16(tiff + dataOffset + i * 2, pixels[i]);
    return tiff;
}

/* A grey JPEG of the 12-bit values with a gamma of 2.2. */
static unsigned char *writeJpeg(const uint16_t *pixels, uint32_t *size)
{
    struct jpeg_compress_struct cinfo;
    struct jpeg_error_mgr jerr;
    unsigned char *jpeg = NULL, row[WIDTH];
    unsigned long jpegSize = 0;
    cinfo.err = jpeg_std_error(&jerr);
    jpeg_create_compress(&cinfo);
    jpeg_mem_dest(&cinfo, &jpeg, &jpegSize);
    cinfo.image_width = WIDTH;
    cinfo.image_height = HEIGHT;
    cinfo.input_components = 1;
    cinfo.in_color_space = JCS_GRAYSCALE;
    jpeg_set_defaults(&cinfo);
    jpeg_start_compress(&cinfo, TRUE);
    while (cinfo.next_scanline < HEIGHT) {
        for (int x = 0; x < WIDTH; x++)
            row[x] = (unsigned char)(255.0 * pow(pixels[cinfo.next_scanline * WIDTH + x] / 4095.0, 1 / 2.2));
        JSAMPROW rows[1] = {row};
        jpeg_write_scanlines(&cinfo, rows, 1);
    }
    jpeg_finish_compress(&cinfo);
    jpeg_destroy_compress(&cinfo);
    *size = (uint32_t)jpegSize;
    return jpeg;
}

/* Keeps the image until RCGetReleasedData fetches it, and announces it with release event 34. */
static void release(unsigned char *data, uint32_t size, uint32_t type, uint32_t format)
{
    cdReleaseImageInfo info = {++sequenceId, type, format, size};
    for (int i = 0; i < MAX_PENDING; i++) {
        if (pending[i].data == NULL) {
            pending[i] = (Image){info.SequenceID, data, size};
            if (releaseCallback != NULL)
                releaseCallback(RELEASE_EVENT_IMAGE, &info, sizeof(info), releaseContext);
            return;
        }
    }
    free(data);
}

uint32_t RCCapture(uint32_t source)
{
    enter();
    if (!isOpen(source) || !sessionStarted)
        return leave(ERR_INVALID_HANDLE);
    uint16_t *pixels = malloc(WIDTH * HEIGHT * sizeof(uint16_t));
    uint32_t size;
    render(pixels);
    if (quality == QUALITY_RAW) {
        release(writeTiff(pixels, &size), size, TYPE_PICTURE, FORMAT_RAW);
    } else {
        /* The preview comes first, so that the picture is the last image of a shot. */
        release(writeJpeg(pixels, &size), size, TYPE_PREVIEW_JPEG, FORMAT_JPEG);
        release(writeJpeg(pixels, &size), size, TYPE_PICTURE, FORMAT_JPEG);
    }
    free(pixels);
    return leave(OK);
}

/* Writes the released image through the stream's open, write and close, then reports 100 %. */
uint32_t RCGetReleasedData(uint32_t source, uint32_t id, ProgressCallback progress, uint32_t context, cdStream *stream)
{
    enter();
    if (!isOpen(source))
        return leave(ERR_INVALID_HANDLE);
    for (int i = 0; i < MAX_PENDING; i++) {
        if (pending[i].data != NULL && pending[i].id == id) {
            uint32_t size = pending[i].size;
            uint32_t result = stream->open(stream->context, 1);
            if (result == OK)
                result = stream->write(stream->context, pending[i].data, &size);
            stream->close(stream->context);
            free(pending[i].data);
            pending[i].data = NULL;
            if (result != OK)
                return leave(ERR_STREAM);
            if (progress != NULL)
                progress(100, 0, context);
            return leave(OK);
        }
    }
    return leave(ERR_NO_DATA);
}

/* For tests: turns the mode dial and tells the program with release event 27. */
void CameraStandInTurnModeDial(uint16_t mode)
{
    enter();
    modeDial = mode;
    if (sessionStarted && releaseCallback != NULL)
        releaseCallback(RELEASE_EVENT_PARAM_CHANGED, NULL, 0, releaseContext);
    leave(OK);
}

/* For tests: unplugs the camera; its session and source end, and the camera event tells it. */
void CameraStandInUnplug(void)
{
    enter();
    EventCallback callback = cameraCallback;
    sessionStarted = 0;
    openSource = 0;
    cameraCallback = NULL;
    if (callback != NULL)
        callback(CAMERA_EVENT_SHUTDOWN, NULL, 0, cameraContext);
    leave(OK);
}
