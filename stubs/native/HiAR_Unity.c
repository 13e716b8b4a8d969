/* Stand-in for the native library HiAR_Unity: the recognition engine and camera device that
   NativePluginAW binds, plus the Android camera entry points of NativeAndroidPlugin.

   Settings (environment variables):
     HIAR_STUB_CAMERA_IMAGE      PPM (P6, maxval <= 255) shown by the camera, scaled to cover the camera
                                 size and cropped to it; unset or unreadable: a generated checkerboard.
     HIAR_STUB_CAMERA_BUSY=1     the camera is in use: openCamera and hiarStartBackgroundCamera fail
                                 with HiAR_ERROR_DEVICE_UNAVAILABLE (-13).
     HIAR_STUB_SCENE             scene file: which target is visible in which frame, with which pose.
     HIAR_STUB_ALGORITHM_VERSION algorithm version (default v1.3.9_b277e48).
     HIAR_STUB_CAMERA_ROTATION   what getCameraRotation answers (default 0).

   Files (plain text, numbers separated by white space):
     camera parameter file (the bytes given to hiarStartBackgroundCamera): width height fx fy cx cy
     <path>.db of a target "nft;<path>": pattern width and height, e.g. "400 300"
     scene file, one line each, '#' starts a comment:  <frameFrom> <frameTo> <target> <pose>
       frames are counted by hiarGetFrame from 1 after each camera start, both ends included;
       <target> is the cfg given to hiarAddTarget ("nft;<path>", "fm;<id>"), its path or id, or the
       path's last part; <pose> is 16 floats (column-major 4x4, as the C# side reads it) or
       "tx ty tz" (no rotation), in the engine's right-handed camera frame (OpenGL: looking down -z).

   Returns: hiarIsOpen whether the camera runs; hiarGetTargetTransformation 1 visible (matrix filled),
   0 not visible, -1 unknown target or a type (0 image, 1 face marker) that is not the target's;
   hiarAddTarget a new id >= 0, else -1; hiarUpdateSmallFrame32, hiarAuthEncryption and
   hiarRequestEncryption 0 on success. Failures keep their HiAR_ERROR code for hiarGetErrorType.
   The desktop camera gives frames bottom row first (as Unity textures hold them), the Android camera
   (openCamera) top row first; "-flipV" in the camera config flips that order. Without multi mode at most one target is visible in a frame, with it at most the
   image target limit (hiarSetMaxTargetNum type 0). */
#include <stdarg.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define API __attribute__((visibility("default")))
enum { E_GENERIC = -1, E_OVERFLOW = -3, E_INVALID_COMMAND = -8, E_INVALID_ENUM = -9,
       E_FILE_NOT_FOUND = -11, E_LENGTH = -12, E_DEVICE = -13 };
enum { NFT = 0, FM = 1, MAX_TARGETS = 256, MAX_OPTIONS = 32 };

typedef void (*log_fn)(const char *);
typedef struct { unsigned char r, g, b, a; } color32;
typedef struct { float r, g, b, a; } color;
typedef struct {
    int id, kind, visible;
    char cfg[1024];
    float width, height, pose[16];
    bool optb[MAX_OPTIONS];
} target;

static log_fn g_log;
static int g_error, g_inited, g_running, g_flipv, g_android, g_multi, g_max[2] = { MAX_TARGETS, MAX_TARGETS };
static int g_w, g_h, g_ntargets, g_next_id;
static long g_frame;
static float g_fx, g_fy, g_cx, g_cy, g_near, g_far;
static unsigned char *g_pic; /* RGB, top row first */
static target g_t[MAX_TARGETS];

static void say(const char *fmt, ...)
{
    char line[1200];
    va_list ap;
    if (!g_log) return;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line, fmt, ap);
    va_end(ap);
    g_log(line);
}

static int fail(int error, const char *what)
{
    g_error = error;
    say("HiAR_Unity: %s (error %d)", what, error);
    return error;
}

static const char *env(const char *name)
{
    const char *v = getenv(name);
    return v && *v ? v : NULL;
}

static target *find(int id)
{
    for (int i = 0; i < g_ntargets; i++)
        if (g_t[i].id == id) return &g_t[i];
    return NULL;
}

static void identity(float *m)
{
    memset(m, 0, 16 * sizeof(float));
    m[0] = m[5] = m[10] = m[15] = 1;
}

/* ---- the picture ---- */

static int ppm_int(FILE *f)
{
    int c, v = 0;
    while ((c = fgetc(f)) != EOF && (c == '#' || c == ' ' || c == '\t' || c == '\r' || c == '\n'))
        if (c == '#') while ((c = fgetc(f)) != EOF && c != '\n') {}
    if (c < '0' || c > '9') return -1;
    for (; c >= '0' && c <= '9'; c = fgetc(f)) v = v * 10 + (c - '0');
    return v;
}

static int load_ppm(const char *path)
{
    FILE *f = fopen(path, "rb");
    int iw, ih, max, ok = 0;
    unsigned char *img = NULL;
    if (!f) return 0;
    if (fgetc(f) == 'P' && fgetc(f) == '6' && (iw = ppm_int(f)) > 0 && (ih = ppm_int(f)) > 0
        && (max = ppm_int(f)) > 0 && max < 256 && (img = malloc((size_t)iw * ih * 3))
        && fread(img, 3, (size_t)iw * ih, f) == (size_t)iw * ih) {
        float s = (float)g_w / iw > (float)g_h / ih ? (float)g_w / iw : (float)g_h / ih;
        float ox = (iw * s - g_w) / 2, oy = (ih * s - g_h) / 2;
        for (int y = 0; y < g_h; y++)
            for (int x = 0; x < g_w; x++) {
                int sx = (int)((x + ox + 0.5f) / s), sy = (int)((y + oy + 0.5f) / s);
                if (sx >= iw) sx = iw - 1;
                if (sy >= ih) sy = ih - 1;
                for (int k = 0; k < 3; k++)
                    g_pic[(y * g_w + x) * 3 + k] = (unsigned char)(img[(sy * iw + sx) * 3 + k] * 255 / max);
            }
        ok = 1;
    }
    free(img);
    fclose(f);
    return ok;
}

static void make_picture(void)
{
    const char *path = env("HIAR_STUB_CAMERA_IMAGE");
    free(g_pic);
    g_pic = malloc((size_t)g_w * g_h * 3);
    if (path && load_ppm(path)) {
        say("HiAR_Unity: camera picture from %s", path);
        return;
    }
    if (path) say("HiAR_Unity: cannot read PPM %s, showing a pattern", path);
    for (int y = 0; y < g_h; y++)
        for (int x = 0; x < g_w; x++) {
            unsigned char *p = g_pic + (y * g_w + x) * 3;
            if (((x / 32) + (y / 32)) & 1) {
                p[0] = (unsigned char)(200 + 55 * x / g_w); p[1] = 200; p[2] = (unsigned char)(200 + 55 * y / g_h);
            } else {
                p[0] = 30; p[1] = (unsigned char)(30 + 60 * x / g_w); p[2] = 60;
            }
        }
}

/* pixel of output row y (bottom row first for the desktop camera, top first for Android's; -flipV flips) */
static const unsigned char *pixel(int x, int y)
{
    return g_pic + ((g_flipv != g_android ? y : g_h - 1 - y) * g_w + x) * 3;
}

static int luma(int x, int y)
{
    const unsigned char *p = g_pic + (y * g_w + x) * 3;
    return (p[0] * 299 + p[1] * 587 + p[2] * 114) / 1000;
}

/* ---- engine ---- */

API bool hiarInit(void)
{
    g_inited = 1;
    say("HiAR_Unity: hiarInit");
    return true;
}

API void hiarRegisterLogCallback(log_fn fn)
{
    g_log = fn;
    say("HiAR_Unity: log callback registered");
}

API bool hiarGetAlgorithmVersion(char *buf, int len)
{
    const char *v = env("HIAR_STUB_ALGORITHM_VERSION");
    if (!v) v = "v1.3.9_b277e48";
    if (!buf || len <= (int)strlen(v)) return fail(E_LENGTH, "hiarGetAlgorithmVersion: buffer too small"), false;
    strcpy(buf, v);
    return true;
}

API int hiarGetErrorType(void) { return g_error; }

API bool hiarStop(void)
{
    if (!g_inited) return fail(E_INVALID_COMMAND, "hiarStop: not initialised"), false;
    g_running = 0;
    for (int i = 0; i < g_ntargets; i++) g_t[i].visible = 0;
    say("HiAR_Unity: hiarStop: camera stopped");
    return true;
}

API bool hiarClose(void)
{
    if (!g_inited) return fail(E_INVALID_COMMAND, "hiarClose: not initialised"), false;
    g_running = g_inited = g_ntargets = 0;
    say("HiAR_Unity: hiarClose: camera stopped, targets removed");
    return true;
}

API bool hiarIsOpen(void) { return g_running; }

API bool hiarStartBackgroundCamera(float nearPlane, float farPlane, const char *vconf, const unsigned char *cpara,
                                   int cparaLen, int rcparaLen, int flip, int flop)
{
    char text[512];
    int w, h;
    float fx, fy, cx, cy;
    (void)rcparaLen; (void)flip; (void)flop;
    if (!g_inited) return fail(E_INVALID_COMMAND, "hiarStartBackgroundCamera: not initialised"), false;
    if (!cpara || cparaLen <= 0) return fail(E_FILE_NOT_FOUND, "hiarStartBackgroundCamera: no camera parameters"), false;
    if (cparaLen >= (int)sizeof text) cparaLen = sizeof text - 1;
    memcpy(text, cpara, cparaLen);
    text[cparaLen] = 0;
    if (sscanf(text, "%d %d %f %f %f %f", &w, &h, &fx, &fy, &cx, &cy) != 6 || w <= 0 || h <= 0 || fx <= 0 || fy <= 0)
        return fail(E_GENERIC, "hiarStartBackgroundCamera: camera parameters unreadable"), false;
    if (env("HIAR_STUB_CAMERA_BUSY") && strcmp(env("HIAR_STUB_CAMERA_BUSY"), "0"))
        return fail(E_DEVICE, "hiarStartBackgroundCamera: camera in use"), false;
    g_w = w; g_h = h; g_fx = fx; g_fy = fy; g_cx = cx; g_cy = cy; g_near = nearPlane; g_far = farPlane;
    g_flipv = vconf && strstr(vconf, "-flipV") != NULL;
    g_frame = 0;
    make_picture();
    g_running = 1;
    say("HiAR_Unity: hiarStartBackgroundCamera: %dx%d camera started (config \"%s\")", w, h, vconf ? vconf : "");
    return true;
}

API bool hiarGetCameraParams(int *width, int *height)
{
    *width = g_running ? g_w : 0;
    *height = g_running ? g_h : 0;
    if (!g_running) return fail(E_INVALID_COMMAND, "hiarGetCameraParams: camera not started"), false;
    return true;
}

/* OpenGL projection of the camera's intrinsics, column-major (m[row + 4 * col]) */
API bool hiarGetProjectMatrix(float width, float height, float *m)
{
    (void)width; (void)height;
    if (!g_running) return fail(E_INVALID_COMMAND, "hiarGetProjectMatrix: camera not started"), false;
    memset(m, 0, 16 * sizeof(float));
    m[0] = 2 * g_fx / g_w;
    m[5] = 2 * g_fy / g_h;
    m[8] = 1 - 2 * g_cx / g_w;
    m[9] = 2 * g_cy / g_h - 1;
    m[10] = -(g_far + g_near) / (g_far - g_near);
    m[11] = -1;
    m[14] = -2 * g_far * g_near / (g_far - g_near);
    return true;
}

API int hiarSetImage(const unsigned char *data, int len)
{
    if (!g_running) return fail(E_INVALID_COMMAND, "hiarSetImage: camera not started");
    if (len != g_w * g_h * 3) return fail(E_LENGTH, "hiarSetImage: length is not width*height*3");
    memcpy(g_pic, data, len);
    return 0;
}

API bool hiarGetFrame(void)
{
    if (!g_running) return false;
    g_frame++;
    return true;
}

static int matches(const target *t, const char *name)
{
    const char *path = strchr(t->cfg, ';') + 1, *base = path;
    for (const char *p = path; *p; p++)
        if (*p == '/' || *p == '\\') base = p + 1;
    return !strcmp(name, t->cfg) || !strcmp(name, path) || !strcmp(name, base);
}

API bool hiarProcessFrame(void)
{
    int was[MAX_TARGETS], shown = 0, limit = g_multi ? g_max[0] : 1;
    const char *scene = env("HIAR_STUB_SCENE");
    FILE *f;
    char line[2048];
    if (!g_running || g_frame == 0) return false;
    for (int i = 0; i < g_ntargets; i++) was[i] = g_t[i].visible, g_t[i].visible = 0;
    if (scene && (f = fopen(scene, "r"))) {
        while (fgets(line, sizeof line, f)) {
            char name[1024], *p = strchr(line, '#');
            long from, to;
            float v[16];
            int n = 0, used;
            if (p) *p = 0;
            if (sscanf(line, "%ld %ld %1023s%n", &from, &to, name, &used) != 3 || g_frame < from || g_frame > to) continue;
            for (p = line + used; n < 16 && sscanf(p, "%f%n", &v[n], &used) == 1; p += used) n++;
            if (n != 3 && n != 16) continue;
            for (int i = 0; i < g_ntargets; i++) {
                target *t = &g_t[i];
                if (t->visible || !matches(t, name)) continue;
                if (shown >= limit) break;
                if (n == 16) memcpy(t->pose, v, sizeof v);
                else identity(t->pose), t->pose[12] = v[0], t->pose[13] = v[1], t->pose[14] = v[2];
                t->visible = 1;
                shown++;
            }
        }
        fclose(f);
    }
    for (int i = 0; i < g_ntargets; i++)
        if (was[i] != g_t[i].visible)
            say("HiAR_Unity: frame %ld: target %d (%s) %s", g_frame, g_t[i].id, g_t[i].cfg, g_t[i].visible ? "found" : "lost");
    return true;
}

API bool hiarUpdateFrame(color *out)
{
    if (!g_running || g_frame == 0) return false;
    for (int y = 0; y < g_h; y++)
        for (int x = 0; x < g_w; x++) {
            const unsigned char *p = pixel(x, y);
            color c = { p[0] / 255.0f, p[1] / 255.0f, p[2] / 255.0f, 1 };
            out[y * g_w + x] = c;
        }
    return true;
}

API bool hiarUpdateFrame32(color32 *out)
{
    if (!g_running || g_frame == 0) return false;
    for (int y = 0; y < g_h; y++)
        for (int x = 0; x < g_w; x++) {
            const unsigned char *p = pixel(x, y);
            color32 c = { p[0], p[1], p[2], 255 };
            out[y * g_w + x] = c;
        }
    return true;
}

/* the frame scaled down so that its short edge is at most max_short_edge, averaging each area */
API int hiarUpdateSmallFrame32(int max_short_edge, color32 *out)
{
    int shortEdge, edge, sw, sh;
    if (!g_running || g_frame == 0) return fail(E_INVALID_COMMAND, "hiarUpdateSmallFrame32: no frame");
    if (max_short_edge <= 0) return fail(E_LENGTH, "hiarUpdateSmallFrame32: bad size");
    shortEdge = g_w < g_h ? g_w : g_h;
    edge = max_short_edge < shortEdge ? max_short_edge : shortEdge;
    sw = g_w * edge / shortEdge;
    sh = g_h * edge / shortEdge;
    for (int y = 0; y < sh; y++)
        for (int x = 0; x < sw; x++) {
            int x0 = x * g_w / sw, x1 = (x + 1) * g_w / sw, y0 = y * g_h / sh, y1 = (y + 1) * g_h / sh;
            long sum[3] = { 0, 0, 0 }, n = 0;
            for (int yy = y0; yy < y1; yy++)
                for (int xx = x0; xx < x1; xx++, n++)
                    for (int k = 0; k < 3; k++) sum[k] += pixel(xx, yy)[k];
            color32 c = { (unsigned char)(sum[0] / n), (unsigned char)(sum[1] / n), (unsigned char)(sum[2] / n), 255 };
            out[y * sw + x] = c;
        }
    say("HiAR_Unity: hiarUpdateSmallFrame32: %dx%d", sw, sh);
    return 0;
}

/* corners on a 4-pixel grid: points where both the horizontal and the vertical brightness change are strong */
API int hiarGetFeaturesNumOfImage(int *keyNum)
{
    int n = 0;
    *keyNum = 0;
    if (!g_running || g_frame == 0) return fail(E_INVALID_COMMAND, "hiarGetFeaturesNumOfImage: no frame");
    for (int y = 4; y < g_h - 2; y += 4)
        for (int x = 4; x < g_w - 2; x += 4) {
            int gx = luma(x + 2, y) - luma(x - 2, y), gy = luma(x, y + 2) - luma(x, y - 2);
            if (abs(gx) > 48 && abs(gy) > 48) n++;
        }
    *keyNum = n;
    say("HiAR_Unity: frame %ld: %d features", g_frame, n);
    return n;
}

/* ---- targets ---- */

API int hiarAddTarget(const char *cfg)
{
    target t;
    memset(&t, 0, sizeof t);
    if (!g_inited) return fail(E_INVALID_COMMAND, "hiarAddTarget: not initialised"), -1;
    if (!cfg || strlen(cfg) >= sizeof t.cfg - 4) return fail(E_INVALID_COMMAND, "hiarAddTarget: bad target"), -1;
    if (g_ntargets == MAX_TARGETS) return fail(E_OVERFLOW, "hiarAddTarget: too many targets"), -1;
    strcpy(t.cfg, cfg);
    if (!strncmp(cfg, "nft;", 4) && cfg[4]) {
        char db[sizeof t.cfg];
        FILE *f;
        int ok;
        snprintf(db, sizeof db, "%s.db", cfg + 4);
        if (!(f = fopen(db, "r"))) return say("HiAR_Unity: hiarAddTarget: no %s", db), fail(E_FILE_NOT_FOUND, "hiarAddTarget: key file not found"), -1;
        ok = fscanf(f, "%f %f", &t.width, &t.height) == 2 && t.width > 0 && t.height > 0;
        fclose(f);
        if (!ok) return fail(E_GENERIC, "hiarAddTarget: key file unreadable"), -1;
        t.kind = NFT;
    } else if (!strncmp(cfg, "fm;", 3) && cfg[3]) {
        t.kind = FM;
    } else {
        return fail(E_INVALID_COMMAND, "hiarAddTarget: target is neither nft;<path> nor fm;<id>"), -1;
    }
    t.id = g_next_id++;
    g_t[g_ntargets++] = t;
    say("HiAR_Unity: hiarAddTarget: %s added as target %d", cfg, t.id);
    return t.id;
}

API bool hiarRemoveTarget(int id)
{
    target *t = find(id);
    if (!t) return fail(E_INVALID_ENUM, "hiarRemoveTarget: no such target"), false;
    say("HiAR_Unity: hiarRemoveTarget: target %d (%s) removed", id, t->cfg);
    *t = g_t[--g_ntargets];
    return true;
}

API bool hiarGetTargetPatternInfo(int id, float *matrix, float *width, float *height, int *sizeX, int *sizeY)
{
    target *t = find(id);
    *width = *height = 0;
    *sizeX = *sizeY = 0;
    if (!t || t->kind != NFT) return fail(E_INVALID_ENUM, "hiarGetTargetPatternInfo: no such image target"), false;
    if (matrix) identity(matrix);
    *width = t->width;
    *height = t->height;
    *sizeX = (int)(t->width + 0.5f);
    *sizeY = (int)(t->height + 0.5f);
    return true;
}

API int hiarGetTargetTransformation(int id, float *matrix, int type)
{
    target *t = find(id);
    if (!t) return fail(E_INVALID_ENUM, "hiarGetTargetTransformation: no such target"), -1;
    if (type != t->kind) return fail(E_INVALID_ENUM, "hiarGetTargetTransformation: wrong target type"), -1;
    if (!t->visible) return 0;
    memcpy(matrix, t->pose, sizeof t->pose);
    return 1;
}

API bool hiarGetTargetOptionBool(int id, int option)
{
    target *t = find(id);
    if (!t || option < 0 || option >= MAX_OPTIONS) return fail(E_INVALID_ENUM, "hiarGetTargetOptionBool: no such target or option"), false;
    return t->optb[option];
}

API void hiarSetTargetOptionBool(int id, int option, int value)
{
    target *t = find(id);
    if (!t || option < 0 || option >= MAX_OPTIONS) { fail(E_INVALID_ENUM, "hiarSetTargetOptionBool: no such target or option"); return; }
    t->optb[option] = value != 0;
    say("HiAR_Unity: target %d option %d = %s", id, option, value ? "true" : "false");
}

API void hiarSetTargetOptionFloat(int id, int option, float value)
{
    target *t = find(id);
    if (!t || option < 0 || option >= MAX_OPTIONS) { fail(E_INVALID_ENUM, "hiarSetTargetOptionFloat: no such target or option"); return; }
    say("HiAR_Unity: target %d option %d = %g", id, option, value);
}

API void hiarSetNFTMultiMode(int on)
{
    g_multi = on != 0;
    say("HiAR_Unity: multi-target mode %s", g_multi ? "on" : "off");
}

API bool hiarGetNFTMultiMode(void) { return g_multi; }

API int hiarSetMaxTargetNum(int num, int type)
{
    if (type < 0 || type > 1 || num < 0) return fail(E_INVALID_ENUM, "hiarSetMaxTargetNum: bad type or number");
    g_max[type] = num;
    say("HiAR_Unity: max target num (type %d) = %d", type, num);
    return g_ntargets;
}

/* ---- signatures: FNV-1a 64 of the strings joined by '&', as 16 hex digits ---- */

static int sign(int n, const char **s, char *buf, int len)
{
    unsigned long long h = 1469598103934665603ULL;
    for (int i = 0; i < n; i++)
        for (const char *p = s[i] ? s[i] : ""; ; p++) {
            h = (h ^ (unsigned char)(*p ? *p : '&')) * 1099511628211ULL;
            if (!*p) break;
        }
    if (!buf || len < 17) return fail(E_LENGTH, "signature: buffer too small");
    snprintf(buf, len, "%016llx", h);
    return 0;
}

API int hiarAuthEncryption(const char *s1, const char *s2, const char *s3, const char *s4, const char *s5,
                           const char *s6, const char *s7, const char *s8, char *buf, int len)
{
    const char *s[] = { s1, s2, s3, s4, s5, s6, s7, s8 };
    return sign(8, s, buf, len);
}

API int hiarRequestEncryption(const char *s1, const char *s2, const char *s3, const char *s4, const char *s5,
                              const char *s6, const char *s7, const char *s8, const char *s9, int i,
                              const char *s11, char *buf, int len)
{
    char num[16];
    const char *s[] = { s1, s2, s3, s4, s5, s6, s7, s8, s9, num, s11 };
    snprintf(num, sizeof num, "%d", i);
    return sign(11, s, buf, len);
}

/* ---- recorded only ---- */

API int hiarResetMotionDetector(void) { say("HiAR_Unity: motion detector reset"); return 0; }
API int hiarDetectMotion(void) { return 0; }

static bool mode(const char *name, int on)
{
    say("HiAR_Unity: %s %s", name, on ? "on" : "off");
    return true;
}

API bool hiarSetFarRecogMode(int on) { return mode("far recognition", on); }
API bool hiarSetSideViewRecogMode(int on) { return mode("side view recognition", on); }
API bool hiarSetTargetHorizontal(int on) { return mode("target horizontal", on); }
API bool hiarSetSensorFusionMode(int on) { return mode("sensor fusion", on); }

/* ---- Android camera (NativeAndroidPlugin) ---- */

API void createCamera(void) { say("HiAR_Unity: createCamera"); }

API int getCameraRotation(void)
{
    const char *v = env("HIAR_STUB_CAMERA_ROTATION");
    return v ? atoi(v) : 0;
}

API int openCamera(int direction)
{
    if (env("HIAR_STUB_CAMERA_BUSY") && strcmp(env("HIAR_STUB_CAMERA_BUSY"), "0"))
        return fail(E_DEVICE, "openCamera: camera in use"), 0;
    say("HiAR_Unity: openCamera %s", direction ? "front" : "back");
    g_android = 1;
    return 1;
}

API void startPreview(int sizeMode) { say("HiAR_Unity: startPreview mode %d", sizeMode); }
API void stopPreview(void) { say("HiAR_Unity: stopPreview"); }
API void closeCamera(void) { say("HiAR_Unity: closeCamera"); g_android = 0; }
