/* Stand-in for ssapi.dll, the native device-management client library that SS_ApiEx
 * (src/CSharp_Wrapper.cs) wraps. It is not that library: it routes messages between the
 * connections of this one process (events, actions and their replies), copies files on this
 * machine, which holds every device's files, takes every setting of a configuration file as
 * given, and logs to stderr. No sockets, no server, no devices. Strings are UTF-16, as the
 * wrapper marshals them. */
#define _POSIX_C_SOURCE 200809L
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define E_SUCCESS 0u
#define E_ICCE_OPEN_INPUT_FAILED 0xC0E00001u
#define E_ICCE_OPEN_OUTPUT_FAILED 0xC0E00004u
#define E_ICCE_WRITE_OUTPUT_FAILED 0xC0E00005u
#define E_SSAPI_OPERATION_FAILED 0xC0E10021u
#define E_SSAPI_SEND_REQ_FAILED 0xC0E10023u
#define E_SSAPI_RCV_TIMEOUT 0xC0E10025u
#define E_SSAPI_RCV_BUFFER_TOO_SMALL 0xC0E10026u
#define E_SSAPI_CONN_NOT_OPENED 0xC0E10027u
#define E_SSAPI_OPEN_FILE_FAILED 0xC0E1002Au
#define E_SSAPI_NO_MORE_CONNECTION_ALLOWED 0xC0E1002Cu
#define E_SSAPI_MISSING_REQUIRED_PARM 0xC0E1002Eu
#define E_SSAPI_INVALID_EVENT 0xC0E1002Fu
#define E_SSAPI_INVALID_PARM 0xC0E10032u
#define CONNECT_FLAG_NON_ROUTABLE 0x2u
#define INDEFINITE_TIMEOUT 0xFFFFFFFFu
#define MAX_CONNECTIONS 32

typedef uint16_t wchar16;
enum { EVENTS, GROUPS, ALIASES, PROXIES, LISTS };
struct entry { wchar16 *name, *extra; struct entry *next; };   /* extra: a proxy's component */
struct message { wchar16 *field[5]; struct message *next; };  /* device, component, id, action, data */
struct connection {
    int handle, callback;
    uint32_t flags;
    wchar16 *component;
    struct entry *list[LISTS];
    struct message *first, *last;
};
struct request { wchar16 id[16]; wchar16 *reply; struct request *next; };   /* awaits its reply */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct connection connections[MAX_CONNECTIONS];
static struct request *requests;
static int last_handle;
static unsigned last_id;
static const wchar16 LOCALHOST[] = {'l', 'o', 'c', 'a', 'l', 'h', 'o', 's', 't', 0};
static const wchar16 NOTIFY[] = {'N', 'o', 't', 'i', 'f', 'y', 0};

static size_t len16(const wchar16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }
static int empty16(const wchar16 *s) { return !s || !*s; }

static int eq16(const wchar16 *a, const wchar16 *b)   /* null and empty are equal */
{
    for (; !empty16(a) && !empty16(b) && *a == *b; a++, b++) ;
    return empty16(a) && empty16(b);
}

static void copy16(wchar16 *to, const wchar16 *from, size_t size)   /* at most size - 1 chars, then 0 */
{
    size_t i = 0;
    for (; from && from[i] && i < size - 1; i++) to[i] = from[i];
    to[i] = 0;
}

static wchar16 *dup16(const wchar16 *s)
{
    size_t n = len16(s) + 1;
    wchar16 *d = malloc(n * sizeof *d);
    copy16(d, s, n);
    return d;
}

static size_t utf8_encode(char *out, const wchar16 *s)   /* returns the bytes; out may be NULL */
{
    size_t n = 0;
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        int k = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (out) {
            for (int i = k - 1; i > 0; i--, c >>= 6) out[n + i] = (char)(0x80 | (c & 0x3F));
            out[n] = (char)(k == 1 ? c : (0xFF00 >> k) | c);
        }
        n += k;
    }
    return n;
}

static wchar16 *utf16(const char *s, size_t size, int *length)   /* from UTF-8 */
{
    wchar16 *out = malloc((size + 1) * sizeof *out);
    int n = 0;
    for (size_t i = 0; i < size;) {
        uint32_t c = (uint8_t)s[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= 0x7Fu >> more;
        for (; more > 0 && i < size; more--) c = c << 6 | ((uint8_t)s[i++] & 0x3F);
        if (c >= 0x10000) {
            out[n++] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = (wchar16)c;
    }
    out[n] = 0;
    *length = n;
    return out;
}

static char *utf8(const wchar16 *s)
{
    size_t n = utf8_encode(NULL, s);
    char *out = malloc(n + 1);
    utf8_encode(out, s);
    out[n] = 0;
    return out;
}

/* Writes a piece of a log line, with the lock held: %S a UTF-16 string, %s, %d and %x as printf. */
static void log_line(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    for (const char *p = format; *p; p++) {
        if (*p != '%') { fputc(*p, stderr); continue; }
        switch (*++p) {
        case 'S': { char *s = utf8(va_arg(args, const wchar16 *)); fputs(s, stderr); free(s); break; }
        case 's': fputs(va_arg(args, const char *), stderr); break;
        case 'd': fprintf(stderr, "%d", va_arg(args, int)); break;
        case 'x': fprintf(stderr, "%x", va_arg(args, unsigned)); break;
        }
    }
    va_end(args);
}

static struct connection *find(int handle)
{
    for (int i = 0; handle > 0 && i < MAX_CONNECTIONS; i++)
        if (connections[i].handle == handle) return &connections[i];
    return NULL;
}

/* Every call takes the lock with enter and gives it back with leave. */
static struct connection *enter(int handle) { pthread_mutex_lock(&lock); return find(handle); }
static uint32_t leave(uint32_t rc) { pthread_mutex_unlock(&lock); return rc; }

static int holds(const struct entry *list, const wchar16 *name)
{
    for (; list; list = list->next)
        if (eq16(list->name, name)) return 1;
    return 0;
}

static int removed(struct entry **list, const wchar16 *name, const wchar16 *extra)
{
    for (; *list; list = &(*list)->next)
        if (eq16((*list)->name, name) && eq16((*list)->extra, extra)) {
            struct entry *e = *list;
            *list = e->next;
            free(e->name);
            free(e->extra);
            free(e);
            return 1;
        }
    return 0;
}

/* Adds name (and extra) to one of the connection's lists, or removes it from there. */
static uint32_t edit(int handle, int list, const wchar16 *name, const wchar16 *extra, int adding)
{
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    if (adding) {
        struct entry *e = malloc(sizeof *e);
        e->name = dup16(name);
        e->extra = dup16(extra);
        e->next = c->list[list];
        c->list[list] = e;
        return leave(E_SUCCESS);
    }
    if (removed(&c->list[list], name, extra)) return leave(E_SUCCESS);
    return leave(list == EVENTS ? E_SSAPI_INVALID_EVENT : E_SSAPI_INVALID_PARM);
}

static void queue(struct connection *to, const wchar16 *device, const wchar16 *component,
                  const wchar16 *id, const wchar16 *action, const wchar16 *data)
{
    if (!to->callback) return;
    const wchar16 *field[5] = {device, component, id, action, data};
    struct message *m = malloc(sizeof *m);
    for (int i = 0; i < 5; i++) m->field[i] = dup16(field[i]);
    m->next = NULL;
    if (to->last) to->last->next = m; else to->first = m;
    to->last = m;
    pthread_cond_broadcast(&changed);
}

static void drop_first(struct connection *c)
{
    struct message *m = c->first;
    if (!(c->first = m->next)) c->last = NULL;
    for (int i = 0; i < 5; i++) free(m->field[i]);
    free(m);
}

uint32_t SS_ConnectEX_CF(int *handle, const wchar16 *component, uint32_t timeout, const char *assets,
                         int asset_count, int start_callback, uint32_t flags)
{
    (void)timeout;   /* there is no server to wait for */
    *handle = 0;
    if (empty16(component)) return E_SSAPI_MISSING_REQUIRED_PARM;
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < MAX_CONNECTIONS && connections[i].handle) i++;
    if (i == MAX_CONNECTIONS) return leave(E_SSAPI_NO_MORE_CONNECTION_ALLOWED);
    struct connection *c = &connections[i];
    c->handle = *handle = ++last_handle;
    c->component = dup16(component);
    c->callback = start_callback;
    c->flags = flags;
    log_line("ssapi: connect %S handle %d flags 0x%x callback %s assets", component, c->handle, flags,
             start_callback ? "on" : "off");
    for (int a = 0; a < asset_count; a++) {
        const char *name = assets;
        assets += strlen(assets) + 1;
        log_line(" %s=%s", name, assets);
        assets += strlen(assets) + 1;
    }
    log_line("\n");
    return leave(E_SUCCESS);
}

uint32_t SS_Disconnect(int handle)
{
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    free(c->component);
    for (int i = 0; i < LISTS; i++)
        while (c->list[i]) removed(&c->list[i], c->list[i]->name, c->list[i]->extra);
    while (c->first) drop_first(c);
    memset(c, 0, sizeof *c);
    pthread_cond_broadcast(&changed);
    return leave(E_SUCCESS);
}

int SS_IsConnected(int handle) { return (int)leave(enter(handle) != NULL); }

uint32_t SS_WaitForData_CF(int handle, wchar16 *device, wchar16 *component, wchar16 *id,
                           wchar16 *action, wchar16 *data)
{
    static const size_t size[5] = {25, 25, 25, 80, 32768};   /* the wrapper's buffers */
    wchar16 *buffer[5] = {device, component, id, action, data};
    struct connection *c = enter(handle);
    while (c && !c->first) {
        pthread_cond_wait(&changed, &lock);
        c = find(handle);
    }
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    for (int i = 0; i < 5; i++) copy16(buffer[i], c->first->field[i], size[i]);
    drop_first(c);
    return leave(E_SUCCESS);
}

uint32_t SS_RegisterEventW(int handle, const wchar16 *event) { return edit(handle, EVENTS, event, NULL, 1); }
uint32_t SS_UnRegisterEventW(int handle, const wchar16 *event) { return edit(handle, EVENTS, event, NULL, 0); }

uint32_t SS_SetEventW(int handle, const wchar16 *event, const wchar16 *message)
{
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    for (int i = 0; i < MAX_CONNECTIONS; i++)
        if (holds(connections[i].list[EVENTS], event))
            queue(&connections[i], LOCALHOST, c->component, event, NOTIFY, message);
    return leave(E_SUCCESS);
}

uint32_t SS_LogEventW(int handle, int severity, int number, const wchar16 *function, int line,
                      int count, const wchar16 **args, const wchar16 **indicators, int system_rc)
{
    static const char *const SEVERITY[] = {"ERROR", "WARNING", "INFO", "DEBUG"};
    (void)indicators;
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    if (severity < 1 || severity > 4) return leave(E_SSAPI_INVALID_PARM);
    log_line("ssapi: log %S %s %d %S:%d rc %d", c->component, SEVERITY[severity - 1], number, function,
             line, system_rc);
    for (int i = 0; i < count; i++) log_line(" %S", args[i]);
    log_line("\n");
    return leave(E_SUCCESS);
}

uint32_t SS_SetVirtualRtWStateW(int handle, int state, const wchar16 *reason)
{
    static const char *const STATE[] = {"OFF", "ON", "BLINK"};
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    if (state < 0 || state > 2) return leave(E_SSAPI_INVALID_PARM);
    log_line("ssapi: ready-to-work %S %s %S\n", c->component, STATE[state], reason);
    return leave(E_SUCCESS);
}

uint32_t SS_Init(const uint8_t *key, int size)
{
    (void)key;
    pthread_mutex_lock(&lock);
    log_line("ssapi: init with a key of %d bytes\n", size);
    return leave(E_SUCCESS);
}

static int is_target(const struct connection *t, const wchar16 *device, const wchar16 *component)
{
    if (!t->handle || (t->flags & CONNECT_FLAG_NON_ROUTABLE)) return 0;
    if (empty16(device) || eq16(device, LOCALHOST))
        return eq16(t->component, component) || holds(t->list[ALIASES], component)
            || holds(t->list[GROUPS], component);
    for (const struct entry *p = t->list[PROXIES]; p; p = p->next)
        if (eq16(p->name, device) && (empty16(p->extra) || eq16(p->extra, component))) return 1;
    return 0;
}

/* With a message id, a reply to the request pending under it; else a request to every target. */
uint32_t SS_DoActionW(int handle, const wchar16 *device, const wchar16 *action, const wchar16 *data,
                      wchar16 *reply, int *size, const wchar16 *message_id, uint32_t timeout,
                      const wchar16 *component)
{
    struct request r = {{0}, NULL, NULL}, **p;
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    if (empty16(action)) return leave(E_SSAPI_MISSING_REQUIRED_PARM);
    if (!empty16(message_id)) {
        for (p = &requests; *p && !eq16((*p)->id, message_id); p = &(*p)->next) ;
        if (!*p) return leave(E_SSAPI_INVALID_PARM);
        if (!(*p)->reply) (*p)->reply = dup16(data);
        pthread_cond_broadcast(&changed);
        return leave(E_SUCCESS);
    }
    char digits[16];
    snprintf(digits, sizeof digits, "%u", ++last_id);
    for (int i = 0; digits[i]; i++) r.id[i] = (wchar16)digits[i];
    int targets = 0;
    for (int i = 0; i < MAX_CONNECTIONS; i++)
        if (is_target(&connections[i], device, component)) {
            queue(&connections[i], LOCALHOST, c->component, r.id, action, data);
            targets++;
        }
    if (!targets) return leave(E_SSAPI_SEND_REQ_FAILED);
    if (!reply) return leave(E_SUCCESS);

    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += timeout / 1000;
    deadline.tv_nsec += timeout % 1000 * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) { deadline.tv_sec++; deadline.tv_nsec -= 1000000000L; }
    r.next = requests;
    requests = &r;
    while (!r.reply && (timeout == INDEFINITE_TIMEOUT ? pthread_cond_wait(&changed, &lock)
                        : pthread_cond_timedwait(&changed, &lock, &deadline)) != ETIMEDOUT) ;
    for (p = &requests; *p != &r; p = &(*p)->next) ;
    *p = r.next;
    if (!r.reply) return leave(E_SSAPI_RCV_TIMEOUT);
    int n = (int)len16(r.reply);
    uint32_t rc = n > *size - 1 ? E_SSAPI_RCV_BUFFER_TOO_SMALL : E_SUCCESS;
    if (rc == E_SUCCESS) copy16(reply, r.reply, (size_t)n + 1);
    *size = rc == E_SUCCESS ? n : n + 1;
    free(r.reply);
    return leave(rc);
}

uint32_t SS_RegisterGroupW(int handle, const wchar16 *group) { return edit(handle, GROUPS, group, NULL, 1); }
uint32_t SS_UnRegisterGroupW(int handle, const wchar16 *group) { return edit(handle, GROUPS, group, NULL, 0); }
uint32_t SS_Add_AliasW(int handle, const wchar16 *alias) { return edit(handle, ALIASES, alias, NULL, 1); }
uint32_t SS_Remove_AliasW(int handle, const wchar16 *alias) { return edit(handle, ALIASES, alias, NULL, 0); }

uint32_t SS_Add_ProxyW(int handle, const wchar16 *device, const wchar16 *component)
{
    return edit(handle, PROXIES, device, component, 1);
}

uint32_t SS_Remove_ProxyW(int handle, const wchar16 *device, const wchar16 *component)
{
    return edit(handle, PROXIES, device, component, 0);
}

/* MODE_APPEND, MODE_OVERWRITE or MODE_NO_OVERWRITE; priority -1: none given. */
static uint32_t copy_file(int handle, const wchar16 *source, const wchar16 *destination,
                          const wchar16 *device, uint8_t mode, int priority, uint8_t cost,
                          int32_t time_to_live, const wchar16 *component)
{
    static const char *const MODE[] = {"ab", "wb", "wbx"};
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    if (mode > 2) return leave(E_SSAPI_INVALID_PARM);
    char *from = utf8(source), *to = utf8(destination), chunk[8192];
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, MODE[mode]) : NULL;
    uint32_t rc = !in ? E_SSAPI_OPEN_FILE_FAILED : !out ? E_SSAPI_OPERATION_FAILED : E_SUCCESS;
    for (size_t n; out && (n = fread(chunk, 1, sizeof chunk, in)) > 0;)
        if (fwrite(chunk, 1, n, out) != n) rc = E_SSAPI_OPERATION_FAILED;
    if (out && fclose(out)) rc = E_SSAPI_OPERATION_FAILED;
    if (in) fclose(in);
    free(from);
    free(to);
    log_line("ssapi: file copy %S to device %S component %S as %S cost %d", source, device, component,
             destination, cost);
    if (priority >= 0) log_line(" priority %d", priority);
    log_line(" time to live %d rc 0x%x\n", time_to_live, rc);
    return leave(rc);
}

uint32_t SS_FileCopyW(int handle, const wchar16 *source, const wchar16 *destination, const wchar16 *device,
                      uint8_t mode, uint8_t cost, int32_t time_to_live, const wchar16 *component)
{
    return copy_file(handle, source, destination, device, mode, -1, cost, time_to_live, component);
}

uint32_t SS_FileCopyEX_W(int handle, const wchar16 *source, const wchar16 *destination,
                         const wchar16 *device, uint8_t mode, uint8_t priority, uint8_t cost,
                         int32_t time_to_live, const wchar16 *component)
{
    return copy_file(handle, source, destination, device, mode, priority, cost, time_to_live, component);
}

/* Takes every setting as given: the output file and the returned data hold the input's text.
 * *returned is the runtime's malloc'ed copy of the caller's string, which it frees after the call. */
uint32_t SS_DoConfigFromFileW(int handle, const wchar16 *input, const wchar16 *output,
                              wchar16 **returned, int *returned_size, uint32_t timeout)
{
    (void)timeout;
    struct connection *c = enter(handle);
    if (!c) return leave(E_SSAPI_CONN_NOT_OPENED);
    char *from = utf8(input), *to = utf8(output), *text = NULL;
    FILE *in = fopen(from, "rb"), *out;
    size_t n = 0, got;
    uint32_t rc = E_ICCE_OPEN_INPUT_FAILED;
    if (in) {
        do {
            text = realloc(text, n + 8192);
            n += got = fread(text + n, 1, 8192, in);
        } while (got);
        fclose(in);
        rc = E_ICCE_OPEN_OUTPUT_FAILED;
        if ((out = fopen(to, "wb"))) {
            size_t written = fwrite(text, 1, n, out);
            rc = !fclose(out) && written == n ? E_SUCCESS : E_ICCE_WRITE_OUTPUT_FAILED;
        }
        if (rc == E_SUCCESS) {
            free(*returned);
            *returned = utf16(text, n, returned_size);
        }
        free(text);
    }
    free(from);
    free(to);
    return leave(rc);
}
