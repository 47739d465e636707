/*
 * Stand-in for the native device command library QEPAS.CommandLibrary.dll: a simulated CH4
 * analyser, not the real library. Built here as a Linux shared object under the name that
 * Thorlabs.QEPAS.CH4/src/Hardware/CH4Wrapper.cs imports; written from that file's callers.
 *
 * Environment (read with getenv; a .NET process must have them set before it starts):
 *   QEPAS_SIMULATED_DEVICES  "SN,COM,IP;SN,COM,IP" (read at QEPAS_Init); unset: M00000001,COM3,127.0.0.1
 *   QEPAS_SIMULATED_CONFIG   "key=value;key=value" overriding the QEPAS_GetConfig values (read at each use)
 *   QEPAS_SIMULATED_WARMUP_S warm-up length in seconds (read at QEPAS_Init), default 30
 *   QEPAS_SIMULATED_CH4_PPM  CH4 concentration around which c1 varies (read at each use), default 2.0
 *
 * Return codes: 0 success, -1 link lost (or no QEPAS_Init / stale handle), -2 device error whose
 * text QEPAS_GetError gives (never a pure integer), -3 invalid TCP timeout.
 * The device calls that take a handle ("commands") are subject to QEPAS_SimulateFault; all of them
 * except QEPAS_SetTCPTimeout, QEPAS_Open, QEPAS_Token and QEPAS_Close need the device to be
 * occupied by the calling handle (QEPAS_Open, or QEPAS_Token with the owner's token).
 * QEPAS_Init and QEPAS_Release are counted: the device table is built anew from the environment
 * when the count goes from 0 to 1 (handles from before then answer -1); device state otherwise
 * lasts across handles, so a reconnect finds its device, owner and token again.
 * One global mutex guards all state; the C# side polls from a background thread.
 */
#define _DEFAULT_SOURCE
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

/* ---- structures as the C# side lays them out ---- */

#pragma pack(push, 1)
typedef struct {            /* CommandsDef.cs PeripheryData, Pack = 1 */
    char state[20];
    int n;
    int timeStamp;
    float setpoint, pressure_ADM, flow_ADM, humidity_ADM, temperature_flow_controller;
    float temperature_laser, current_laser, temperature_tube, temperature_ADM;
} PeripheryData;

typedef struct {            /* CommandsDef.cs FetchedData, Pack = 1 */
    char state[20];
    int n;
    uint64_t timestamp;
    float setpoint, f;
    float lockin_1f_r, lockin_1f_x, lockin_1f_y;
    float lockin_2f_r, lockin_2f_x, lockin_2f_y;
    float lockin_3f_r, lockin_3f_x, lockin_3f_y;
    float c1, Pr, Flow, T_flow, T_Laser, I_laser, T_Tube, AH_ADM, T_ADM;
    int Laser_Settle;
    int Recommend_Sensitivity;
} FetchedData;
#pragma pack(pop)

typedef struct {            /* CH4DeviceInfo.cs */
    char serialNumber[64], production[64], manufacture[64];
    char firmwareVersion[64], hardwareVersion[64], calibrationDate[64];
    char connectionStatus[16], warmupStatus[16];
} CH4DeviceInfo;

typedef struct {            /* OnpeakParams.cs */
    int sensitivity;
    float amplitude, f_0;
    int t_int;
    float phaseoffset;
    int divider, oxygen, autorange, xvalue;
    float alpha;
} OnpeakParams;

typedef struct {            /* PeakSweepParams.cs */
    float amplitude, f_0;
    int wait_0, wait, t_int;
    float phaseoffset, center, half_range, stepsize;
    int divider;
} PeakSweepParams;

typedef struct {            /* QtfScanParams.cs */
    float amplitude, f_center, span, span_fine, resolution, resolution_fine, QTF_wait, integration_time;
    int divider;
} QtfScanParams;

typedef struct { float f_center, FWH, Q; } QfitData;                 /* QfitData.cs */
typedef struct { float dc_setpoint_peak, signal_peak; } TrackPeakData; /* TrackPeakData.cs */

_Static_assert(sizeof(PeripheryData) == 64, "PeripheryData layout");
_Static_assert(sizeof(FetchedData) == 120, "FetchedData layout");
_Static_assert(sizeof(CH4DeviceInfo) == 416, "CH4DeviceInfo layout");
_Static_assert(sizeof(OnpeakParams) == 40, "OnpeakParams layout");
_Static_assert(sizeof(PeakSweepParams) == 40, "PeakSweepParams layout");
_Static_assert(sizeof(QtfScanParams) == 36, "QtfScanParams layout");
_Static_assert(sizeof(QfitData) == 12, "QfitData layout");
_Static_assert(sizeof(TrackPeakData) == 8, "TrackPeakData layout");

/* ---- simulated devices ---- */

#define MAX_DEVICES 16
#define TWO_PI 6.283185307179586
#define MAX_ERRORS 8
#define ERROR_LEN 200
#define HANDLE_MAGIC 0x51455041u
#define AMBIENT_TEMP 22.0f
#define AMBIENT_PRESSURE 760.0f     /* Torr */
#define JOB_SECONDS 1.0             /* QTF scan and peak sweep */
#define SETTLE_SECONDS 1.0          /* Laser_Settle after OnPeak / StartLaser */

enum { MODE_IDLE, MODE_PURGE, MODE_MEASURE };
enum { JOB_NONE, JOB_QTF, JOB_SWEEP };

typedef struct {
    char sn[64], com[64], ip[64];
    char ip_address[32], gateway[32], dns[32];
    int dhcp;
    double created, warmup_s;
    int warmup_skipped;
    unsigned owner;             /* id of the occupying handle, 0 = none */
    int has_token, token;
    int mode;
    unsigned pump;
    float set_pressure, set_flow, purge_pressure, purge_flow;
    int heat;
    double heat_since;
    float laser_current;
    double laser_since;
    int job;
    double job_end;
    QtfScanParams qtf;
    PeakSweepParams sweep;
    OnpeakParams onpeak;
    double onpeak_at;
    int fetch_n, periphery_n;
    float c1;
    int have_c1;
    uint32_t rng;
    int fail_calls, hang_ms;
    int handles;                /* open handles on the device */
} Device;

typedef struct {
    unsigned magic, id, generation;
    int dev;
    int via_socket;
    int error_count;
    char errors[MAX_ERRORS][ERROR_LEN];
} Handle;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_init_count;
static unsigned g_generation, g_next_id;
static Device g_devices[MAX_DEVICES];
static int g_device_count;

static double now_s(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static uint64_t epoch_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return (uint64_t)t.tv_sec * 1000u + (uint64_t)(t.tv_nsec / 1000000);
}

static void copy_text(char *dst, size_t size, const char *src)
{
    if (size == 0)
        return;
    snprintf(dst, size, "%s", src);
}

/* Uniform noise in [-1, 1), one xorshift generator per device. */
static float noise(Device *d)
{
    d->rng ^= d->rng << 13;
    d->rng ^= d->rng >> 17;
    d->rng ^= d->rng << 5;
    return (float)(d->rng % 20001u) / 10000.0f - 1.0f;
}

/* ---- configuration (keys in the order QEPAS_CH4.ReadConfig asks for them) ---- */

static const struct { const char *key, *value; } g_config[] = {
    { "lasertemp", "25.0" },        { "diff_lasertemp", "0.5" },    { "amplitude_QTF", "0.05" },
    { "f_0", "32760.0" },           { "span", "20.0" },             { "span_fine", "4.0" },
    { "resolution", "0.5" },        { "resolution_fine", "0.05" },  { "wait_QTF", "0.2" },
    { "t_int_QTF", "0.1" },         { "divider", "2" },             { "speed", "80" },
    { "purge_flow", "200" },        { "purge_pressure", "700" },    { "purge_pump", "100" },
    { "Meas_Pressure", "300.0" },   { "Meas_Flow", "50.0" },        { "Meas_LaserSetLow", "40.0" },
    { "Meas_LaserSetHigh", "60.0" },{ "amplitude", "2.5" },         { "amplitude_track", "2.5" },
    { "phaseoffset", "12.5" },      { "t_peaktrack", "600" },       { "wait_0", "2000" },
    { "wait_track", "100" },        { "t_int_track", "100" },       { "stepsize_track", "0.1" },
    { "half_range", "1.0" },        { "dev_track", "2" },           { "spectral_offset", "0.0" },
    { "Xvalue", "1" },              { "XValue_track", "1" },        { "t_laser_settle", "1" },
    { "f_check_min", "32700.0" },   { "f_check_max", "32800.0" },   { "Q_check_min", "5000.0" },
    { "Signal_peak_min", "0.02" },  { "CH4_switch_low", "50.0" },   { "CH4_switch_high", "100.0" },
    { "f_track", "32760.0" },       { "Limit_H2O_high", "3.0" },    { "Limit_H2O_low", "0.1" },
    { "diff_pressure", "5" },       { "diff_flow", "5" },           { "Limit_CH4", "1000.0" },
    { "overload", "10.0" },         { "ADMtemp", "40.0" },          { "diff_ADMtemp", "1.0" },
    { "agent_time_over", "3600" },  { "alpha_1", "0.5" },           { "alpha_2", "0.1" },
    { "t_int", "1000" },            { "f_0_O2", "32758.0" },        { "heat", "1" },
};

/* The value of key: QEPAS_SIMULATED_CONFIG first, then the defaults. Returns 0, or -1 if unknown. */
static int config_value(const char *key, char *out, size_t size)
{
    const char *env = getenv("QEPAS_SIMULATED_CONFIG");
    size_t key_len = strlen(key), i;

    while (env != NULL && *env != '\0') {
        const char *end = strchr(env, ';');
        size_t len = end != NULL ? (size_t)(end - env) : strlen(env);
        if (len > key_len && env[key_len] == '=' && strncmp(env, key, key_len) == 0) {
            size_t value_len = len - key_len - 1;
            if (value_len >= size)
                value_len = size - 1;
            memcpy(out, env + key_len + 1, value_len);
            out[value_len] = '\0';
            return 0;
        }
        env = end != NULL ? end + 1 : NULL;
    }
    for (i = 0; i < sizeof g_config / sizeof g_config[0]; i++) {
        if (strcmp(g_config[i].key, key) == 0) {
            copy_text(out, size, g_config[i].value);
            return 0;
        }
    }
    return -1;
}

static float config_float(const char *key)
{
    char text[64];
    return config_value(key, text, sizeof text) == 0 ? strtof(text, NULL) : 0.0f;
}

static float env_float(const char *name, float fallback)
{
    const char *text = getenv(name);
    char *end;
    float v;
    if (text == NULL || *text == '\0')
        return fallback;
    v = strtof(text, &end);
    return end != text ? v : fallback;
}

/* ---- device model ---- */

static int warmup_left(const Device *d, double now)
{
    double left = d->warmup_s - (now - d->created);
    return d->warmup_skipped || left <= 0 ? 0 : (int)ceil(left);
}

static const char *state_text(const Device *d, double now)
{
    if (d->mode == MODE_MEASURE)
        return "Measure";
    if (d->mode == MODE_PURGE)
        return "Purge";
    return warmup_left(d, now) > 0 ? "Warmup" : "Idle";
}

static float cell_pressure(const Device *d)
{
    return d->mode == MODE_PURGE ? d->purge_pressure : d->set_pressure;
}

static float cell_flow(const Device *d)
{
    return d->mode == MODE_PURGE ? d->purge_flow : d->set_flow;
}

/* The temperature control brings the laser from ambient to lasertemp within a second. */
static float laser_temperature(const Device *d, double now)
{
    double part;
    if (!d->heat)
        return AMBIENT_TEMP;
    part = (now - d->heat_since) / 1.0;
    if (part > 1.0)
        part = 1.0;
    return AMBIENT_TEMP + (float)part * (config_float("lasertemp") - AMBIENT_TEMP);
}

/* Gas concentration: QEPAS_SIMULATED_CH4_PPM with a slow sine of 3 % (5 min period). */
static float true_ppm(const Device *d, double now)
{
    float ppm = env_float("QEPAS_SIMULATED_CH4_PPM", 2.0f);
    return ppm * (1.0f + 0.03f * sinf((float)(TWO_PI * (now - d->created) / 300.0)));
}

static float humidity(const Device *d, double now)
{
    return 1.0f + 0.1f * sinf((float)(TWO_PI * (now - d->created) / 900.0));
}

/* Laser current (mA) at which the CH4 line sits; it drifts slowly around Meas_LaserSetHigh + 0.4. */
static float line_current(const Device *d, double now)
{
    return config_float("Meas_LaserSetHigh") + 0.4f +
           0.05f * sinf((float)(TWO_PI * (now - d->created) / 3600.0));
}

static int job_done(const Device *d, int job, double now)
{
    return d->job == job && now >= d->job_end;
}

static void add_device(const char *sn, const char *com, const char *ip, double now, double warmup_s)
{
    Device *d;
    unsigned a = 0, b = 0, c = 0, e = 0;

    if (g_device_count >= MAX_DEVICES || *sn == '\0')
        return;
    d = &g_devices[g_device_count++];
    memset(d, 0, sizeof *d);
    copy_text(d->sn, sizeof d->sn, sn);
    copy_text(d->com, sizeof d->com, com);
    copy_text(d->ip, sizeof d->ip, ip);
    if (sscanf(ip, "%u.%u.%u.%u", &a, &b, &c, &e) != 4)
        a = 127, b = 0, c = 0, e = 1;
    a &= 255u, b &= 255u, c &= 255u, e &= 255u;
    snprintf(d->ip_address, sizeof d->ip_address, "%u.%u.%u.%u/24", a, b, c, e);
    snprintf(d->gateway, sizeof d->gateway, "%u.%u.%u.1", a, b, c);
    snprintf(d->dns, sizeof d->dns, "%u.%u.%u.1", a, b, c);
    d->created = now;
    d->warmup_s = warmup_s;
    d->set_pressure = AMBIENT_PRESSURE;
    d->rng = 2463534242u + 7919u * (unsigned)g_device_count;
}

static void trim(char *s)
{
    size_t len = strlen(s), start = strspn(s, " \t");
    while (len > start && (s[len - 1] == ' ' || s[len - 1] == '\t'))
        len--;
    memmove(s, s + start, len - start);
    s[len - start] = '\0';
}

/* Builds the table from QEPAS_SIMULATED_DEVICES ("SN,COM,IP;..."; a missing IP is 127.0.0.1). */
static void load_devices(void)
{
    const char *env = getenv("QEPAS_SIMULATED_DEVICES");
    double now = now_s(), warmup_s = env_float("QEPAS_SIMULATED_WARMUP_S", 30.0f);
    char list[1024], *entry, *save = NULL;

    g_device_count = 0;
    copy_text(list, sizeof list, env != NULL ? env : "M00000001,COM3,127.0.0.1");
    for (entry = strtok_r(list, ";", &save); entry != NULL; entry = strtok_r(NULL, ";", &save)) {
        char sn[64] = "", com[64] = "", ip[64] = "127.0.0.1", *field, *save2 = NULL;
        int i = 0;
        for (field = strtok_r(entry, ",", &save2); field != NULL; field = strtok_r(NULL, ",", &save2), i++) {
            trim(field);
            if (i == 0) copy_text(sn, sizeof sn, field);
            else if (i == 1) copy_text(com, sizeof com, field);
            else if (i == 2) copy_text(ip, sizeof ip, field);
        }
        if (i >= 2)
            add_device(sn, com, ip, now, warmup_s);
    }
}

/* ---- handles, errors and the command frame ---- */

static void push_error(Handle *h, const char *text)
{
    if (h->error_count == MAX_ERRORS) {
        memmove(h->errors[0], h->errors[1], sizeof h->errors[0] * (MAX_ERRORS - 1));
        h->error_count--;
    }
    copy_text(h->errors[h->error_count++], ERROR_LEN, text);
}

static int handle_ok(const Handle *h)
{
    return g_init_count > 0 && h != NULL && h->magic == HANDLE_MAGIC && h->generation == g_generation;
}

/*
 * Start of a command: takes the lock and returns the device, or returns NULL (lock released)
 * with *rc set. A simulated hang sleeps without the lock; a simulated fault gives -1.
 */
static Device *begin(Handle *h, int need_owner, int *rc)
{
    Device *d;

    pthread_mutex_lock(&g_lock);
    if (!handle_ok(h)) {
        pthread_mutex_unlock(&g_lock);
        *rc = -1;
        return NULL;
    }
    d = &g_devices[h->dev];
    if (d->hang_ms > 0) {
        struct timespec t = { d->hang_ms / 1000, (long)(d->hang_ms % 1000) * 1000000L };
        d->hang_ms = 0;
        pthread_mutex_unlock(&g_lock);
        nanosleep(&t, NULL);
        pthread_mutex_lock(&g_lock);
        if (!handle_ok(h)) {
            pthread_mutex_unlock(&g_lock);
            *rc = -1;
            return NULL;
        }
    }
    if (d->fail_calls > 0) {
        d->fail_calls--;
        pthread_mutex_unlock(&g_lock);
        *rc = -1;
        return NULL;
    }
    if (need_owner && d->owner != h->id) {
        push_error(h, d->owner == 0 ? "Device is not occupied. Open it first."
                                    : "Device is occupied by another application.");
        pthread_mutex_unlock(&g_lock);
        *rc = -2;
        return NULL;
    }
    return d;
}

static int done(int rc)
{
    pthread_mutex_unlock(&g_lock);
    return rc;
}

static int fail(Handle *h, const char *text)
{
    push_error(h, text);
    return done(-2);
}

#define COMMAND(need_owner)                         \
    Handle *h = (Handle *)handle;                   \
    int rc_;                                        \
    Device *d = begin(h, (need_owner), &rc_);       \
    double now = now_s();                           \
    if (d == NULL)                                  \
        return rc_;                                 \
    (void)now

/* ---- library lifetime, listing, handles ---- */

int QEPAS_Init(int isSimulator)
{
    (void)isSimulator;
    pthread_mutex_lock(&g_lock);
    if (g_init_count++ == 0) {
        g_generation++;
        load_devices();
    }
    pthread_mutex_unlock(&g_lock);
    return 0;
}

int QEPAS_Release(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_init_count > 0)
        g_init_count--;
    pthread_mutex_unlock(&g_lock);
    return 0;
}

int QEPAS_list(char *sb, int length)
{
    int i, count = 0;
    size_t used = 0;

    pthread_mutex_lock(&g_lock);
    if (g_init_count == 0 || sb == NULL || length <= 0)
        return done(-1);
    sb[0] = '\0';
    for (i = 0; i < g_device_count; i++) {
        char entry[80];
        int len = snprintf(entry, sizeof entry, "%s%s,%s", count > 0 ? ";" : "", g_devices[i].sn,
                           g_devices[i].com);
        if (len < 0 || used + (size_t)len + 1 > (size_t)length)
            break;
        memcpy(sb + used, entry, (size_t)len + 1);
        used += (size_t)len;
        count++;
    }
    return done(count);
}

static void *open_device(int dev, int via_socket)
{
    Handle *h = calloc(1, sizeof *h);
    if (h == NULL)
        return NULL;
    h->magic = HANDLE_MAGIC;
    if (++g_next_id == 0)
        ++g_next_id;
    h->id = g_next_id;
    h->generation = g_generation;
    h->dev = dev;
    h->via_socket = via_socket;
    g_devices[dev].handles++;
    return h;
}

void *QEPAS_open_sn(const char *com)
{
    void *h = NULL;
    int i;

    pthread_mutex_lock(&g_lock);
    for (i = 0; g_init_count > 0 && com != NULL && i < g_device_count; i++)
        if (strcasecmp(g_devices[i].com, com) == 0) {
            h = open_device(i, 0);
            break;
        }
    pthread_mutex_unlock(&g_lock);
    return h;
}

void *QEPAS_open_socket(const char *ip, int port)
{
    void *h = NULL;
    int i;

    pthread_mutex_lock(&g_lock);
    for (i = 0; g_init_count > 0 && ip != NULL && port > 0 && port < 65536 && i < g_device_count; i++)
        if (strcmp(g_devices[i].ip, ip) == 0) {
            h = open_device(i, 1);
            break;
        }
    pthread_mutex_unlock(&g_lock);
    return h;
}

/* Frees the handle only; the device keeps its owner and token (a reconnect finds them again). */
void QEPAS_close_handle(void *handle)
{
    Handle *h = handle;
    if (h == NULL)
        return;
    pthread_mutex_lock(&g_lock);
    if (handle_ok(h))
        g_devices[h->dev].handles--;
    h->magic = 0;
    pthread_mutex_unlock(&g_lock);
    free(h);
}

int QEPAS_GetError(void *handle, char *sb, int length)
{
    Handle *h = handle;

    pthread_mutex_lock(&g_lock);
    if (!handle_ok(h) || sb == NULL || length <= 0)
        return done(-1);
    if (h->error_count > 0)
        copy_text(sb, (size_t)length, h->errors[--h->error_count]);
    else
        sb[0] = '\0';
    return done(0);
}

/* ---- connection and occupation ---- */

int QEPAS_SetTCPTimeout(void *handle, int millisecond)
{
    COMMAND(0);
    if (millisecond < 500 || millisecond > 30000)
        return done(-3);
    return done(0);
}

int QEPAS_Open(void *handle)
{
    COMMAND(0);
    if (d->owner != 0 && d->owner != h->id)
        return fail(h, "Device is occupied by another application.");
    d->owner = h->id;
    return done(0);
}

int QEPAS_Token(void *handle, int token)
{
    COMMAND(0);
    if (d->has_token) {
        if (token != d->token)
            return fail(h, "Token does not match the token of the occupying application.");
    } else {
        if (d->owner != 0 && d->owner != h->id)
            return fail(h, "Device is occupied by another application.");
        d->has_token = 1;
        d->token = token;
    }
    d->owner = h->id;
    return done(0);
}

int QEPAS_Close(void *handle)
{
    COMMAND(0);
    if (d->owner != 0 && d->owner != h->id)
        return fail(h, "Device is occupied by another application.");
    d->owner = 0;
    d->has_token = 0;
    d->token = 0;
    return done(0);
}

int QEPAS_Info(void *handle, CH4DeviceInfo *info)
{
    COMMAND(1);
    if (info == NULL)
        return fail(h, "No info buffer.");
    memset(info, 0, sizeof *info);
    copy_text(info->serialNumber, sizeof info->serialNumber, d->sn);
    copy_text(info->production, sizeof info->production, "QEPAS-CH4");
    copy_text(info->manufacture, sizeof info->manufacture, "Simulated device");
    copy_text(info->firmwareVersion, sizeof info->firmwareVersion, "1.0.0-sim");
    copy_text(info->hardwareVersion, sizeof info->hardwareVersion, "A-sim");
    copy_text(info->calibrationDate, sizeof info->calibrationDate, "2026-01-15");
    copy_text(info->connectionStatus, sizeof info->connectionStatus, h->via_socket ? "Ethernet" : "USB");
    copy_text(info->warmupStatus, sizeof info->warmupStatus, warmup_left(d, now) > 0 ? "Warming up" : "Ready");
    return done(0);
}

/* ---- state ---- */

int QEPAS_GetConfig(void *handle, const char *config, char *value)
{
    char text[16];           /* the caller's buffer holds 16 characters with the NUL */
    char message[ERROR_LEN];
    COMMAND(1);
    if (config == NULL || value == NULL || config_value(config, text, sizeof text) != 0) {
        snprintf(message, sizeof message, "Unknown configuration key '%s'.", config != NULL ? config : "");
        return fail(h, message);
    }
    strcpy(value, text);
    return done(0);
}

int QEPAS_Status(void *handle, char *status)
{
    COMMAND(1);
    if (status == NULL)
        return fail(h, "No status buffer.");
    strcpy(status, state_text(d, now));
    return done(0);
}

int QEPAS_WarmUp(void *handle, int *timeInSec)
{
    COMMAND(1);
    if (timeInSec != NULL)
        *timeInSec = warmup_left(d, now);
    return done(0);
}

int QEPAS_SkipWarmup(void *handle)
{
    COMMAND(1);
    d->warmup_skipped = 1;
    return done(0);
}

int QEPAS_SetPumpSpeed(void *handle, unsigned speedInPercent)
{
    COMMAND(1);
    if (speedInPercent > 100)
        return fail(h, "Pump speed must be 0 to 100 percent.");
    d->pump = speedInPercent;
    return done(0);
}

int QEPAS_SetPressure(void *handle, float pressure)
{
    COMMAND(1);
    if (!(pressure > 0.0f && pressure <= 1000.0f))
        return fail(h, "Pressure set point out of range (0 to 1000 Torr).");
    d->set_pressure = pressure;
    return done(0);
}

int QEPAS_SetFlow(void *handle, float flow)
{
    COMMAND(1);
    if (!(flow >= 0.0f && flow <= 1000.0f))
        return fail(h, "Flow set point out of range (0 to 1000 sccm).");
    d->set_flow = flow;
    return done(0);
}

int QEPAS_HeatEnable(void *handle, int enable)
{
    COMMAND(1);
    if (enable && !d->heat)
        d->heat_since = now;
    d->heat = enable != 0;
    return done(0);
}

int QEPAS_StartLaser(void *handle, float current)
{
    COMMAND(1);
    if (!(current >= 0.0f && current <= 200.0f))
        return fail(h, "Laser current out of range (0 to 200 mA).");
    if (!d->heat) {
        d->heat = 1;
        d->heat_since = now;
    }
    d->laser_current = current;
    d->laser_since = now;
    return done(0);
}

int QEPAS_TEC_Laser(void *handle, float *temperature, float *current)
{
    COMMAND(1);
    if (temperature != NULL)
        *temperature = laser_temperature(d, now);
    if (current != NULL)
        *current = d->laser_current;
    return done(0);
}

int QEPAS_StartPurge(void *handle, int purgeFlow, int purgePressure, int purgePump)
{
    COMMAND(1);
    if (purgeFlow < 0 || purgePressure <= 0 || purgePump < 0 || purgePump > 100)
        return fail(h, "Invalid purge parameters.");
    d->mode = MODE_PURGE;
    d->purge_flow = (float)purgeFlow;
    d->purge_pressure = (float)purgePressure;
    d->pump = (unsigned)purgePump;
    return done(0);
}

int QEPAS_StopPurge(void *handle)
{
    COMMAND(1);
    if (d->mode == MODE_PURGE)
        d->mode = MODE_IDLE;
    d->pump = 0;
    return done(0);
}

int QEPAS_Stop(void *handle)
{
    COMMAND(1);
    d->mode = MODE_IDLE;
    d->job = JOB_NONE;
    return done(0);
}

int QEPAS_Idle(void *handle)
{
    COMMAND(1);
    d->mode = MODE_IDLE;
    return done(0);
}

int QEPAS_SwitchPeak(void *handle, int status)
{
    COMMAND(1);
    d->onpeak.sensitivity = status != 0;
    return done(0);
}

int QEPAS_AutoRange(void *handle, int status)
{
    COMMAND(1);
    d->onpeak.autorange = status != 0;
    return done(0);
}

/* ---- QTF scan, peak sweep, measurement ---- */

int QEPAS_QTFScan(void *handle, QtfScanParams *param)
{
    COMMAND(1);
    if (param == NULL || !(param->f_center > 0.0f && param->span > 0.0f && param->resolution > 0.0f))
        return fail(h, "Invalid QTF scan parameters.");
    if (d->mode == MODE_MEASURE)
        return fail(h, "Device is measuring. Set it idle before a QTF scan.");
    d->qtf = *param;
    d->job = JOB_QTF;
    d->job_end = now + JOB_SECONDS;
    return done(0);
}

int QEPAS_PeakSweep(void *handle, PeakSweepParams *param)
{
    COMMAND(1);
    if (param == NULL || !(param->stepsize > 0.0f && param->half_range > 0.0f))
        return fail(h, "Invalid peak sweep parameters.");
    if (d->mode == MODE_MEASURE)
        return fail(h, "Device is measuring. Set it idle before a peak sweep.");
    d->sweep = *param;
    d->job = JOB_SWEEP;
    d->job_end = now + JOB_SECONDS;
    return done(0);
}

int QEPAS_IsCompleted(void *handle, int *isCompleted)
{
    COMMAND(1);
    if (isCompleted != NULL)
        *isCompleted = d->job == JOB_NONE || now >= d->job_end;
    return done(0);
}

/*
 * The QTF resonance sits a fraction of a hertz from the scan centre and moves with the cell
 * pressure; its Q falls with pressure (about 8000 at 300 Torr).
 */
int QEPAS_QFIT(void *handle, QfitData *data)
{
    float pressure, f, q, fwh, step;
    COMMAND(1);
    if (!job_done(d, JOB_QTF, now))
        return fail(h, "No completed QTF scan to fit.");
    pressure = cell_pressure(d);
    f = d->qtf.f_center + 0.35f - 0.001f * pressure;
    step = d->qtf.resolution_fine > 0.0f ? d->qtf.resolution_fine : d->qtf.resolution;
    f = roundf(f / step) * step;
    q = 12000.0f / (1.0f + pressure / 600.0f);
    fwh = f / q;
    if (data != NULL) {
        data->f_center = f;
        data->FWH = fwh;
        data->Q = f / fwh;
    }
    return done(0);
}

/*
 * The peak is the swept current step nearest to the CH4 line; its signal follows the gas
 * concentration, the modulation amplitude and how far the step is from the line.
 * xvalue is accepted and not used by the simulation.
 */
int QEPAS_TrackPeak(void *handle, int xvalue, TrackPeakData *value)
{
    float line, peak, low, high, detune;
    COMMAND(1);
    (void)xvalue;
    if (!job_done(d, JOB_SWEEP, now))
        return fail(h, "No completed peak sweep to track.");
    line = line_current(d, now);
    low = d->sweep.center - d->sweep.half_range;
    high = d->sweep.center + d->sweep.half_range;
    peak = d->sweep.center + roundf((line - d->sweep.center) / d->sweep.stepsize) * d->sweep.stepsize;
    peak = peak < low ? low : peak > high ? high : peak;
    detune = (peak - line) / 0.5f;
    if (value != NULL) {
        value->dc_setpoint_peak = peak;
        value->signal_peak = 0.02f * d->sweep.amplitude * true_ppm(d, now) / (1.0f + detune * detune);
    }
    return done(0);
}

int QEPAS_OnPeak(void *handle, OnpeakParams *param)
{
    char message[ERROR_LEN];
    int left;
    COMMAND(1);
    left = warmup_left(d, now);
    if (left > 0) {
        snprintf(message, sizeof message, "Warm-up not finished, %d s left.", left);
        return fail(h, message);
    }
    if (param == NULL || (param->t_int != 100 && param->t_int != 300 && param->t_int != 1000 &&
                          param->t_int != 3000 && param->t_int != 10000))
        return fail(h, "Invalid integration time.");
    d->onpeak = *param;
    d->mode = MODE_MEASURE;
    d->job = JOB_NONE;
    d->onpeak_at = now;
    d->have_c1 = 0;
    return done(0);
}

int QEPAS_FetchData(void *handle, FetchedData *data)
{
    float raw, alpha, t, low, high;
    COMMAND(1);
    if (d->mode != MODE_MEASURE)
        return fail(h, "Device is not measuring.");
    if (data == NULL)
        return fail(h, "No data buffer.");
    t = (float)(now - d->created);
    raw = true_ppm(d, now) * (1.0f + 0.005f * noise(d)) + 0.002f * noise(d);
    alpha = d->onpeak.alpha > 0.0f && d->onpeak.alpha <= 1.0f ? d->onpeak.alpha : 1.0f;
    d->c1 = d->have_c1 ? d->c1 + alpha * (raw - d->c1) : raw;
    d->have_c1 = 1;

    memset(data, 0, sizeof *data);
    copy_text(data->state, sizeof data->state, "Measure");
    data->n = ++d->fetch_n;
    data->timestamp = epoch_ms();
    data->setpoint = d->laser_current;
    data->f = d->onpeak.f_0;
    data->lockin_1f_x = 0.01f * d->c1 + 0.0005f * noise(d);
    data->lockin_1f_y = 0.0005f * noise(d);
    data->lockin_2f_x = 0.05f * d->c1;
    data->lockin_2f_y = 0.001f * noise(d);
    data->lockin_3f_x = 0.005f * d->c1 + 0.0005f * noise(d);
    data->lockin_3f_y = 0.0005f * noise(d);
    data->lockin_1f_r = hypotf(data->lockin_1f_x, data->lockin_1f_y);
    data->lockin_2f_r = hypotf(data->lockin_2f_x, data->lockin_2f_y);
    data->lockin_3f_r = hypotf(data->lockin_3f_x, data->lockin_3f_y);
    data->c1 = d->c1;
    data->Pr = cell_pressure(d);
    data->Flow = cell_flow(d);
    data->T_flow = 28.0f + 0.2f * sinf(t / 600.0f);
    data->T_Laser = laser_temperature(d, now);
    data->I_laser = d->laser_current;
    data->T_Tube = 35.0f + 0.1f * sinf(t / 900.0f);
    data->AH_ADM = humidity(d, now);
    data->T_ADM = config_float("ADMtemp") + 0.1f * sinf(t / 700.0f);
    data->Laser_Settle = now - d->onpeak_at < SETTLE_SECONDS || now - d->laser_since < SETTLE_SECONDS;
    low = config_float("CH4_switch_low");
    high = config_float("CH4_switch_high");
    data->Recommend_Sensitivity = d->c1 > high ? 0 : d->c1 < low ? 1 : d->onpeak.sensitivity;
    return done(0);
}

int QEPAS_Periphery(void *handle, PeripheryData *data)
{
    float t;
    COMMAND(1);
    if (data == NULL)
        return fail(h, "No data buffer.");
    t = (float)(now - d->created);
    memset(data, 0, sizeof *data);
    copy_text(data->state, sizeof data->state, state_text(d, now));
    data->n = ++d->periphery_n;
    data->timeStamp = (int)((now - d->created) * 1000.0);   /* ms since the device came up */
    data->setpoint = d->laser_current;
    data->pressure_ADM = cell_pressure(d);
    data->flow_ADM = cell_flow(d);
    data->humidity_ADM = humidity(d, now);
    data->temperature_flow_controller = 28.0f + 0.2f * sinf(t / 600.0f);
    data->temperature_laser = laser_temperature(d, now);
    data->current_laser = d->laser_current;
    data->temperature_tube = 35.0f + 0.1f * sinf(t / 900.0f);
    data->temperature_ADM = config_float("ADMtemp") + 0.1f * sinf(t / 700.0f);
    return done(0);
}

/* ---- network settings ---- */

/* Reads count numbers of 0..255 separated by ',', the only form that QEPAS_CH4 sends. */
static int parse_numbers(const char *text, unsigned *v, int count)
{
    int i;
    char *end;
    for (i = 0; i < count; i++) {
        if (text == NULL || *text < '0' || *text > '9')
            return -1;
        v[i] = (unsigned)strtoul(text, &end, 10);
        if (v[i] > 255 || (i < count - 1 && *end != ','))
            return -1;
        text = end + (i < count - 1);
    }
    return *text == '\0' ? 0 : -1;
}

int QEPAS_GetIPAddress(void *handle, char *ip)
{
    COMMAND(1);
    if (ip == NULL)
        return fail(h, "No address buffer.");
    copy_text(ip, 32, d->ip_address);
    return done(0);
}

int QEPAS_GetIPGateway(void *handle, char *gateway)
{
    COMMAND(1);
    if (gateway == NULL)
        return fail(h, "No gateway buffer.");
    copy_text(gateway, 32, d->gateway);
    return done(0);
}

int QEPAS_GetIPDNS(void *handle, char *dns)
{
    COMMAND(1);
    if (dns == NULL)
        return fail(h, "No DNS buffer.");
    copy_text(dns, 32, d->dns);
    return done(0);
}

int QEPAS_SetIPAddress(void *handle, const char *ip)
{
    unsigned v[5];
    COMMAND(1);
    if (parse_numbers(ip, v, 5) != 0 || v[4] > 32)
        return fail(h, "Invalid IP address, expected a,b,c,d,prefix.");
    snprintf(d->ip_address, sizeof d->ip_address, "%u.%u.%u.%u/%u", v[0], v[1], v[2], v[3], v[4]);
    return done(0);
}

int QEPAS_SetIPGateway(void *handle, const char *gateway)
{
    unsigned v[4];
    COMMAND(1);
    if (parse_numbers(gateway, v, 4) != 0)
        return fail(h, "Invalid gateway address, expected a,b,c,d.");
    snprintf(d->gateway, sizeof d->gateway, "%u.%u.%u.%u", v[0], v[1], v[2], v[3]);
    return done(0);
}

int QEPAS_SetIPDNS(void *handle, const char *dns)
{
    unsigned v[4];
    COMMAND(1);
    if (parse_numbers(dns, v, 4) != 0)
        return fail(h, "Invalid DNS address, expected a,b,c,d.");
    snprintf(d->dns, sizeof d->dns, "%u.%u.%u.%u", v[0], v[1], v[2], v[3]);
    return done(0);
}

int QEPAS_GetDHCPStatus(void *handle, int *dhcp)
{
    COMMAND(1);
    if (dhcp != NULL)
        *dhcp = d->dhcp;
    return done(0);
}

int QEPAS_SetDHCPStatus(void *handle, int dhcp)
{
    COMMAND(1);
    d->dhcp = dhcp != 0;
    return done(0);
}

/* ---- fault control for tests: not an entry point of the real library ---- */

/*
 * The next failCalls commands on the device with serial number sn return -1 (link lost), and
 * the next command first sleeps hangMs milliseconds. Returns the number of handles open on the
 * device, or -1 for an unknown sn.
 */
int QEPAS_SimulateFault(const char *sn, int failCalls, int hangMs)
{
    int i;
    pthread_mutex_lock(&g_lock);
    for (i = 0; g_init_count > 0 && sn != NULL && i < g_device_count; i++)
        if (strcmp(g_devices[i].sn, sn) == 0) {
            g_devices[i].fail_calls = failCalls > 0 ? failCalls : 0;
            g_devices[i].hang_ms = hangMs > 0 ? hangMs : 0;
            return done(g_devices[i].handles);
        }
    return done(-1);
}
