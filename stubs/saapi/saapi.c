/*
 * saapi stand-in: entries, devices, device infos, locations, records, progress and the plain
 * parts of volume groups, shadow volumes and the VM simulation.
 *
 * This is NOT the maker's saapi.dll engine, which cannot be had. It is a plain C stand-in written
 * from the C# callers (src/Native/SafeLogical.cs, src/ShadowVolume.cs, src/SafeVmSimulation.cs).
 *
 * What it does: keeps every object and field the C# side sets and hands them back; numbers
 * entries from a global counter starting at 1; reads a device's image files for real (split
 * images are read in order as one run of bytes), a volume through its device, in-memory file
 * contents, memory data and blob streams (through archive.c); writes an entry's bytes to a file;
 * finds BitLocker's "-FVE-FS-" signature and an LVM2 physical-volume label.
 *
 * What it does not do: parse partition tables or file systems (archive and ISO9660 mounting is
 * in archive.c), decrypt anything (TrueCrypt, FileVault, APFS: always "not encrypted"), assemble
 * LVM logical volumes (SaVolumeGroupMount fails), open shadow copies (there are none) or run a
 * virtual machine (the simulation reports UNINSTALL).
 *
 * Ownership: a string passed in is copied; a string returned stays owned by its object. Lists
 * from SaEntryGetChildList and SaFsRootGetDevices are new and freed with SaEntryListDestroy.
 * Every function accepts a NULL handle and then does nothing and returns 0, NULL, false or -1
 * for an ID. Nothing here is thread-safe except the ID counter.
 */
#define _FILE_OFFSET_BITS 64
#include "saapi.h"

#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define SECTOR 512

struct sa_location { uint64_t begin, end; };
struct sa_prop { int key; uint64_t val; };

struct sa_device_info {
    u16 *path, *name, *manufacturer, *desc, *serial;
    sa_list images;             /* of u16*, read in order by sa_entry_read */
    bool splited, ignore_fs, from_local_fs;
    uint32_t bytes_per_sector;
    uint64_t size, sectors, begin, end;
    int media_type, partition_type;
};

typedef struct sa_case_info {
    u16 *name, *no, *type, *examiner, *object;
    void *devs;
} sa_case_info;

enum { SIM_UNINSTALL = 1 };    /* SimulationStatus.UNINSTALL */

/* ---- helpers shared with archive.c ---- */

void *sa_xcalloc(size_t n, size_t size)
{
    void *p = calloc(n ? n : 1, size ? size : 1);
    if (!p) { fputs("saapi stand-in: out of memory\n", stderr); abort(); }
    return p;
}

void sa_list_add(sa_list *l, void *item)
{
    if (l->count == l->cap) {
        int cap = l->cap ? l->cap * 2 : 8;
        void **items = realloc(l->items, (size_t)cap * sizeof *items);
        if (!items) { fputs("saapi stand-in: out of memory\n", stderr); abort(); }
        l->items = items;
        l->cap = cap;
    }
    l->items[l->count++] = item;
}

static size_t u16len(const u16 *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

u16 *sa_u16dup(const u16 *s)
{
    if (!s) return NULL;
    size_t n = u16len(s) + 1;
    u16 *d = sa_xcalloc(n, sizeof *d);
    memcpy(d, s, n * sizeof *d);
    return d;
}

/* UTF-8 to UTF-16; code points above U+FFFF become surrogate pairs, bad bytes U+FFFD. */
u16 *sa_u16_from_utf8(const char *s)
{
    if (!s) return NULL;
    const unsigned char *p = (const unsigned char *)s;
    u16 *d = sa_xcalloc(strlen(s) + 1, sizeof *d), *o = d;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 && c < 0xF8 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : c >= 0x80 ? -1 : 0;
        if (more < 0 || c >= 0xF8) { *o++ = 0xFFFD; continue; }
        if (more) c &= 0x3F >> more;
        for (; more > 0; more--) {
            if ((*p & 0xC0) != 0x80) { c = 0xFFFD; break; }
            c = c << 6 | (*p++ & 0x3F);
        }
        if (c > 0x10FFFF || (c >= 0xD800 && c < 0xE000)) c = 0xFFFD;
        if (c >= 0x10000) {
            c -= 0x10000;
            *o++ = (u16)(0xD800 | c >> 10);
            *o++ = (u16)(0xDC00 | (c & 0x3FF));
        } else {
            *o++ = (u16)c;
        }
    }
    return d;
}

/* UTF-16 to UTF-8 (malloc'd) for file paths. */
char *sa_utf8_from_u16(const u16 *s)
{
    if (!s) return NULL;
    char *d = sa_xcalloc(u16len(s) * 3 + 1, 1), *o = d;
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = (char)(0xC0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) {
            *o++ = (char)(0xE0 | c >> 12); *o++ = (char)(0x80 | (c >> 6 & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | c >> 18); *o++ = (char)(0x80 | (c >> 12 & 0x3F));
            *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    return d;
}

static void set_str(u16 **field, const u16 *s)
{
    free(*field);
    *field = sa_u16dup(s);
}

static int next_id = 1;

sa_entry *sa_entry_new(int type, int cls)
{
    sa_entry *e = sa_xcalloc(1, sizeof *e);
    e->type = type;
    e->cls = cls;
    e->id = __atomic_fetch_add(&next_id, 1, __ATOMIC_RELAXED);
    return e;
}

/* archive.c provides the real one; this keeps saapi.c linkable alone. */
__attribute__((weak)) int sa_compound_read(sa_compound *reader, uint64_t stream, uint64_t off,
                                           uint8_t *buf, int len)
{
    (void)reader; (void)stream; (void)off; (void)buf; (void)len;
    return 0;
}

static int open_image(const u16 *path)
{
    char *p = sa_utf8_from_u16(path);
    int fd = p ? open(p, O_RDONLY) : -1;
    free(p);
    return fd;
}

/* The image files one after another as one run of bytes. */
static uint64_t read_images(sa_device_info *di, uint64_t off, uint8_t *buf, uint64_t len)
{
    uint64_t done = 0;
    for (int i = 0; di && i < di->images.count && done < len; i++) {
        int fd = open_image(di->images.items[i]);
        struct stat st;
        if (fd < 0) continue;
        if (fstat(fd, &st) == 0) {
            uint64_t size = (uint64_t)st.st_size;
            if (off >= size) {
                off -= size;
            } else {
                while (done < len && off < size) {
                    uint64_t want = len - done;
                    if (want > size - off) want = size - off;
                    if (want > (1u << 30)) want = 1u << 30;
                    ssize_t n = pread(fd, buf + done, (size_t)want, (off_t)off);
                    if (n <= 0) { close(fd); return done; }   /* shorter than it said */
                    done += (uint64_t)n;
                    off += (uint64_t)n;
                }
                off = 0;
            }
        }
        close(fd);
    }
    return done;
}

uint64_t sa_entry_read(sa_entry *e, uint64_t off, uint8_t *buf, uint64_t len)
{
    if (!e || !buf) return 0;
    switch (e->src) {
    case SRC_IMAGES:
        return read_images(e->info, off, buf, len);
    case SRC_PARENT:
        return e->device && e->device != e ? sa_entry_read(e->device, off, buf, len) : 0;
    case SRC_MEMORY:
        if (off >= e->mem_len) return 0;
        if (len > e->mem_len - off) len = e->mem_len - off;
        memcpy(buf, e->mem + off, (size_t)len);
        return len;
    case SRC_BLOB: {
        uint64_t done = 0;
        while (done < len) {
            int want = len - done > (1u << 30) ? 1 << 30 : (int)(len - done);
            int n = sa_compound_read(e->reader, e->stream_id, off + done, buf + done, want);
            if (n <= 0) break;
            done += (uint64_t)n;
            if (n < want) break;
        }
        return done;
    }
    }
    return 0;
}

/* ---- entries ---- */

SA_API int SaEntryGetID(sa_entry *e) { return e ? e->id : -1; }
SA_API void SaEntrySetID(sa_entry *e, int id) { if (e) e->id = id; }
SA_API int SaEntryGetType(sa_entry *e) { return e ? e->type : 0; }
SA_API u16 *SaEntryGetName(sa_entry *e) { return e ? e->name : NULL; }
SA_API void SaEntrySetName(sa_entry *e, const u16 *name) { if (e) set_str(&e->name, name); }
SA_API uint64_t SaEntryGetItemLength(sa_entry *e) { return e ? e->length : 0; }
SA_API void SaEntrySetItemLength(sa_entry *e, uint64_t len) { if (e) e->length = len; }

SA_API uint64_t SaEntryGetItemPhysicalLength(sa_entry *e)
{
    if (!e) return 0;
    if (e->type == ET_FILE) return (e->length + SECTOR - 1) / SECTOR * SECTOR;
    return e->length;
}

SA_API int SaEntrySetCheckState(sa_entry *e, int state)
{
    if (!e) return 0;
    e->check_state = state;
    return state;
}

SA_API bool SaEntryIsDeleted(sa_entry *e) { return e && e->deleted; }
SA_API void SaEntrySetDeleted(sa_entry *e, bool v) { if (e) e->deleted = v; }
SA_API uint32_t SaEntryGetAttribute2(sa_entry *e) { return e ? e->attr2 : 0; }
SA_API void SaEntrySetAttribute2(sa_entry *e, uint32_t v) { if (e) e->attr2 = v; }

SA_API uint64_t SaEntryRead(sa_entry *e, uint64_t off, uint8_t *buf, uint64_t len)
{
    return sa_entry_read(e, off, buf, len);
}

/* Frees the entry and what it owns; not its children, device info, volume or source entries. */
SA_API void *SaEntryDestroy(sa_entry *e)
{
    if (!e) return NULL;
    free(e->name); free(e->possible_ext); free(e->ext); free(e->description); free(e->password);
    free(e->children.items); free(e->mem); free(e->loc); free(e->props); free(e->class_code);
    free(e->uuid);
    free(e);
    return NULL;
}

/* ---- children and entry lists ---- */

SA_API void SaEntryAddChild(sa_entry *e, sa_entry *child)
{
    if (e && child) sa_list_add(&e->children, child);   /* no duplicate check, on purpose */
}

SA_API void SaEntryRemoveChild(sa_entry *e, sa_entry *child)
{
    if (!e) return;
    int n = 0;
    for (int i = 0; i < e->children.count; i++)
        if (e->children.items[i] != child) e->children.items[n++] = e->children.items[i];
    e->children.count = n;
}

/* Direct children only; isRecursive (a 4-byte BOOL) is not honoured, the C# side passes false. */
SA_API sa_list *SaEntryGetChildList(sa_entry *e, int isRecursive)
{
    (void)isRecursive;
    if (!e) return NULL;
    sa_list *l = sa_xcalloc(1, sizeof *l);
    for (int i = 0; i < e->children.count; i++) sa_list_add(l, e->children.items[i]);
    return l;
}

SA_API int SaEntryListCount(sa_list *l) { return l ? l->count : 0; }

SA_API sa_entry *SaEntryListAt(sa_list *l, int i)
{
    return l && i >= 0 && i < l->count ? l->items[i] : NULL;
}

SA_API void SaEntryListDestroy(sa_list *l)
{
    if (!l) return;
    free(l->items);
    free(l);
}

/* ---- file items ---- */

SA_API int SaFileItemGetClassType(sa_entry *e) { return e ? e->cls : 0; }

SA_API sa_entry *SaFileItemCreateByClassType(int cls)
{
    bool dir = cls == FC_DIRECTORY || cls == FC_FATDIRECTORY || cls == FC_NTFSDIRECTORY ||
               cls == FC_LOCAL_DIRECTORY || cls == FC_UFS_DIRECTORY ||
               cls == FC_APFS_VOLUMN_DIRECTORY || cls == FC_BLOB_DIRECORY;
    return sa_entry_new(dir ? ET_DIRECTORY : ET_FILE, cls);
}

SA_API void SaFileItemSetVolume(sa_entry *e, sa_entry *vol) { if (e) e->volume = vol; }
SA_API void SaFileItemSetOverWriten(sa_entry *e, bool v) { if (e) e->overwritten = v; }

#define INT_FIELD(Get, Set, f) \
    SA_API int Get(sa_entry *e) { return e ? e->f : 0; } \
    SA_API void Set(sa_entry *e, int v) { if (e) e->f = v; }
INT_FIELD(SaFileItemGetIntegrityState, SaFileItemSetIntegrityState, integrity)
INT_FIELD(SaFileItemGetEncryptedState, SaFileItemSetEncryptedState, encrypted)
INT_FIELD(SaFileItemGetDamageState, SaFileItemSetDamageState, damage)
INT_FIELD(SaFileItemGetMalwareState, SaFileItemSetMalwareState, malware)
INT_FIELD(SaFileItemGetPornographyState, SaFileItemSetPornographyState, porn)

#define BOOL_FIELD(Get, Set, f) \
    SA_API bool Get(sa_entry *e) { return e && e->f; } \
    SA_API void Set(sa_entry *e, bool v) { if (e) e->f = v; }
BOOL_FIELD(SaFileItemIsSparse, SaFileItemSetSparse, sparse)
BOOL_FIELD(SaFileItemIsCompressed, SaFileItemSetCompressed, compressed)
BOOL_FIELD(SaFileItemIsPrintSpoolDir, SaFileItemSetPrintSpoolDir, print_spool)
BOOL_FIELD(SaFileItemIsLostDir, SaFileItemSetLostDir, lost)
BOOL_FIELD(SaFileItemIsFolderRecoverDir, SaFileItemSetFolderRecoverDir, folder_recover)
BOOL_FIELD(SaFileItemIsSignRecorverDir, SaFileItemSetSignRecorverDir, sign_recover)
BOOL_FIELD(SaFileItemIsCompoundDocDir, SaFileItemSetCompoundDocDir, compound_doc)
BOOL_FIELD(SaFileItemIsSysMetafile, SaFileItemSetSysMetafile, sys_meta)
BOOL_FIELD(SaFileItemIsCustomMetafile, SaFileItemSetCustomMetafile, custom_meta)
BOOL_FIELD(SaFileItemIsEFS, SaFileItemSetEFS, efs)
BOOL_FIELD(SaRecordIsFolder, SaRecordSetFolder, record_folder)

#define STR_FIELD(Get, Set, f) \
    SA_API u16 *Get(sa_entry *e) { return e ? e->f : NULL; } \
    SA_API void Set(sa_entry *e, const u16 *s) { if (e) set_str(&e->f, s); }
STR_FIELD(SaFileItemGetPossibleExtName, SaFileItemSetPossibleExtName, possible_ext)
STR_FIELD(SaFileItemGetDescription, SaFileItemSetDescription, description)
STR_FIELD(SaFileItemGetPassword, SaFileItemSetPassword, password)
STR_FIELD(SaRecordGetClassTypeCode, SaRecordSetClassTypeCode, class_code)

#define U64_FIELD(Get, Set, f) \
    SA_API uint64_t Get(sa_entry *e) { return e ? e->f : 0; } \
    SA_API void Set(sa_entry *e, uint64_t v) { if (e) e->f = v; }
U64_FIELD(SaFileItemGetFileID, SaFileItemSetFileID, file_id)
U64_FIELD(SaFileItemGetParentFileID, SaFileItemSetParentFileID, parent_file_id)
U64_FIELD(SaRecordGetPosInSrc, SaRecordSetPosInSrc, pos_in_src)
U64_FIELD(SaRecordGetSizeInSrc, SaRecordSetSizeInSrc, size_in_src)

/* Times are seconds since 1970; the getters return ulong, the setters take long. */
SA_API uint64_t SaFileItemGetCreateTime(sa_entry *e) { return e ? (uint64_t)e->ctime : 0; }
SA_API void SaFileItemSetCreateTime(sa_entry *e, int64_t v) { if (e) e->ctime = v; }
SA_API uint64_t SaFileItemGetModifyTime(sa_entry *e) { return e ? (uint64_t)e->mtime : 0; }
SA_API uint64_t SaFileItemSetModifyTime(sa_entry *e, int64_t v)
{
    if (!e) return 0;
    e->mtime = v;
    return (uint64_t)v;
}
SA_API uint64_t SaFileItemGetAccessTime(sa_entry *e) { return e ? (uint64_t)e->atime : 0; }
SA_API uint64_t SaFileItemSetAccessTime(sa_entry *e, int64_t v)
{
    if (!e) return 0;
    e->atime = v;
    return (uint64_t)v;
}

/* The name after its last '.', lower-cased (ASCII letters); NULL when there is none. */
SA_API u16 *SaFileItemGetExtName(sa_entry *e)
{
    if (!e || !e->name) return NULL;
    const u16 *dot = NULL;
    for (const u16 *p = e->name; *p; p++)
        if (*p == '.') dot = p;
    if (!dot || !dot[1]) return NULL;
    set_str(&e->ext, dot + 1);
    for (u16 *p = e->ext; *p; p++)
        if (*p >= 'A' && *p <= 'Z') *p += 'a' - 'A';
    return e->ext;
}

SA_API bool SaFileIsUnallocatedClusters(sa_entry *e) { (void)e; return false; }

/* Writes the entry's bytes to path (UTF-16). */
SA_API void SaFileItemExportTempFile(sa_entry *e, const u16 *path)
{
    if (!e || !path) return;
    char *p = sa_utf8_from_u16(path);
    FILE *f = fopen(p, "wb");
    free(p);
    if (!f) return;
    uint8_t *buf = sa_xcalloc(1, 1 << 20);
    uint64_t off = 0, n;
    while ((n = sa_entry_read(e, off, buf, 1 << 20)) > 0) {
        if (fwrite(buf, 1, (size_t)n, f) != n) break;
        off += n;
    }
    free(buf);
    fclose(f);
}

/* ---- APFS volume directory properties ---- */

SA_API void SaEntryGetUnlockKey32(sa_entry *e, uint8_t *out) { if (e && out) memcpy(out, e->key32, 32); }
SA_API void SaEntrySetUnlockKey32(sa_entry *e, const uint8_t *key) { if (e && key) memcpy(e->key32, key, 32); }

SA_API bool SaEntryGetUInt64Prop(sa_entry *e, int key, uint64_t *val)
{
    for (int i = 0; e && val && i < e->nprops; i++)
        if (e->props[i].key == key) { *val = e->props[i].val; return true; }
    return false;
}

SA_API bool SaEntrySetUInt64Prop(sa_entry *e, int key, uint64_t val)
{
    if (!e) return false;
    for (int i = 0; i < e->nprops; i++)
        if (e->props[i].key == key) { e->props[i].val = val; return true; }
    struct sa_prop *p = realloc(e->props, (size_t)(e->nprops + 1) * sizeof *p);
    if (!p) return false;
    e->props = p;
    p[e->nprops++] = (struct sa_prop){ key, val };
    return true;
}

/* ---- FS root ---- */

SA_API sa_entry *SaFsRootCreate(void) { return sa_entry_new(ET_FSROOT, 0); }
SA_API void SaFsRootAddDevice(sa_entry *root, sa_entry *dev) { SaEntryAddChild(root, dev); }

/* The devices added, each once (SaEntryAddChild may have linked one again). */
SA_API sa_list *SaFsRootGetDevices(sa_entry *root)
{
    if (!root) return NULL;
    sa_list *l = sa_xcalloc(1, sizeof *l);
    for (int i = 0; i < root->children.count; i++) {
        int j = 0;
        while (j < l->count && l->items[j] != root->children.items[i]) j++;
        if (j == l->count) sa_list_add(l, root->children.items[i]);
    }
    return l;
}

/* ---- devices ---- */

SA_API sa_entry *SaDeviceCreateByImageFiles(const u16 **images, int count, int partitionType,
                                            const u16 *name, int dontParseFs)
{
    sa_entry *e = sa_entry_new(ET_DEVICE, DC_DEVICE);
    sa_device_info *di = sa_xcalloc(1, sizeof *di);
    uint64_t size = 0;
    for (int i = 0; images && i < count; i++) {
        if (!images[i]) continue;
        sa_list_add(&di->images, sa_u16dup(images[i]));
        char *p = sa_utf8_from_u16(images[i]);
        struct stat st;
        if (stat(p, &st) == 0) size += (uint64_t)st.st_size;
        free(p);
    }
    di->path = di->images.count ? sa_u16dup(di->images.items[0]) : NULL;
    di->splited = di->images.count > 1;
    di->name = sa_u16dup(name);
    di->size = size;
    di->bytes_per_sector = SECTOR;
    di->sectors = size / SECTOR;
    di->end = di->sectors ? di->sectors - 1 : 0;
    di->partition_type = partitionType;
    e->name = sa_u16dup(name);
    e->length = size;
    e->info = di;
    e->src = SRC_IMAGES;
    e->dont_parse_fs = dontParseFs != 0;
    return e;
}

/* True when the device has image files and every one opens for reading. */
SA_API bool SaDeviceOpen(sa_entry *e)
{
    if (!e || !e->info || e->info->images.count == 0) return false;
    for (int i = 0; i < e->info->images.count; i++) {
        int fd = open_image(e->info->images.items[i]);
        if (fd < 0) return false;
        close(fd);
    }
    return true;
}

SA_API int SaAbsDeviceGetClass(sa_entry *e) { return e ? e->cls : 0; }
SA_API sa_device_info *SaAbsDeviceGetDeviceInfo(sa_entry *e) { return e ? e->info : NULL; }
/* The old info is not freed: a C# wrapper may still hold it. */
SA_API void SaAbsDeviceSetDeviceInfo(sa_entry *e, sa_device_info *di) { if (e) e->info = di; }
SA_API void SaAbsDeviceSetMedia(sa_entry *e, void *media) { if (e) e->media = media; }
SA_API uint16_t SaVolumeGetBytesPerSector(sa_entry *e) { return e ? SECTOR : 0; }

/* Makes dir the volume's root directory, and its child when it is not one yet. */
SA_API void SaVolumeSetRootDirectory(sa_entry *vol, sa_entry *dir)
{
    if (!vol) return;
    vol->root_dir = dir;
    if (!dir) return;
    for (int i = 0; i < vol->children.count; i++)
        if (vol->children.items[i] == dir) return;
    sa_list_add(&vol->children, dir);
}

/* ---- device info ---- */

SA_API sa_device_info *SaDeviceInfo2Create(void)
{
    sa_device_info *di = sa_xcalloc(1, sizeof *di);
    di->bytes_per_sector = SECTOR;
    return di;
}

#define DI_FIELD(T, Get, Set, f) \
    SA_API T Get(sa_device_info *d) { return d ? d->f : 0; } \
    SA_API void Set(sa_device_info *d, T v) { if (d) d->f = v; }
DI_FIELD(bool, SaDeviceInfo2IsSplited, SaDeviceInfo2SetIsSplited, splited)
DI_FIELD(bool, SaDeviceInfo2GetIsIngoreFs, SaDeviceInfo2SetIsIngoreFs, ignore_fs)
DI_FIELD(bool, SaDeviceInfo2IsFromLocalFs, SaDeviceInfo2SetIsFromLocalFs, from_local_fs)
DI_FIELD(uint32_t, SaDeviceInfo2GetBytesPerSector, SaDeviceInfo2SetBytesPerSector, bytes_per_sector)
DI_FIELD(uint64_t, SaDeviceInfo2GetDeviceSize, SaDeviceInfo2SetDeviceSize, size)
DI_FIELD(uint64_t, SaDeviceInfo2GetSectorCount, SaDeviceInfo2SetSectorCount, sectors)
DI_FIELD(uint64_t, SaDeviceInfo2GetBeginSector, SaDeviceInfo2SetBeginSector, begin)
DI_FIELD(uint64_t, SaDeviceInfo2GetEndSector, SaDeviceInfo2SetEndSector, end)
DI_FIELD(int, SaDeviceInfo2GetMediaType, SaDeviceInfo2SetMediaType, media_type)
DI_FIELD(int, SaDeviceInfo2GetPartitionType, SaDeviceInfo2SetPartitionType, partition_type)

#define DI_STR(Get, Set, f) \
    SA_API u16 *Get(sa_device_info *d) { return d ? d->f : NULL; } \
    SA_API void Set(sa_device_info *d, const u16 *s) { if (d) set_str(&d->f, s); }
DI_STR(SaDeviceInfo2GetDevicePath, SaDeviceInfo2SetDevicePath, path)
DI_STR(SaDeviceInfo2GetDeviceName, SaDeviceInfo2SetDeviceName, name)
DI_STR(SaDeviceInfo2GetManufacturer, SaDeviceInfo2SetManufacturer, manufacturer)
DI_STR(SaDeviceInfo2GetDesc, SaDeviceInfo2SetDesc, desc)
DI_STR(SaDeviceInfo2GetDeviceSerialNumber, SaDeviceInfo2SetDeviceSerialNumber, serial)

/* The info's own list of image paths: not a copy. */
SA_API sa_list *SaDeviceInfo2GetImages(sa_device_info *d) { return d ? &d->images : NULL; }
SA_API int U16StrListCount(sa_list *l) { return l ? l->count : 0; }
SA_API u16 *U16StrListAt(sa_list *l, int i) { return l && i >= 0 && i < l->count ? l->items[i] : NULL; }

/* ---- encryption signatures ---- */

SA_API int SaBDEIsEncrypted(sa_entry *e)
{
    uint8_t b[11];
    return e && sa_entry_read(e, 0, b, sizeof b) == sizeof b && memcmp(b + 3, "-FVE-FS-", 8) == 0;
}

/* The stand-in parses none of these formats. */
SA_API int SaTrueCryptIsEncrypted(sa_entry *e) { (void)e; return 0; }
SA_API int SaFVDEIsEncrypted(sa_entry *e) { (void)e; return 0; }
SA_API int SaApfsVolumeIsEncrypted(sa_entry *e) { (void)e; return 0; }

/* ---- memory data ---- */

SA_API void *SaMemoryDataSet(sa_entry *e, const uint8_t *bytes, int len)
{
    if (!e) return NULL;
    free(e->mem);
    e->mem = NULL;
    e->mem_len = 0;
    if (bytes && len > 0) {
        e->mem = sa_xcalloc(1, (size_t)len);
        memcpy(e->mem, bytes, (size_t)len);
        e->mem_len = (uint64_t)len;
    }
    e->length = e->mem_len;
    e->src = SRC_MEMORY;
    return e;
}

SA_API sa_entry *SaMemoryDataCreate(const uint8_t *bytes, int len)
{
    sa_entry *e = sa_entry_new(ET_MEMORY_DATA, 0);
    SaMemoryDataSet(e, bytes, len);
    return e;
}

/* ---- entry locations ---- */

/* One per entry; a device or volume spans sectors 0 to length/512 - 1, others 0 and 0. */
SA_API struct sa_location *SaDiskEntryGetEntryLocation(sa_entry *e)
{
    if (!e) return NULL;
    if (!e->loc) {
        e->loc = sa_xcalloc(1, sizeof *e->loc);
        if ((e->type == ET_DEVICE || e->type == ET_VOLUME) && e->length >= SECTOR)
            e->loc->end = e->length / SECTOR - 1;
    }
    return e->loc;
}

SA_API uint64_t SaEntryLocationGetBeginSector(struct sa_location *l) { return l ? l->begin : 0; }
SA_API uint64_t SaEntryLocationGetEndSector(struct sa_location *l) { return l ? l->end : 0; }

/* 16 bytes: begin then end sector, each little-endian. */
SA_API uint8_t *SaEntryLocationGetBytes(struct sa_location *l, int *size)
{
    if (size) *size = 0;
    if (!l) return NULL;
    uint8_t *b = sa_xcalloc(1, 16);
    for (int i = 0; i < 8; i++) {
        b[i] = (uint8_t)(l->begin >> (8 * i));
        b[8 + i] = (uint8_t)(l->end >> (8 * i));
    }
    if (size) *size = 16;
    return b;
}

SA_API void *SaByteArrayDestroy(void *buf) { free(buf); return NULL; }

SA_API struct sa_location *SaEntryLocationFromBytes(struct sa_location *l, const uint8_t *buf, int len)
{
    if (!l || !buf || len < 16) return l;
    l->begin = l->end = 0;
    for (int i = 7; i >= 0; i--) {
        l->begin = l->begin << 8 | buf[i];
        l->end = l->end << 8 | buf[8 + i];
    }
    return l;
}

SA_API void *SaDiskEntrySetSrcFile(sa_entry *e, sa_entry *src)
{
    if (e) e->src_file = src;
    return NULL;
}

/* ---- records ---- */

SA_API sa_entry *SaDeviceRecordCreate(void) { return sa_entry_new(ET_DEVICE_RECORD, 0); }
SA_API void SaRecordSetSrcFile(sa_entry *e, sa_entry *src) { if (e) e->src_file = src; }

/* Not a folder: a leaf. A folder has a leaf when any child record has one. */
SA_API bool SaRecordHasLeaf(sa_entry *e)
{
    if (!e) return false;
    if (!e->record_folder) return true;
    for (int i = 0; i < e->children.count; i++)
        if (SaRecordHasLeaf(e->children.items[i])) return true;
    return false;
}

/* ---- progress ---- */

SA_API sa_progress *SaProgressWithCancelCreate(void) { return sa_xcalloc(1, sizeof(sa_progress)); }
SA_API void SaProgressWithCancelDestroy(sa_progress *p) { free(p); }
SA_API bool SaProgressWithCancelIsCancelled(sa_progress *p) { return p && p->cancelled; }
SA_API void SaProgressWithCancelSetIsCancelled(sa_progress *p, bool v) { if (p) p->cancelled = v; }

/* ---- LVM ----
 * Only finds an LVM2 physical-volume label in a device's second sector ("LABELONE" at byte 512,
 * "LVM2 001" at 536, the 32-character PV id at 544). No metadata area is parsed and no logical
 * volume is assembled. */

SA_API sa_entry *SaCreateLVMVolumeGroup(sa_entry *root)
{
    for (int i = 0; root && i < root->children.count; i++) {
        sa_entry *dev = root->children.items[i];
        uint8_t b[64];
        if (!dev || dev->type != ET_DEVICE || sa_entry_read(dev, 512, b, sizeof b) != sizeof b ||
            memcmp(b, "LABELONE", 8) != 0 || memcmp(b + 24, "LVM2 001", 8) != 0)
            continue;
        sa_entry *vg = sa_entry_new(ET_VOLUME_GROUP, DC_DISKGROUP);
        vg->length = dev->length;
        vg->uuid = sa_xcalloc(33, sizeof(u16));
        for (int k = 0; k < 32; k++) vg->uuid[k] = b[32 + k];
        return vg;
    }
    return NULL;
}

SA_API bool SaVolumeGroupMount(sa_entry *vg) { (void)vg; return false; }
SA_API uint64_t SaGetVolumeGroupSize(sa_entry *e) { return e ? e->length : 0; }
SA_API u16 *SaGetVolumeGroupUUID(sa_entry *e) { return e ? e->uuid : NULL; }
SA_API uint64_t SaGetLogicalVolumeSize(sa_entry *e) { return e ? e->length : 0; }
SA_API u16 *SaGetLogicalVolumeUUID(sa_entry *e) { return e ? e->uuid : NULL; }
SA_API uint64_t SaGetLogicalVolumeCreateTimeStamp(sa_entry *e) { return e ? (uint64_t)e->ctime : 0; }

/* ---- shadow volumes: the stand-in finds no snapshots ---- */

SA_API int SaSnapshotListCount(sa_entry *vol) { (void)vol; return 0; }
SA_API u16 *SaSnapshotInfoByIndex(sa_entry *vol, int i) { (void)vol; (void)i; return NULL; }
SA_API sa_entry *SaMountShadowVolumeByIndex(sa_entry *vol, int i, sa_progress *p)
{
    (void)vol; (void)i; (void)p;
    return NULL;
}

/* ---- VM simulation: case info is kept; no virtual-machine program exists here ---- */

SA_API sa_case_info *SaTagCaseInfo(void) { return sa_xcalloc(1, sizeof(sa_case_info)); }

#define CASE_STR(Fn, f) \
    SA_API sa_case_info *Fn(sa_case_info *c, const u16 *s) \
    { if (c) set_str(&c->f, s); return c; }
CASE_STR(SaTagCaseInfoCaseName, name)
CASE_STR(SaTagCaseInfoCaseNo, no)
CASE_STR(SaTagCaseInfoCaseType, type)
CASE_STR(SaTagCaseInfoCaseExaminer, examiner)
CASE_STR(SaTagCaseInfoCaseObjectName, object)

SA_API sa_case_info *SaTagCaseInfoAbstractDevs(sa_case_info *c, void *devs)
{
    if (c) c->devs = devs;
    return c;
}

SA_API void SaStartSafeVMSimulation(sa_case_info *c) { (void)c; }

/* UNINSTALL even for a NULL handle: 0 would read as SUCCESSED. */
SA_API int SaSafeVMSimulationCheck(void *devs) { (void)devs; return SIM_UNINSTALL; }
