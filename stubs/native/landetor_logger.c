/*
 * Stand-in for the native logger library (LandetorLogger_x64.dll), not the real one.
 * Built here as a Linux shared object under the name that TaldeTo.NativeLoggerWrapper imports.
 *
 * SetLogConfig(config): config is the NUL-terminated path of the log file; it is remembered.
 * WriteLog(level, msg): appends one line "yyyy-MM-dd HH:mm:ss.fff [Level] msg" to that file.
 * Both return 0 on success and non-zero on failure. C# long is 64-bit, hence int64_t.
 */
#define _DEFAULT_SOURCE
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
static char log_path[PATH_MAX];

/* Names of LandetorLogLevel (TaldeTo/src/LandetorLog.cs). */
static const char *level_name(int level)
{
    switch (level) {
    case 0x01: return "Global";
    case 0x02: return "Trace";
    case 0x04: return "Debug";
    case 0x08: return "Fatal";
    case 0x10: return "Error";
    case 0x20: return "Warning";
    case 0x40: return "Verbose";
    case 0x80: return "Info";
    default: return "Unknown";
    }
}

int64_t SetLogConfig(const char *config)
{
    FILE *f;

    if (config == NULL || config[0] == '\0' || strlen(config) >= sizeof log_path)
        return 1;
    f = fopen(config, "a");
    if (f == NULL)
        return 2;
    fclose(f);

    pthread_mutex_lock(&log_lock);
    strcpy(log_path, config);
    pthread_mutex_unlock(&log_lock);
    return 0;
}

int64_t WriteLog(int level, const char *msg)
{
    struct timespec now;
    struct tm local;
    char stamp[32];
    FILE *f;
    int64_t result = 0;

    clock_gettime(CLOCK_REALTIME, &now);
    localtime_r(&now.tv_sec, &local);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", &local);

    pthread_mutex_lock(&log_lock);
    if (log_path[0] == '\0') {
        result = 1;
    } else if ((f = fopen(log_path, "a")) == NULL) {
        result = 2;
    } else {
        if (fprintf(f, "%s.%03ld [%s] %s\n", stamp, now.tv_nsec / 1000000L, level_name(level),
                    msg != NULL ? msg : "") < 0)
            result = 3;
        if (fclose(f) != 0)
            result = 3;
    }
    pthread_mutex_unlock(&log_lock);
    return result;
}
