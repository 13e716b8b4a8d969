/* Stand-in for HiARDSVC, the Windows video player library that HiARVpManager binds: no codec.
   An existing file, or an http(s):// address (a stream), opens as a 320x240 clip of 10000 ms (a file
   whose text starts with "<width> <height>" at that size); a missing file opens as 0 x 0 with length 0. Position runs on the monotonic clock while playing;
   at the end it wraps when looping, else it stays at the end and playback stops.
   Frame = width*height RGBA bytes (Unity Color32), one solid colour from the position p (ms):
   r = 255*p/length, g = 255-r, b = 128, a = 255.
   The prepared-notify callback is never called. */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <pthread.h>
#include <sys/stat.h>

#define MAXP 1024
#define W 320
#define H 240
#define LEN 10000

typedef struct { int used, w, h, len, loop, playing; int64_t base, t0; } Player;
static Player P[MAXP];
static int inited, next;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;

static int64_t now_ms(void) {
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Locks and returns the player with the position brought up to date, or NULL (unlocked). */
static Player *get(int id) {
    if (id < 0 || id >= MAXP) return NULL;
    pthread_mutex_lock(&mu);
    Player *p = &P[id];
    if (!p->used) { pthread_mutex_unlock(&mu); return NULL; }
    int64_t t = now_ms();
    if (p->playing) {
        int64_t pos = p->base + (t - p->t0);
        if (pos >= p->len) {
            if (p->loop && p->len > 0) pos %= p->len;
            else { pos = p->len; p->playing = 0; }
        }
        p->base = pos;
    }
    p->t0 = t;
    return p;
}
#define DONE pthread_mutex_unlock(&mu)

bool InitEnviroment(void) { pthread_mutex_lock(&mu); inited = 1; DONE; return true; }

bool ReleaseEnviroment(void) {
    pthread_mutex_lock(&mu);
    memset(P, 0, sizeof P);
    inited = 0;
    DONE;
    return true;
}

/* Slots are handed out round-robin so a late ReleasePlayer of an old id hits no new player. */
int32_t CreatePlayer(void) {
    int id = -1;
    pthread_mutex_lock(&mu);
    for (int i = 0; inited && i < MAXP && id < 0; i++) {
        int k = (next + i) % MAXP;
        if (!P[k].used) { memset(&P[k], 0, sizeof P[k]); P[k].used = 1; id = k; next = k + 1; }
    }
    DONE;
    return id;
}

void ReleasePlayer(int32_t id) { Player *p = get(id); if (p) { p->used = 0; DONE; } }

static void utf16to8(const uint16_t *s, char *o, size_t n) {
    size_t k = 0;
    for (; *s && k + 5 < n; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) o[k++] = (char)c;
        else {
            int m = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
            o[k++] = (char)((m == 1 ? 0xC0 : m == 2 ? 0xE0 : 0xF0) | (c >> (6 * m)));
            while (m--) o[k++] = (char)(0x80 | ((c >> (6 * m)) & 63));
        }
    }
    o[k] = 0;
}

/* szFile arrives as UTF-16 (CharSet.Unicode). */
void OpenClip(int32_t id, const uint16_t *szFile) {
    char path[4096] = "";
    struct stat st;
    int w = W, h = H;
    if (szFile) utf16to8(szFile, path, sizeof path);
    int stream = !strncasecmp(path, "http://", 7) || !strncasecmp(path, "https://", 8);
    int ok = stream || (path[0] && stat(path, &st) == 0 && S_ISREG(st.st_mode));
    FILE *f = ok && !stream ? fopen(path, "r") : NULL;
    if (f) { if (fscanf(f, "%d %d", &w, &h) != 2 || w <= 0 || h <= 0) w = W, h = H; fclose(f); }
    Player *p = get(id);
    if (!p) return;
    p->w = ok ? w : 0; p->h = ok ? h : 0; p->len = ok ? LEN : 0;
    p->playing = 0; p->base = 0;
    DONE;
}

void CloseClip(int32_t id) {
    Player *p = get(id);
    if (p) { p->w = p->h = p->len = p->playing = 0; p->base = 0; DONE; }
}

int32_t GetDuration(int32_t id) { Player *p = get(id); int r = 0; if (p) { r = p->len; DONE; } return r; }

int32_t GetCurrentPosition(int32_t id) {
    Player *p = get(id); int r = 0;
    if (p) { r = (int)p->base; DONE; }
    return r;
}

/* At the end without looping, Play leaves the clip at the end (the SDK calls Stop first). */
void PlayClip(int32_t id) { Player *p = get(id); if (p) { if (p->len > 0 && (p->loop || p->base < p->len)) p->playing = 1; DONE; } }
void PauseClip(int32_t id) { Player *p = get(id); if (p) { p->playing = 0; DONE; } }
void StopClip(int32_t id) { Player *p = get(id); if (p) { p->playing = 0; p->base = 0; DONE; } }

/* Boolean without MarshalAs: a 4-byte Win32 BOOL. */
void SetLoop(int32_t id, int loop) { Player *p = get(id); if (p) { p->loop = loop != 0; DONE; } }
void SetMute(int32_t id, int mute) { (void)id; (void)mute; /* no audio */ }

void SetPosition(int32_t id, int32_t pos) {
    Player *p = get(id);
    if (!p) return;
    p->base = pos < 0 ? 0 : pos > p->len ? p->len : pos;
    DONE;
}

/* Returns 0 with the frame written into pic (w*h*4 bytes), -1 when there is no frame. */
int32_t GetCurrentImage(int32_t id, uint8_t *pic) {
    Player *p = get(id);
    if (!p) return -1;
    int32_t r = -1;
    if (pic && p->w > 0 && p->h > 0) {
        uint8_t c[4] = { (uint8_t)(255 * p->base / p->len), 0, 128, 255 };
        c[1] = (uint8_t)(255 - c[0]);
        for (int i = 0, n = p->w * p->h; i < n; i++) memcpy(pic + 4 * i, c, 4);
        r = 0;
    }
    DONE;
    return r;
}

/* Writes the size (0 x 0 when no clip is open); 0 when a clip with a picture is open, else -1. */
int32_t GetVideoWidthHeight(int32_t id, int32_t *width, int32_t *height) {
    Player *p = get(id);
    int w = 0, h = 0;
    if (p) { w = p->w; h = p->h; DONE; }
    if (width) *width = w;
    if (height) *height = h;
    return w > 0 && h > 0 ? 0 : -1;
}

/* The callback is neither kept nor called. */
int32_t SetPreparedNotifyCallBack(int32_t id, void (*cb)(int32_t)) {
    Player *p = get(id);
    (void)cb;
    if (!p) return -1;
    DONE;
    return 0;
}
