/*
 * WsSdCardRecover.c - a stand-in for WsSdCardRecover.dll, part of the native memory-card
 * recovery engine, which cannot be had here.
 *
 * It only stores the settings it is given. Built as libWsSdCardRecover.dll.so, the name CoreCLR
 * on Linux probes for DllImport("WsSdCardRecover.dll"). Each exported call appends one line to
 * the log file set by WSSDREC_SetLogFilePath: "<EntryPointName> <arg>=<value> ...".
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

enum { WS_SUCCESS = 0, WS_ERROR_INVALID_PARAM = -2 };

struct recovery { int mode, fat_type, ext_type; };

#include "engine_log.h"

EXPORT void WSSDREC_SetLogFilePath(const char *path)
{
    char *copy = path ? strdup(path) : NULL;
    pthread_mutex_lock(&log_lock);
    free(log_path);
    log_path = copy;
    pthread_mutex_unlock(&log_lock);
    log_call("WSSDREC_SetLogFilePath path=%s", path ? path : "");
}

EXPORT void *WSSDREC_InitRecovery(int mode)
{
    log_call("WSSDREC_InitRecovery mode=%d", mode);
    struct recovery *r = calloc(1, sizeof *r);
    if (r) r->mode = mode;
    return r;
}

EXPORT int WSSDREC_SetFatSdCardScanType(void *h, int type)
{
    log_call("WSSDREC_SetFatSdCardScanType type=%d", type);
    struct recovery *r = h;
    if (!r) return WS_ERROR_INVALID_PARAM;
    r->fat_type = type;
    return WS_SUCCESS;
}

EXPORT int WSSDREC_SetExtSdCardScanType(void *h, int type)
{
    log_call("WSSDREC_SetExtSdCardScanType type=%d", type);
    struct recovery *r = h;
    if (!r) return WS_ERROR_INVALID_PARAM;
    r->ext_type = type;
    return WS_SUCCESS;
}

EXPORT int WSSDREC_UnInitRecovery(void *h)
{
    log_call("WSSDREC_UnInitRecovery");
    if (!h) return WS_ERROR_INVALID_PARAM;
    free(h);
    return WS_SUCCESS;
}
