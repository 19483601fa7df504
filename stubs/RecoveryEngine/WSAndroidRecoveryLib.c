/*
 * WSAndroidRecoveryLib.c - a stand-in for WSAndroidRecoveryLib.dll, part of the native
 * memory-card recovery engine, which cannot be had here.
 *
 * It does no recovery: a "scan" walks the card's root folder, reports every file of a selected
 * type through the callback, and a "fetch" copies such a file into the scan temp folder.
 * Built as libWSAndroidRecoveryLib.dll.so, the name CoreCLR on Linux probes for
 * DllImport("WSAndroidRecoveryLib.dll"). Each exported call appends one line to
 * <log folder>/WSAndroidRecoveryLib.log: "<EntryPointName> <arg>=<value> ...".
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum { CB_FINISH = 2, CB_FILE = 3, CB_PROGRESS = 4, CB_FILEINFO = 36, CB_TRANSFER_FAIL = 37 };
enum { WS_SUCCESS = 0, WS_ERROR_UNKNOWN = -1, WS_ERROR_INVALID_PARAM = -2,
       WS_ERROR_DEVICE_NOT_FOUND = -3 };

typedef int (*ope_callback)(int type, int32_t data1, void *data2);

/* a scanned file, or a queued copy of one: id (e.g. "7.jpg") and absolute source path */
struct file_ref { char *id; char *path; };

struct engine {
    pthread_t thread;
    pthread_mutex_t lock;                   /* guards everything below */
    pthread_cond_t wake;
    int quit;
    char *serial, *temp_path;
    uint32_t file_mask;
    int fat_type, ext_type, mobile_status;
    ope_callback callback;                  /* from the last ScanSDDisk */
    char *pending_root;                     /* a requested walk not yet started */
    int pending_stop;                       /* StopScanDisk came before it started */
    int walking, walk_stop;                 /* the running walk */
    struct file_ref *files;                  /* files[i] has id number i + 1 */
    size_t nfiles, capfiles;
    struct file_ref *queue;                  /* copies not yet made: queue[qhead..nqueue) */
    size_t qhead, nqueue, capqueue;
};

/* ---- log ---- */

#include "engine_log.h"

static const char *str_or_empty(const char *s) { return s ? s : ""; }

/* printf into a new string; NULL if out of memory */
static char *str_printf(const char *fmt, ...)
{
    char *s;
    va_list ap;
    va_start(ap, fmt);
    int n = vasprintf(&s, fmt, ap);
    va_end(ap);
    return n < 0 ? NULL : s;
}

/* BSTR text is UTF-16; turn it into a new UTF-8 string (unpaired surrogates become U+FFFD). */
static char *utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0;
    while (w[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] <= 0xDFFF)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        else if (c >= 0xD800 && c <= 0xDFFF)
            c = 0xFFFD;
        if (c < 0x80) {
            *o++ = (char)c;
        } else if (c < 0x800) {
            *o++ = (char)(0xC0 | (c >> 6));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | (c >> 12));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | (c >> 18));
            *o++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = '\0';
    return out;
}

/* ---- helpers used on the engine thread ---- */

static void notify(struct engine *e, int type, int32_t data1, void *data2)
{
    pthread_mutex_lock(&e->lock);
    ope_callback cb = e->callback;
    pthread_mutex_unlock(&e->lock);
    if (cb) cb(type, data1, data2);
}

static int walk_stopped(struct engine *e)
{
    pthread_mutex_lock(&e->lock);
    int stop = e->quit || e->walk_stop;
    pthread_mutex_unlock(&e->lock);
    return stop;
}

static int quitting(struct engine *e)
{
    pthread_mutex_lock(&e->lock);
    int quit = e->quit;
    pthread_mutex_unlock(&e->lock);
    return quit;
}

/* mkdir -p */
static int make_dirs(const char *path)
{
    char *p = strdup(path);
    if (!p) return -1;
    for (char *s = p + 1; *s; s++) {
        if (*s != '/') continue;
        *s = '\0';
        if (mkdir(p, 0777) != 0 && errno != EEXIST) { free(p); return -1; }
        *s = '/';
    }
    int rc = (mkdir(p, 0777) != 0 && errno != EEXIST) ? -1 : 0;
    free(p);
    return rc;
}

/* Copy src to dst; on failure (or when the engine is quitting) remove the partial file. */
static int copy_file(struct engine *e, const char *src, const char *dst)
{
    int in = open(src, O_RDONLY);
    if (in < 0) return -1;
    int out = open(dst, O_WRONLY | O_CREAT | O_TRUNC, 0666);
    if (out < 0) { close(in); return -1; }
    char buf[65536];
    ssize_t n;
    int rc = 0;
    while ((n = read(in, buf, sizeof buf)) != 0) {
        if (n < 0 || quitting(e)) { rc = -1; break; }
        for (ssize_t done = 0; done < n; ) {
            ssize_t w = write(out, buf + done, (size_t)(n - done));
            if (w <= 0) { rc = -1; break; }
            done += w;
        }
        if (rc) break;
    }
    close(in);
    if (close(out) != 0) rc = -1;
    if (rc) unlink(dst);
    return rc;
}

/* Make the queued copies, one by one, until the queue is empty or the engine quits. */
static void process_copies(struct engine *e)
{
    for (;;) {
        pthread_mutex_lock(&e->lock);
        if (e->quit || e->qhead == e->nqueue) {
            pthread_mutex_unlock(&e->lock);
            return;
        }
        struct file_ref c = e->queue[e->qhead++];
        if (e->qhead == e->nqueue) e->qhead = e->nqueue = 0;
        char *temp = e->temp_path ? strdup(e->temp_path) : NULL;
        pthread_mutex_unlock(&e->lock);

        int rc = -1;
        if (temp && make_dirs(temp) == 0) {
            const char *dot = strrchr(c.id, '.');
            int stem = dot ? (int)(dot - c.id) : (int)strlen(c.id);
            char *dst = str_printf("%s/%.*s", temp, stem, c.id);
            if (dst) rc = copy_file(e, c.path, dst);
            free(dst);
        }
        if (!quitting(e))
            notify(e, rc == 0 ? CB_FILE : CB_TRANSFER_FAIL, (int32_t)strlen(c.id), c.id);
        free(temp);
        free(c.id);
        free(c.path);
    }
}

/* ---- the walk ---- */

static const char *const type_exts[4][14] = {
    { "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff" },
    { "mp4", "3gp", "3g2", "avi", "wmv", "m4v" },
    { "aac", "m4a", "mp3", "wma", "m4r", "m4b" },
    { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt", "rtf", "odt", "ods", "odp", "csv" },
};

/* File_Type number (1 photo .. 4 document) of a file name under the mask, or 0 if not selected. */
static int file_type_of(const char *name, uint32_t mask)
{
    const char *dot = strrchr(name, '.');
    if (!dot || !dot[1]) return 0;
    for (int t = 0; t < 4; t++) {
        if (!(mask & (1u << t))) continue;
        for (int i = 0; type_exts[t][i]; i++)
            if (strcasecmp(dot + 1, type_exts[t][i]) == 0) return t + 1;
    }
    return 0;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

struct walk { uint32_t mask; int counting; long total, done; int percent; };

static void report_file(struct engine *e, struct walk *w, const char *abs, const char *rel,
                        const char *name, int type, const struct stat *st)
{
    const char *ext = strrchr(name, '.') + 1;
    char *id = NULL, *record = NULL;
    pthread_mutex_lock(&e->lock);
    if (e->nfiles == e->capfiles) {
        size_t cap = e->capfiles ? e->capfiles * 2 : 64;
        struct file_ref *grown = realloc(e->files, cap * sizeof *grown);
        if (grown) { e->files = grown; e->capfiles = cap; }
    }
    if (e->nfiles < e->capfiles && (id = str_printf("%zu.%s", e->nfiles + 1, ext))) {
        e->files[e->nfiles].id = id;
        e->files[e->nfiles].path = strdup(abs);
        e->nfiles++;
        id = strdup(id);               /* our own copy to report, the table keeps the other */
    }
    pthread_mutex_unlock(&e->lock);

    if (id && (record = str_printf("StartTranslate_%s|%d|%lld|0|%s|%lld|%lld|100|>", id, type,
                                   (long long)st->st_size, rel, (long long)st->st_ctime,
                                   (long long)st->st_mtime))) {
        notify(e, CB_FILEINFO, (int32_t)strlen(record), record);
        free(record);
    }
    free(id);

    w->done++;
    int percent = (int)(w->done * 100 / w->total);
    if (percent != w->percent) {
        w->percent = percent;
        notify(e, CB_PROGRESS, percent, NULL);
    }
    process_copies(e);
}

/* Walk dir (abs path; rel is its path under the root, "" for the root itself). */
static void walk_dir(struct engine *e, struct walk *w, const char *dir, const char *rel)
{
    struct dirent **list;
    int n = scandir(dir, &list, NULL, by_name);
    if (n < 0) return;
    for (int i = 0; i < n; i++) {
        const char *name = list[i]->d_name;
        char *abs = NULL, *sub = NULL;
        struct stat st;
        if (strcmp(name, ".") != 0 && strcmp(name, "..") != 0 && !walk_stopped(e)
            && (abs = str_printf("%s/%s", dir, name))
            && (sub = str_printf("%s%s%s", rel, *rel ? "/" : "", name))
            && lstat(abs, &st) == 0) {
            if (S_ISDIR(st.st_mode)) {
                walk_dir(e, w, abs, sub);
            } else if (S_ISREG(st.st_mode)) {
                int type = file_type_of(name, w->mask);
                if (type && w->counting) w->total++;
                else if (type) report_file(e, w, abs, sub, name, type, &st);
            }
        }
        free(abs);
        free(sub);
        free(list[i]);
    }
    free(list);
}

static void run_walk(struct engine *e, const char *root)
{
    struct walk w = { 0 };
    pthread_mutex_lock(&e->lock);
    w.mask = e->file_mask;
    pthread_mutex_unlock(&e->lock);
    w.counting = 1;
    walk_dir(e, &w, root, "");
    w.counting = 0;
    if (w.total > 0) walk_dir(e, &w, root, "");
    if (!quitting(e)) notify(e, CB_FINISH, 0, NULL);
}

static void *engine_main(void *arg)
{
    struct engine *e = arg;
    pthread_mutex_lock(&e->lock);
    while (!e->quit) {
        if (e->pending_root) {
            char *root = e->pending_root;
            e->pending_root = NULL;
            e->walk_stop = e->pending_stop;
            e->walking = 1;
            pthread_mutex_unlock(&e->lock);
            run_walk(e, root);
            free(root);
            pthread_mutex_lock(&e->lock);
            e->walking = 0;
        } else if (e->qhead < e->nqueue) {
            pthread_mutex_unlock(&e->lock);
            process_copies(e);
            pthread_mutex_lock(&e->lock);
        } else {
            pthread_cond_wait(&e->wake, &e->lock);
        }
    }
    pthread_mutex_unlock(&e->lock);
    return NULL;
}

static void clear_queue(struct engine *e)   /* call with the lock held */
{
    for (size_t i = e->qhead; i < e->nqueue; i++) {
        free(e->queue[i].id);
        free(e->queue[i].path);
    }
    e->qhead = e->nqueue = 0;
}

static void clear_files(struct engine *e)   /* call with the lock held */
{
    for (size_t i = 0; i < e->nfiles; i++) {
        free(e->files[i].id);
        free(e->files[i].path);
    }
    e->nfiles = 0;
}

/* ---- exports ---- */

EXPORT void WsAndroidRL_SetLogFilePathW(const uint16_t *folder)
{
    char *dir = folder ? utf16_to_utf8(folder) : NULL;
    char *path = dir ? str_printf("%s/WSAndroidRecoveryLib.log", dir) : NULL;
    pthread_mutex_lock(&log_lock);
    free(log_path);
    log_path = path;
    pthread_mutex_unlock(&log_lock);
    log_call("WsAndroidRL_SetLogFilePathW folder=%s", str_or_empty(dir));
    free(dir);
}

EXPORT void *WsAndroidRL_InitRawRecovery_v2(const char *serial)
{
    log_call("WsAndroidRL_InitRawRecovery_v2 serial=%s", str_or_empty(serial));
    struct engine *e = calloc(1, sizeof *e);
    if (!e) return NULL;
    e->serial = strdup(str_or_empty(serial));
    pthread_mutex_init(&e->lock, NULL);
    pthread_cond_init(&e->wake, NULL);
    if (pthread_create(&e->thread, NULL, engine_main, e) != 0) {
        pthread_mutex_destroy(&e->lock);
        pthread_cond_destroy(&e->wake);
        free(e->serial);
        free(e);
        return NULL;
    }
    return e;
}

EXPORT void WsAndroidRL_UnInitRawRecovery_v2(void *h)
{
    log_call("WsAndroidRL_UnInitRawRecovery_v2");
    struct engine *e = h;
    if (!e) return;
    pthread_mutex_lock(&e->lock);
    e->quit = 1;
    pthread_cond_signal(&e->wake);
    pthread_mutex_unlock(&e->lock);
    pthread_join(e->thread, NULL);
    clear_queue(e);
    clear_files(e);
    free(e->queue);
    free(e->files);
    free(e->pending_root);
    free(e->serial);
    free(e->temp_path);
    pthread_mutex_destroy(&e->lock);
    pthread_cond_destroy(&e->wake);
    free(e);
}

EXPORT void WsAndroidRL_ClearScanDisk_v2(void *h)
{
    log_call("WsAndroidRL_ClearScanDisk_v2");
    struct engine *e = h;
    if (!e) return;
    pthread_mutex_lock(&e->lock);
    clear_files(e);
    pthread_mutex_unlock(&e->lock);
}

#define SETTER(name, field, arg, type)                   \
    EXPORT int name(void *h, type value)                 \
    {                                                    \
        log_call(#name " " arg "=%lld", (long long)value); \
        struct engine *e = h;                            \
        if (!e) return WS_ERROR_INVALID_PARAM;           \
        pthread_mutex_lock(&e->lock);                    \
        e->field = value;                                \
        pthread_mutex_unlock(&e->lock);                  \
        return WS_SUCCESS;                               \
    }

SETTER(WsAndroidRL_SetScanFileType_v2, file_mask, "type", uint32_t)
SETTER(WsAndroidRL_SetFatSdCardScanType_v2, fat_type, "type", int)
SETTER(WsAndroidRL_SetExtSdCardScanType_v2, ext_type, "type", int)

EXPORT void WsAndroidRL_SetMobileStatus_v2(void *h, int status)
{
    log_call("WsAndroidRL_SetMobileStatus_v2 status=%d", status);
    struct engine *e = h;
    if (!e) return;
    pthread_mutex_lock(&e->lock);
    e->mobile_status = status;
    pthread_mutex_unlock(&e->lock);
}

EXPORT int WsAndroidRL_SetScanTempPath_v2(void *h, const char *path)
{
    log_call("WsAndroidRL_SetScanTempPath_v2 path=%s", str_or_empty(path));
    struct engine *e = h;
    if (!e || !path) return WS_ERROR_INVALID_PARAM;
    char *copy = strdup(path);
    pthread_mutex_lock(&e->lock);
    free(e->temp_path);
    e->temp_path = copy;
    pthread_mutex_unlock(&e->lock);
    return WS_SUCCESS;
}

EXPORT int WsAndroidRL_ScanSDDisk_v2(void *h, const char *drive, ope_callback callback)
{
    log_call("WsAndroidRL_ScanSDDisk_v2 drive=%s", str_or_empty(drive));
    struct engine *e = h;
    if (!e) return WS_ERROR_INVALID_PARAM;
    if (!drive || !*drive) return WS_ERROR_DEVICE_NOT_FOUND;
    char *root = strdup(drive);
    if (!root) return WS_ERROR_UNKNOWN;
    size_t len = strlen(root);
    if (len > 1 && (root[len - 1] == '/' || root[len - 1] == '\\')) root[len - 1] = '\0';
    struct stat st;
    if (stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(root);
        return WS_ERROR_DEVICE_NOT_FOUND;
    }
    pthread_mutex_lock(&e->lock);
    e->callback = callback;
    if (e->walking) e->walk_stop = 1;  /* a new walk replaces the running one */
    free(e->pending_root);             /* ... and one that has not started yet */
    e->pending_root = root;
    e->pending_stop = 0;
    pthread_cond_signal(&e->wake);
    pthread_mutex_unlock(&e->lock);
    return WS_SUCCESS;
}

EXPORT int WsAndroidRL_StopScanDisk_v2(void *h)
{
    log_call("WsAndroidRL_StopScanDisk_v2");
    struct engine *e = h;
    if (!e) return WS_ERROR_INVALID_PARAM;
    pthread_mutex_lock(&e->lock);
    if (e->walking) e->walk_stop = 1;
    if (e->pending_root) e->pending_stop = 1;
    pthread_mutex_unlock(&e->lock);
    return WS_SUCCESS;
}

EXPORT void WsAndroidRL_ClearTransferQueue_v2(void *h)
{
    log_call("WsAndroidRL_ClearTransferQueue_v2");
    struct engine *e = h;
    if (!e) return;
    pthread_mutex_lock(&e->lock);
    clear_queue(e);
    pthread_mutex_unlock(&e->lock);
}

EXPORT int WsAndroidRL_GetFileByFileID_v2(void *h, const char *id)
{
    log_call("WsAndroidRL_GetFileByFileID_v2 id=%s", str_or_empty(id));
    struct engine *e = h;
    if (!e || !id) return WS_ERROR_INVALID_PARAM;
    int rc = WS_ERROR_INVALID_PARAM;
    char *end;
    unsigned long n = strtoul(id, &end, 10);   /* ids are "<n>.<ext>", files[n - 1] */
    pthread_mutex_lock(&e->lock);
    if (end != id && n >= 1 && n <= e->nfiles && strcmp(e->files[n - 1].id, id) == 0) {
        if (e->nqueue == e->capqueue) {
            size_t cap = e->capqueue ? e->capqueue * 2 : 64;
            struct file_ref *grown = realloc(e->queue, cap * sizeof *grown);
            if (grown) { e->queue = grown; e->capqueue = cap; }
        }
        if (e->nqueue < e->capqueue) {
            e->queue[e->nqueue].id = strdup(id);
            e->queue[e->nqueue].path = strdup(e->files[n - 1].path);
            e->nqueue++;
            pthread_cond_signal(&e->wake);
            rc = WS_SUCCESS;
        } else {
            rc = WS_ERROR_UNKNOWN;
        }
    }
    pthread_mutex_unlock(&e->lock);
    return rc;
}
