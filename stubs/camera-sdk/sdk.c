/* Stand-in for the camera's native SDK (sdk.dll, imported by BeldaVo/DalsanixNativeMethods.cs).
 * Each handle is one TCP session with the camera (stubs/camera/camera.py). Every call sends one
 * JSON line {"fn":"sdks_xxx","args":[...]} (the call's ints/strings in declaration order) and reads
 * one JSON line {"status":N,"result":<string or null>}. Results are malloc'ed; sdks_free_result frees. */
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAXH 64
typedef struct { int used, fd; pthread_mutex_t mu; } conn_t;
static conn_t conns[MAXH];
static pthread_mutex_t table_mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static void init_table(void) { for (int i = 0; i < MAXH; i++) pthread_mutex_init(&conns[i].mu, NULL); }

typedef struct { char *p; size_t n, cap; } buf_t;
static void put(buf_t *b, const char *s, size_t n) {
    if (b->n + n + 1 > b->cap) {
        size_t c = b->cap ? b->cap : 256;
        while (c < b->n + n + 1) c *= 2;
        b->p = realloc(b->p, c); b->cap = c;
    }
    memcpy(b->p + b->n, s, n); b->n += n; b->p[b->n] = 0;
}
static void puts_(buf_t *b, const char *s) { put(b, s, strlen(s)); }
static void put_jstr(buf_t *b, const char *s) { /* JSON string literal; bytes >= 0x80 go as UTF-8 */
    char e[8];
    if (!s) { puts_(b, "null"); return; }
    put(b, "\"", 1);
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') { e[0] = '\\'; e[1] = c; put(b, e, 2); }
        else if (c < 0x20) { snprintf(e, sizeof e, "\\u%04x", c); put(b, e, 6); }
        else put(b, (const char *)&c, 1);
    }
    put(b, "\"", 1);
}

static const char B64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
static char *base64(const unsigned char *d, size_t n) {
    char *o = malloc((n + 2) / 3 * 4 + 1), *q = o;
    for (size_t i = 0; i < n; i += 3) {
        unsigned v = d[i] << 16 | (i + 1 < n ? d[i + 1] << 8 : 0) | (i + 2 < n ? d[i + 2] : 0);
        *q++ = B64[v >> 18 & 63]; *q++ = B64[v >> 12 & 63];
        *q++ = i + 1 < n ? B64[v >> 6 & 63] : '=';
        *q++ = i + 2 < n ? B64[v & 63] : '=';
    }
    *q = 0;
    return o;
}

static int send_all(int fd, const char *p, size_t n) {
    while (n) {
        ssize_t k = send(fd, p, n, MSG_NOSIGNAL);
        if (k < 0 && errno == EINTR) continue;
        if (k <= 0) return -1;
        p += k; n -= (size_t)k;
    }
    return 0;
}
static char *recv_line(int fd) { /* one reply line, NULL if the camera dropped us */
    buf_t b = {0};
    char c[4096];
    for (;;) {
        ssize_t k = recv(fd, c, sizeof c, 0);
        if (k < 0 && errno == EINTR) continue;
        if (k <= 0) { free(b.p); return NULL; }
        char *nl = memchr(c, '\n', (size_t)k);
        put(&b, c, nl ? (size_t)(nl - c) : (size_t)k);
        if (nl) return b.p;
    }
}

static unsigned hexval(const char *p) { unsigned v = 0; sscanf(p, "%4x", &v); return v; }
static void put_utf8(buf_t *b, unsigned u) {
    char o[4]; size_t n;
    if (u < 0x80) { o[0] = u; n = 1; }
    else if (u < 0x800) { o[0] = 0xC0 | u >> 6; o[1] = 0x80 | (u & 63); n = 2; }
    else if (u < 0x10000) { o[0] = 0xE0 | u >> 12; o[1] = 0x80 | (u >> 6 & 63); o[2] = 0x80 | (u & 63); n = 3; }
    else { o[0] = 0xF0 | u >> 18; o[1] = 0x80 | (u >> 12 & 63); o[2] = 0x80 | (u >> 6 & 63); o[3] = 0x80 | (u & 63); n = 4; }
    put(b, o, n);
}
/* Parses {"status":N,"result":"..."|null}; returns status (-1 on garbage), *res = malloc'ed string or NULL. */
static int parse_reply(const char *line, char **res) {
    int status = -1;
    const char *p = strstr(line, "\"status\"");
    if (p && (p = strchr(p, ':'))) status = (int)strtol(p + 1, NULL, 10);
    *res = NULL;
    p = strstr(line, "\"result\"");
    if (!p || !(p = strchr(p, ':'))) return status;
    while (*++p == ' ') ;
    if (*p != '"') return status;
    buf_t b = {0};
    put(&b, "", 0);
    for (p++; *p && *p != '"'; p++) {
        if (*p != '\\') { put(&b, p, 1); continue; }
        switch (*++p) {
        case 'n': put(&b, "\n", 1); break;
        case 't': put(&b, "\t", 1); break;
        case 'r': put(&b, "\r", 1); break;
        case 'b': put(&b, "\b", 1); break;
        case 'f': put(&b, "\f", 1); break;
        case 'u': {
            unsigned u = hexval(p + 1); p += 4;
            if (u >= 0xD800 && u < 0xDC00 && p[1] == '\\' && p[2] == 'u') {
                unsigned lo = hexval(p + 3);
                if (lo >= 0xDC00 && lo < 0xE000) { u = 0x10000 + ((u - 0xD800) << 10) + (lo - 0xDC00); p += 6; }
            }
            put_utf8(&b, u); break;
        }
        case 0: p--; break;
        default: put(&b, p, 1);
        }
    }
    *res = b.p;
    return status;
}

static conn_t *get_conn(unsigned h) {
    pthread_once(&once, init_table);
    if (h == 0 || h > MAXH) return NULL;
    conn_t *c = &conns[h - 1];
    pthread_mutex_lock(&c->mu);
    if (!c->used) { pthread_mutex_unlock(&c->mu); return NULL; }
    return c;
}

/* One request/reply on an open fd. fmt: 'i' int, 's' string, 'S' preformatted JSON.
 * Returns the camera's status; *dead is set when the connection failed. */
static int exchange(int fd, const char *fn, const char *fmt, va_list ap, char **res, int *dead) {
    buf_t b = {0};
    puts_(&b, "{\"fn\":"); put_jstr(&b, fn); puts_(&b, ",\"args\":[");
    for (const char *f = fmt; *f; f++) {
        char n[16];
        if (f != fmt) put(&b, ",", 1);
        if (*f == 'i') { snprintf(n, sizeof n, "%d", va_arg(ap, int)); puts_(&b, n); }
        else if (*f == 'S') puts_(&b, va_arg(ap, const char *)); /* preformatted JSON string */
        else put_jstr(&b, va_arg(ap, const char *));
    }
    puts_(&b, "]}\n");
    int rc = send_all(fd, b.p, b.n);
    free(b.p);
    char *line = rc ? NULL : recv_line(fd), *r = NULL;
    if (!line) { *dead = 1; return -1; }
    rc = parse_reply(line, &r);
    free(line);
    if (res) *res = r; else free(r);
    return rc;
}

static int call(unsigned h, const char *fn, char **res, const char *fmt, ...) {
    if (res) *res = NULL;
    conn_t *c = get_conn(h);
    if (!c) return -1;
    int rc = -1, dead = 0;
    if (c->fd >= 0) {
        va_list ap; va_start(ap, fmt);
        rc = exchange(c->fd, fn, fmt, ap, res, &dead);
        va_end(ap);
        if (dead) { close(c->fd); c->fd = -1; } /* the session is gone */
    }
    pthread_mutex_unlock(&c->mu);
    return rc;
}

static int login(int fd, const char *fn, ...) {
    int dead = 0;
    va_list ap; va_start(ap, fn);
    int rc = exchange(fd, fn, "ss", ap, NULL, &dead);
    va_end(ap);
    return rc;
}

int sdks_dev_init(const char *p_obj) { (void)p_obj; pthread_once(&once, init_table); return 0; }
void sdks_dev_quit(void) {}
int sdks_free_result(void *p) { free(p); return 0; }

unsigned sdks_dev_conn(const char *ip, unsigned short port, const char *user, const char *pass, void *cb, void *obj) {
    (void)cb; (void)obj;
    pthread_once(&once, init_table);
    struct sockaddr_in a = {0};
    a.sin_family = AF_INET; a.sin_port = htons(port);
    if (!ip || inet_pton(AF_INET, ip, &a.sin_addr) != 1) return 0;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0) return 0;
    fcntl(fd, F_SETFL, O_NONBLOCK);
    int rc = connect(fd, (struct sockaddr *)&a, sizeof a);
    if (rc && errno == EINPROGRESS) {
        struct pollfd p = {fd, POLLOUT, 0};
        int err = 0; socklen_t l = sizeof err;
        rc = (poll(&p, 1, 3000) == 1 && !getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &l) && !err) ? 0 : -1;
    }
    fcntl(fd, F_SETFL, 0);
    struct timeval tv = {60, 0};
    int one = 1;
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    if (rc || login(fd, "sdks_dev_conn", user ? user : "", pass ? pass : "") != 0) { close(fd); return 0; }
    pthread_mutex_lock(&table_mu);
    for (unsigned i = 0; i < MAXH; i++) {
        conn_t *c = &conns[i];
        pthread_mutex_lock(&c->mu);
        if (!c->used) {
            c->used = 1; c->fd = fd;
            pthread_mutex_unlock(&c->mu);
            pthread_mutex_unlock(&table_mu);
            return i + 1;
        }
        pthread_mutex_unlock(&c->mu);
    }
    pthread_mutex_unlock(&table_mu);
    close(fd);
    return 0;
}

int sdks_dev_get_con_sta(unsigned h) { /* 0 while the camera keeps the session open */
    conn_t *c = get_conn(h);
    if (!c) return -1;
    char x;
    if (c->fd >= 0) {
        ssize_t k = recv(c->fd, &x, 1, MSG_PEEK | MSG_DONTWAIT);
        if (k == 0 || (k < 0 && errno != EAGAIN && errno != EWOULDBLOCK && errno != EINTR)) { close(c->fd); c->fd = -1; }
    }
    int rc = c->fd >= 0 ? 0 : 1;
    pthread_mutex_unlock(&c->mu);
    return rc;
}

void sdks_dev_conn_close(unsigned h) {
    conn_t *c = get_conn(h);
    if (!c) return;
    if (c->fd >= 0) close(c->fd);
    c->fd = -1; c->used = 0;
    pthread_mutex_unlock(&c->mu);
}

int sdks_update_ipc(unsigned h, const char *path) { /* sends [file name, base64 of the file] */
    FILE *f = path ? fopen(path, "rb") : NULL;
    struct stat st;
    if (!f) return -2;
    if (fstat(fileno(f), &st) || !S_ISREG(st.st_mode)) { fclose(f); return -2; }
    unsigned char *d = malloc((size_t)st.st_size + 1);
    size_t n = fread(d, 1, (size_t)st.st_size, f);
    fclose(f);
    char *b64 = base64(d, n);
    free(d);
    buf_t q = {0};
    put(&q, "\"", 1); puts_(&q, b64); put(&q, "\"", 1);
    free(b64);
    const char *base = strrchr(path, '/');
    int rc = call(h, "sdks_update_ipc", NULL, "sS", base ? base + 1 : path, q.p);
    free(q.p);
    return rc;
}

#define GET(name) int name(unsigned h, char **r) { return call(h, #name, r, ""); }
#define GETI(name) int name(unsigned h, int a, char **r) { return call(h, #name, r, "i", a); }
#define SET(name) int name(unsigned h, const char *s) { return call(h, #name, NULL, "s", s); }
#define SETI(name) int name(unsigned h, int a, const char *s) { return call(h, #name, NULL, "is", a, s); }
#define DO(name, ...) int name(unsigned h, __VA_ARGS__)

DO(sdks_dev_reboot, int chn) { return call(h, "sdks_dev_reboot", NULL, "i", chn); }
DO(sdks_dev_reset, int chn, int type) { return call(h, "sdks_dev_reset", NULL, "ii", chn, type); }
DO(sdks_save_sensor_param, int chn) { return call(h, "sdks_save_sensor_param", NULL, "i", chn); }
DO(sdks_dev_manual_alarmout, int chn, int id, int flag) { return call(h, "sdks_dev_manual_alarmout", NULL, "iii", chn, id, flag); }
DO(sdks_dev_get_time_zone_cap, int chn, int lang, char **r) { return call(h, "sdks_dev_get_time_zone_cap", r, "ii", chn, lang); }
DO(sdks_operator_privilege_user, int chn, const char *s, char **r) { return call(h, "sdks_operator_privilege_user", r, "is", chn, s); }
DO(sdks_get_device_log, const char *s, char **r) { return call(h, "sdks_get_device_log", r, "s", s); }
GET(sdks_dev_json_get_general_info)
SET(sdks_dev_json_set_dev_name)
GETI(sdks_get_video_param)
SET(sdks_set_video_param)
SET(sdks_modify_password_param)
GETI(sdks_dev_get_video_cap)
GETI(sdks_get_sensor_param)
SET(sdks_set_sensor_param)
GET(sdks_dev_json_get_dev_port)
SET(sdks_dev_json_set_dev_port)
GETI(sdks_dev_get_net_param)
SET(sdks_dev_set_net_param)
GET(sdks_get_dev_time_zone)
SET(sdks_set_dev_time_zone)
GET(sdks_dev_json_get_dev_time)
SET(sdks_dev_json_set_dev_time)
GET(sdks_dev_json_get_dev_ntp)
SET(sdks_dev_json_set_dev_ntp)
GETI(sdks_get_osd_param)
SETI(sdks_set_osd_param)
GET(sdks_dev_get_video_system)
SET(sdks_dev_set_video_system)
GET(sdks_dev_get_port_mapping)
SET(sdks_dev_set_port_mapping)
GET(sdks_get_ip_filter_param)
SET(sdks_set_ip_filter_param)
GETI(sdks_dev_get_ddns)
SET(sdks_dev_set_ddns)
GETI(sdks_dev_get_ddns_provider)
