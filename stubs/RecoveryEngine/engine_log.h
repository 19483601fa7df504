/*
 * engine_log.h - the call log shared by the two libraries of the stand-in for the native
 * recovery engine (which cannot be had here): each exported call appends one line,
 * "<EntryPointName> <arg>=<value> ...", to the file in log_path, when one was set.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
static char *log_path;

static void log_call(const char *fmt, ...)
{
    pthread_mutex_lock(&log_lock);
    FILE *f = log_path ? fopen(log_path, "a") : NULL;
    if (f) {
        va_list ap;
        va_start(ap, fmt);
        vfprintf(f, fmt, ap);
        va_end(ap);
        fputc('\n', f);
        fclose(f);
    }
    pthread_mutex_unlock(&log_lock);
}
