/*
 * saapi stand-in: shared declarations.
 *
 * saapi.dll is the maker's native forensic engine (disk images, file systems, decryption,
 * carving), which cannot be had. This stand-in is NOT that engine: it keeps the objects that the
 * C# code (src/Native/SafeLogical.cs, src/ShadowVolume.cs, src/SafeVmSimulation.cs) hands it,
 * answers from them, reads image files for real and hands archive and ISO9660 parsing to
 * libarchive. Only the functions the C# code calls are written.
 *
 * Conventions: strings cross as UTF-16 (uint16_t*); a string passed in is copied, a string returned
 * stays owned by the stand-in. Every function accepts a NULL handle and then does nothing and
 * returns 0, NULL, false, or -1 for an ID.
 */
#ifndef SAAPI_STANDIN_H
#define SAAPI_STANDIN_H

#include <stdbool.h>
#include <stdint.h>
#include <stddef.h>

#define SA_API __attribute__((visibility("default")))

/* ENTRYTYPE (src/LogicDefinition.cs) */
enum { ET_UNKNOWN = 0, ET_DEVICE, ET_VOLUME, ET_DIRECTORY, ET_FILE, ET_FSROOT = 7,
       ET_MEMORY_DATA = 27, ET_DEVICE_RECORD = 28, ET_VOLUME_GROUP = 29, ET_LOGICAL_VOLUME = 30 };
/* FILE_CLASS_TYPE */
enum { FC_FILEITEM = 0, FC_DIRECTORY, FC_FILE, FC_FATDIRECTORY, FC_NTFSDIRECTORY, FC_NTFSFILE,
       FC_ZIPFILE, FC_HFSPLUSFILE, FC_L01FILE, FC_FILE7Z, FC_LOCAL_FILE, FC_LOCAL_DIRECTORY,
       FC_UFS_FILE, FC_UFS_DIRECTORY, FC_APFS_VOLUMN_DIRECTORY, FC_APFSFILE, FC_BLOB_FILE,
       FC_BLOB_DIRECORY };
/* DEVICE_CLASS_TYPE */
enum { DC_DEVICE = 0, DC_FAT, DC_NTFS, DC_CD_DVD, DC_UNKNOWN = 8, DC_DISKGROUP = 9 };

/* Where an entry's bytes come from (SaEntryRead). */
enum { SRC_NONE = 0, SRC_IMAGES, SRC_PARENT, SRC_MEMORY, SRC_BLOB };

typedef uint16_t u16;

typedef struct sa_list {
    void **items;
    int count, cap;
} sa_list;

typedef struct sa_device_info sa_device_info;
typedef struct sa_compound sa_compound;

typedef struct sa_entry {
    int type, id, cls;
    u16 *name;
    uint64_t length;
    int check_state;
    bool deleted, overwritten;
    uint32_t attr2;
    /* file-item fields; times are seconds since 1970 */
    int64_t ctime, mtime, atime;
    int integrity, encrypted, damage, malware, porn;
    bool sparse, compressed, print_spool, lost, folder_recover, sign_recover, compound_doc,
         sys_meta, custom_meta, efs;
    uint64_t file_id, parent_file_id;
    u16 *possible_ext, *ext, *description, *password;
    sa_list children;           /* of sa_entry*, in order */
    /* data source */
    int src;
    sa_device_info *info;       /* devices: image list (SRC_IMAGES) */
    bool dont_parse_fs;
    struct sa_entry *device;    /* SRC_PARENT: the entry whose bytes this one reads */
    uint8_t *mem;               /* SRC_MEMORY */
    uint64_t mem_len;
    sa_compound *reader;        /* SRC_BLOB */
    uint64_t stream_id;
    /* kept by saapi.c for the C# side */
    struct sa_entry *root_dir;  /* volumes: SaVolumeSetRootDirectory */
    struct sa_entry *volume;    /* file items: SaFileItemSetVolume */
    struct sa_entry *src_file;  /* SaDiskEntrySetSrcFile, SaRecordSetSrcFile */
    void *media;                /* devices: opaque handle from SaAbsDeviceSetMedia */
    struct sa_location *loc;    /* SaDiskEntryGetEntryLocation, made on first use */
    uint8_t key32[32];          /* SaEntryGet/SetUnlockKey32 */
    struct sa_prop *props;      /* SaEntryGet/SetUInt64Prop */
    int nprops;
    bool record_folder;         /* records */
    uint64_t pos_in_src, size_in_src;
    u16 *class_code;
    u16 *uuid;                  /* volume groups and logical volumes */
} sa_entry;

/* Handle of SaProgressWithCancelCreate; long operations stop when cancelled is set. */
typedef struct sa_progress { volatile bool cancelled; } sa_progress;

/* saapi.c */
void *sa_xcalloc(size_t n, size_t size);
void sa_list_add(sa_list *l, void *item);
u16 *sa_u16dup(const u16 *s);
u16 *sa_u16_from_utf8(const char *s);
char *sa_utf8_from_u16(const u16 *s);   /* malloc'd */
sa_entry *sa_entry_new(int type, int cls);
uint64_t sa_entry_read(sa_entry *e, uint64_t off, uint8_t *buf, uint64_t len);

/* archive.c: libarchive-backed mount, compound data and blob files */
int sa_compound_read(sa_compound *reader, uint64_t stream, uint64_t off, uint8_t *buf, int len);

#endif
