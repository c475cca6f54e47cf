/*
 * Stand-in for the "mousikadoctotext.dll" native library, written for this project
 * (the original cannot be had). Implements only TextExtract as called by
 * src/Text/MousikTextExtractor.cs: reads an OOXML document (docx/xlsx/pptx, a zip file)
 * from memory with libarchive and hands back the text of word/document.xml,
 * xl/sharedStrings.xml and ppt/slides/slideN.xml (slides in numeric order): the text
 * between tags, XML entities decoded, a newline after each </w:p>, </a:p> and </si>.
 */
#include <archive.h>
#include <archive_entry.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { QTS_NO_CONTENT = -4, QTS_MEMORY_INSUFFICIENT = -2, QTS_UTF8 = 1 };

typedef void (*text_cb)(const char *data, int len);

typedef struct { char *p; size_t n, cap; } buf_t;

static int put(buf_t *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap) {
        size_t cap = b->cap ? b->cap : 256;
        while (cap < b->n + n + 1) cap *= 2;
        char *p = realloc(b->p, cap);
        if (!p) return -1;
        b->p = p; b->cap = cap;
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
    return 0;
}

static int put_utf8(buf_t *b, unsigned long c)
{
    char u[4]; size_t n;
    if (c == 0 || c > 0x10FFFF || (c >= 0xD800 && c <= 0xDFFF)) return 0;
    if (c < 0x80) { u[0] = (char)c; n = 1; }
    else if (c < 0x800) { u[0] = 0xC0 | c >> 6; u[1] = 0x80 | (c & 0x3F); n = 2; }
    else if (c < 0x10000) { u[0] = 0xE0 | c >> 12; u[1] = 0x80 | (c >> 6 & 0x3F); u[2] = 0x80 | (c & 0x3F); n = 3; }
    else { u[0] = 0xF0 | c >> 18; u[1] = 0x80 | (c >> 12 & 0x3F); u[2] = 0x80 | (c >> 6 & 0x3F); u[3] = 0x80 | (c & 0x3F); n = 4; }
    return put(b, u, n);
}

/* Appends the text of an XML document to out. */
static int xml_text(const char *x, size_t n, buf_t *out)
{
    static const struct { const char *name; char ch; } ents[] = {
        {"amp", '&'}, {"lt", '<'}, {"gt", '>'}, {"quot", '"'}, {"apos", '\''}};
    size_t i = 0;
    long depth = 0;                             /* text outside the root element is skipped */
    while (i < n) {
        if (x[i] == '<') {                      /* a tag: skip it, newline after paragraph ends */
            const char *t = x + i + 1;
            const char *e = memchr(t, '>', n - i - 1);
            size_t tl = e ? (size_t)(e - t) : n - i - 1;
            i += tl + 2;
            if (tl > 0 && t[0] == '/') depth--;
            else if (tl > 0 && t[0] != '?' && t[0] != '!' && t[tl - 1] != '/') depth++;
            if (tl > 1 && t[0] == '/') {
                size_t nl = 1;
                while (nl < tl && t[nl] != ' ' && t[nl] != '\t' && t[nl] != '\r' && t[nl] != '\n') nl++;
                if ((nl == 4 && (!memcmp(t, "/w:p", 4) || !memcmp(t, "/a:p", 4))) ||
                    (nl == 3 && !memcmp(t, "/si", 3)))
                    if (put(out, "\n", 1)) return -1;
            }
        } else if (depth <= 0) {
            i++;
        } else if (x[i] == '&') {               /* an entity reference */
            const char *s = x + i + 1;
            const char *e = memchr(s, ';', n - i - 1 < 12 ? n - i - 1 : 12);
            int done = 0;
            if (e) {
                size_t el = (size_t)(e - s);
                if (el > 1 && s[0] == '#') {
                    char num[12] = {0}, *end;
                    int hex = s[1] == 'x' || s[1] == 'X';
                    memcpy(num, s + 1 + hex, el - 1 - hex);
                    unsigned long c = strtoul(num, &end, hex ? 16 : 10);
                    if (*num && !*end) { if (put_utf8(out, c)) return -1; done = 1; }
                } else {
                    for (size_t k = 0; k < sizeof ents / sizeof *ents; k++)
                        if (strlen(ents[k].name) == el && !memcmp(s, ents[k].name, el)) {
                            if (put(out, &ents[k].ch, 1)) return -1;
                            done = 1;
                            break;
                        }
                }
            }
            if (done) i += (size_t)(e - x) - i + 1;
            else { if (put(out, "&", 1)) return -1; i++; }
        } else {                                /* plain text up to the next markup */
            size_t j = i;
            while (j < n && x[j] != '<' && x[j] != '&') j++;
            if (put(out, x + i, j - i)) return -1;
            i = j;
        }
    }
    return 0;
}

typedef struct { long key; char *text; size_t len; } part_t;

/* Sort key of a wanted zip member, or -1: document, shared strings, then slides by number. */
static long member_key(const char *name)
{
    static const char pre[] = "ppt/slides/slide";
    if (!strcmp(name, "word/document.xml")) return 0;
    if (!strcmp(name, "xl/sharedStrings.xml")) return 1;
    if (!strncmp(name, pre, sizeof pre - 1)) {
        const char *s = name + sizeof pre - 1;
        char *end;
        if (*s < '0' || *s > '9') return -1;
        long k = strtol(s, &end, 10);
        if (strcmp(end, ".xml") || k < 0 || k > 100000000L) return -1;
        return 2 + k;
    }
    return -1;
}

static int by_key(const void *a, const void *b)
{
    long x = ((const part_t *)a)->key, y = ((const part_t *)b)->key;
    return x < y ? -1 : x > y;
}

int TextExtract(const uint8_t *bytes, int size, text_cb callback)
{
    struct archive *a;
    struct archive_entry *ent;
    part_t *parts = NULL;
    size_t nparts = 0;
    buf_t out = {0};
    int rc = QTS_NO_CONTENT, oom = 0;

    if (!bytes || size <= 0 || !(a = archive_read_new())) return QTS_NO_CONTENT;
    archive_read_support_format_zip(a);
    if (archive_read_open_memory(a, bytes, (size_t)size) != ARCHIVE_OK) {
        archive_read_free(a);
        return QTS_NO_CONTENT;
    }
    while (!oom && archive_read_next_header(a, &ent) == ARCHIVE_OK) {
        const char *name = archive_entry_pathname(ent);
        long key = name ? member_key(name) : -1;
        if (key < 0) continue;
        buf_t raw = {0}, txt = {0};
        char chunk[16384];
        la_ssize_t got;
        while ((got = archive_read_data(a, chunk, sizeof chunk)) > 0)
            if (put(&raw, chunk, (size_t)got)) { oom = 1; break; }
        if (!oom && got == 0 && raw.n && xml_text(raw.p, raw.n, &txt)) oom = 1;
        free(raw.p);
        if (!oom && got == 0 && txt.n) {
            part_t *p = realloc(parts, (nparts + 1) * sizeof *parts);
            if (!p) oom = 1;
            else { parts = p; parts[nparts++] = (part_t){key, txt.p, txt.n}; txt.p = NULL; }
        }
        free(txt.p);
    }
    archive_read_free(a);

    if (nparts > 1) qsort(parts, nparts, sizeof *parts, by_key);
    for (size_t k = 0; k < nparts; k++) {
        if (!oom && put(&out, parts[k].text, parts[k].len)) oom = 1;
        free(parts[k].text);
    }
    free(parts);
    if (oom) rc = QTS_MEMORY_INSUFFICIENT;
    else if (out.n > 0 && out.n <= INT32_MAX) {
        if (callback) callback(out.p, (int)out.n);
        rc = QTS_UTF8;
    }
    free(out.p);
    return rc;
}
