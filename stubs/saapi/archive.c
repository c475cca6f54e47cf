/*
 * saapi stand-in: archives, compound data and blob files.
 *
 * Part of the plain stand-in for saapi.dll (see saapi.h); it is NOT the maker's engine.
 *
 * What it does:
 *  - SaAbsDeviceMount hands the device's bytes (read through sa_entry_read, so split images work)
 *    to libarchive (all formats except raw, all filters). When entries are found the device gets
 *    one volume (CD_DVD for ISO9660, else UNKNOWN, named by libarchive's format name) whose root
 *    directory (empty name) holds the archive's directories and files; file contents are kept in
 *    memory.
 *  - SaGetDecompressRoot does the same walk over an entry's bytes, but writes each file's contents
 *    as a stream into a compound data file and returns a blob directory tree of blob files.
 *  - Compound data is one plain file: streams are appended to it and remembered as (offset,
 *    length); reader, writer and the compound data itself are the same object.
 *
 * What it does not do: parse any file system other than what libarchive reads (no FAT, NTFS,
 * HFS+, APFS ...), decrypt (encrypted members are marked encrypted and keep whatever libarchive
 * could read, usually nothing), keep symlinks, device nodes, fifos or sockets, report progress,
 * or stream big members: each member is read whole into memory before it is stored. Trees
 * handed out are never freed, and the compound file is never closed (the C# side has no destroy
 * call for it). A NULL prog means "not cancelled".
 */
#include "saapi.h"

#include <archive.h>
#include <archive_entry.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static void *xrealloc(void *p, size_t n)
{
    p = realloc(p, n ? n : 1);
    if (!p) { fputs("saapi stand-in: out of memory\n", stderr); abort(); }
    return p;
}

/* ---------------------------------------------------------------- compound data */

struct sa_compound {
    int fd;
    pthread_mutex_t lock;
    uint64_t end;                                   /* file size = where the next stream goes */
    struct { uint64_t off, len; } *streams;         /* stream id i is streams[i - 1] */
    uint64_t count, cap;
};

SA_API void *SaCompoundDataCreate(const u16 *path)
{
    if (!path) return NULL;
    char *p = sa_utf8_from_u16(path);
    int fd = open(p, O_RDWR | O_CREAT | O_TRUNC | O_CLOEXEC, 0644);
    free(p);
    if (fd < 0) return NULL;
    sa_compound *c = sa_xcalloc(1, sizeof *c);
    c->fd = fd;
    pthread_mutex_init(&c->lock, NULL);
    return c;
}

SA_API void *SaCompounDataGetReader(void *cd) { return cd; }
SA_API void *SaCompounDataGetWriter(void *cd) { return cd; }

/* Appends len bytes as a new stream; returns its id (from 1), 0 on failure. */
static uint64_t cd_write(sa_compound *c, const uint8_t *buf, uint64_t len)
{
    uint64_t done = 0, id = 0;
    pthread_mutex_lock(&c->lock);
    while (done < len) {
        ssize_t n = pwrite(c->fd, buf + done, len - done, c->end + done);
        if (n <= 0) goto out;
        done += n;
    }
    if (c->count == c->cap) {
        c->cap = c->cap ? c->cap * 2 : 64;
        c->streams = xrealloc(c->streams, c->cap * sizeof *c->streams);
    }
    c->streams[c->count].off = c->end;
    c->streams[c->count].len = len;
    c->end += len;
    id = ++c->count;
out:
    pthread_mutex_unlock(&c->lock);
    return id;
}

SA_API uint64_t SaCompoundDataWriteStream(void *writer, const uint8_t *buf, int len)
{
    if (!writer || len < 0 || (!buf && len)) return 0;
    return cd_write(writer, buf, (uint64_t)len);
}

int sa_compound_read(sa_compound *c, uint64_t stream, uint64_t off, uint8_t *buf, int len)
{
    if (!c || !buf || len <= 0) return 0;
    pthread_mutex_lock(&c->lock);
    uint64_t soff = 0, slen = 0;
    if (stream >= 1 && stream <= c->count) { soff = c->streams[stream - 1].off; slen = c->streams[stream - 1].len; }
    pthread_mutex_unlock(&c->lock);
    if (off >= slen) return 0;
    if ((uint64_t)len > slen - off) len = (int)(slen - off);
    int done = 0;
    while (done < len) {
        ssize_t n = pread(c->fd, buf + done, len - done, soff + off + done);
        if (n <= 0) break;
        done += n;
    }
    return done;
}

SA_API int SaCompoundDataReaderRead(void *reader, uint64_t streamid, uint64_t off, uint8_t *data, int len)
{
    return sa_compound_read(reader, streamid, off, data, len);
}

/* ---------------------------------------------------------------- blob files */

SA_API void *SaBlobFileCreate(void)
{
    sa_entry *e = sa_entry_new(ET_FILE, FC_BLOB_FILE);
    e->src = SRC_BLOB;
    return e;
}

SA_API void SaBlobFileSetReader(void *blob, void *reader) { if (blob) ((sa_entry *)blob)->reader = reader; }
SA_API void SaBlobFileSetStreamId(void *blob, uint64_t id) { if (blob) ((sa_entry *)blob)->stream_id = id; }
SA_API uint64_t SaBlobFileGetStreamId(void *blob) { return blob ? ((sa_entry *)blob)->stream_id : 0; }

/* ---------------------------------------------------------------- path map */

/* Normalised path ("a/b") -> the directory or file made for it, so a path is made only once. */
typedef struct { char *key; sa_entry *e; } slot;
typedef struct { slot *s; size_t cap, n; } pmap;

static size_t phash(const char *k)
{
    size_t h = 14695981039346656037u;
    while (*k) h = (h ^ (unsigned char)*k++) * 1099511628211u;
    return h;
}

static slot *pmap_slot(pmap *m, const char *key)
{
    size_t i = phash(key) & (m->cap - 1);
    while (m->s[i].key && strcmp(m->s[i].key, key)) i = (i + 1) & (m->cap - 1);
    return &m->s[i];
}

static sa_entry *pmap_get(pmap *m, const char *key) { return m->cap ? pmap_slot(m, key)->e : NULL; }

static void pmap_put(pmap *m, const char *key, sa_entry *e)
{
    if ((m->n + 1) * 2 > m->cap) {
        pmap old = *m;
        m->cap = old.cap ? old.cap * 2 : 256;
        m->s = sa_xcalloc(m->cap, sizeof *m->s);
        for (size_t i = 0; i < old.cap; i++)
            if (old.s[i].key) *pmap_slot(m, old.s[i].key) = old.s[i];
        free(old.s);
    }
    slot *s = pmap_slot(m, key);
    if (!s->key) { s->key = strdup(key); m->n++; }
    s->e = e;
}

static void pmap_free(pmap *m)
{
    for (size_t i = 0; i < m->cap; i++) free(m->s[i].key);
    free(m->s);
}

/* "./a//b/./c/" -> "a/b/c"; leading "./" and "/", trailing "/" and empty or "." segments go. */
static char *norm_path(const char *p)
{
    char *r = sa_xcalloc(strlen(p) + 1, 1), *o = r;
    while (*p) {
        size_t n = strcspn(p, "/");
        if (n && !(n == 1 && *p == '.')) {
            if (o != r) *o++ = '/';
            memcpy(o, p, n);
            o += n;
        }
        p += n;
        if (*p) p++;
    }
    return r;
}

/* ---------------------------------------------------------------- archive walker */

typedef struct {
    sa_entry *root;
    sa_compound *cd;            /* NULL: file contents stay in memory; else written as blobs */
    int dir_cls, file_cls;
    pmap paths;
    int format;                 /* libarchive's archive_format() and name, from the first entry */
    char format_name[128];
} walker;

static sa_entry *add_child(sa_entry *parent, int type, int cls, const char *name)
{
    sa_entry *e = sa_entry_new(type, cls);
    e->name = sa_u16_from_utf8(name);
    e->volume = parent->volume;
    sa_list_add(&parent->children, e);
    return e;
}

/* For a walk that found nothing: these entries were never handed out. */
static void free_tree(sa_entry *e)
{
    for (int i = 0; i < e->children.count; i++) free_tree(e->children.items[i]);
    free(e->children.items);
    free(e->name);
    free(e->mem);
    free(e);
}

/* Makes the directories above path on demand; *name gets the last segment. */
static sa_entry *parent_dir(walker *w, char *path, const char **name)
{
    sa_entry *dir = w->root;
    char *s = path, *slash;
    while ((slash = strchr(s, '/'))) {
        *slash = 0;
        sa_entry *d = pmap_get(&w->paths, path);
        if (!d || d->type != ET_DIRECTORY) {
            d = add_child(dir, ET_DIRECTORY, w->dir_cls, s);
            pmap_put(&w->paths, path, d);
        }
        *slash = '/';
        dir = d;
        s = slash + 1;
    }
    *name = s;
    return dir;
}

static uint8_t *read_data(struct archive *a, struct archive_entry *ae, uint64_t *len)
{
    size_t cap = 65536, n = 0;
    if (archive_entry_size_is_set(ae) && archive_entry_size(ae) > 0 && archive_entry_size(ae) < (1 << 28))
        cap = (size_t)archive_entry_size(ae) + 1;
    uint8_t *b = xrealloc(NULL, cap);
    for (;;) {
        if (n == cap) b = xrealloc(b, cap *= 2);
        la_ssize_t r = archive_read_data(a, b + n, cap - n);
        if (r <= 0) break;
        n += r;
    }
    *len = n;
    return b;
}

static void add_entry(walker *w, struct archive *a, struct archive_entry *ae)
{
    const char *p = archive_entry_pathname_utf8(ae);
    if (!p) p = archive_entry_pathname(ae);
    const char *hl = archive_entry_hardlink_utf8(ae);
    if (!hl) hl = archive_entry_hardlink(ae);
    int ft = archive_entry_filetype(ae);
    bool isdir = ft == AE_IFDIR;
    if (!p || (!isdir && ft != AE_IFREG && !hl)) return;       /* symlinks, devices, fifos ... */
    char *path = norm_path(p);
    if (!*path) { free(path); return; }                         /* the archive's root itself */

    const char *name;
    sa_entry *parent = parent_dir(w, path, &name);
    sa_entry *e = pmap_get(&w->paths, path);
    if (isdir) {
        if (!e || e->type != ET_DIRECTORY)
            pmap_put(&w->paths, path, e = add_child(parent, ET_DIRECTORY, w->dir_cls, name));
    } else {
        if (!e || e->type != ET_FILE)                           /* a later member of the same path wins */
            pmap_put(&w->paths, path, e = add_child(parent, ET_FILE, w->file_cls, name));
        uint64_t n;
        uint8_t *data = read_data(a, ae, &n);
        sa_entry *target = NULL;
        if (!n && hl) {                                         /* a hard link without data of its own */
            char *t = norm_path(hl);
            target = pmap_get(&w->paths, t);
            free(t);
            if (target && target->type != ET_FILE) target = NULL;
        }
        if (target == e) { free(data); goto times; }            /* linked to itself: keep the contents */
        e->length = archive_entry_size_is_set(ae) ? (uint64_t)archive_entry_size(ae) : n;
        if (w->cd) {
            e->src = SRC_BLOB;
            e->reader = w->cd;
            if (target) { e->stream_id = target->stream_id; e->length = target->length; }
            else e->stream_id = cd_write(w->cd, data, n);
            free(data);
        } else {
            free(e->mem);
            e->src = SRC_MEMORY;
            if (target) {
                data = xrealloc(data, target->mem_len);
                memcpy(data, target->mem, target->mem_len);
                n = target->mem_len;
                e->length = target->length;
            }
            e->mem = data;
            e->mem_len = n;
        }
        if (archive_entry_is_encrypted(ae)) e->encrypted = 1;   /* ENCRYPT_YES */
    }
times:
    if (archive_entry_mtime_is_set(ae)) e->mtime = archive_entry_mtime(ae);
    e->ctime = archive_entry_birthtime_is_set(ae) ? archive_entry_birthtime(ae) : e->mtime;
    if (archive_entry_atime_is_set(ae)) e->atime = archive_entry_atime(ae);
    free(path);
}

/* libarchive reads the source entry through these. */
typedef struct { sa_entry *e; uint64_t pos, size; uint8_t *buf; } src_reader;
enum { SRC_CHUNK = 1 << 16 };

static la_ssize_t src_read(struct archive *a, void *p, const void **buf)
{
    src_reader *r = p;
    uint64_t n = sa_entry_read(r->e, r->pos, r->buf, SRC_CHUNK);
    r->pos += n;
    *buf = r->buf;
    return (la_ssize_t)n;
}

static la_int64_t src_skip(struct archive *a, void *p, la_int64_t n)
{
    src_reader *r = p;
    if (n < 0) return 0;
    if (r->size) n = r->pos >= r->size ? 0 : (uint64_t)n > r->size - r->pos ? (la_int64_t)(r->size - r->pos) : n;
    r->pos += n;
    return n;
}

static la_int64_t src_seek(struct archive *a, void *p, la_int64_t off, int whence)
{
    src_reader *r = p;
    la_int64_t base = whence == SEEK_SET ? 0 : whence == SEEK_CUR ? (la_int64_t)r->pos : (la_int64_t)r->size;
    if (base + off < 0) return ARCHIVE_FATAL;
    r->pos = base + off;
    return (la_int64_t)r->pos;
}

static bool cancelled(sa_progress *prog) { return prog && prog->cancelled; }

/* Walks src's bytes as an archive into w->root. 1: entries found, 0: none / not an archive,
 * -1: cancelled. */
static int walk(sa_entry *src, sa_progress *prog, walker *w)
{
    src_reader r = { src, 0, src->length, sa_xcalloc(SRC_CHUNK, 1) };
    struct archive *a = archive_read_new();
    struct archive_entry *ae;
    int found = 0, rc;
    archive_read_support_format_all(a);
    archive_read_support_filter_all(a);
    archive_read_set_callback_data(a, &r);
    archive_read_set_read_callback(a, src_read);
    archive_read_set_skip_callback(a, src_skip);
    if (r.size) archive_read_set_seek_callback(a, src_seek);   /* SEEK_END needs the size */
    if (archive_read_open1(a) == ARCHIVE_OK) {
        while ((rc = archive_read_next_header(a, &ae)) == ARCHIVE_OK || rc == ARCHIVE_WARN) {
            if (cancelled(prog)) { found = -1; break; }
            if (!found) {
                w->format = archive_format(a);
                snprintf(w->format_name, sizeof w->format_name, "%s",
                         archive_format_name(a) ? archive_format_name(a) : "archive");
            }
            found = 1;
            add_entry(w, a, ae);
        }
    }
    archive_read_free(a);
    pmap_free(&w->paths);
    free(r.buf);
    return found;
}

/* ---------------------------------------------------------------- exports */

SA_API bool SaAbsDeviceMount(void *device, void *prog)
{
    sa_entry *dev = device;
    if (!dev || dev->dont_parse_fs) return false;
    sa_entry *vol = sa_entry_new(ET_VOLUME, DC_UNKNOWN), *root = sa_entry_new(ET_DIRECTORY, FC_DIRECTORY);
    root->name = sa_u16_from_utf8("");
    root->volume = vol;
    walker w = { .root = root, .dir_cls = FC_DIRECTORY, .file_cls = FC_FILE };
    if (walk(dev, prog, &w) <= 0) { free_tree(root); free_tree(vol); return false; }
    if ((w.format & ARCHIVE_FORMAT_BASE_MASK) == ARCHIVE_FORMAT_ISO9660) vol->cls = DC_CD_DVD;
    vol->name = sa_u16_from_utf8(w.format_name);
    vol->length = dev->length;
    vol->src = SRC_PARENT;
    vol->device = dev;
    vol->root_dir = root;
    sa_list_add(&vol->children, root);
    sa_list_add(&dev->children, vol);
    return true;
}

SA_API void *SaGetDecompressRoot(void *entry, void *compoundData, void *prog)
{
    sa_entry *src = entry;
    if (!src || !compoundData) return NULL;
    sa_entry *root = sa_entry_new(ET_DIRECTORY, FC_BLOB_DIRECORY);
    root->name = src->name ? sa_u16dup(src->name) : sa_u16_from_utf8("");
    walker w = { .root = root, .cd = compoundData, .dir_cls = FC_BLOB_DIRECORY, .file_cls = FC_BLOB_FILE };
    if (walk(src, prog, &w) > 0) return root;
    free_tree(root);
    return NULL;
}
