/*
 * Shared enumerations for the logical layer. They cover file and device class kinds, dynamic
 * volume layouts, file attribute bits, per-file analysis verdicts, special folder kinds, deletion
 * states, entry kinds, check states, persistence flags and device encryption kinds. Most start at
 * 0 and count up implicitly, and the trailing numeric comments mark some ordinals to help match
 * stored integers.
 */
using System;

namespace VALMELOR.Logical;

/// <summary>
/// Values are implicit ordinals, so BLOB_DIRECORY is 17, and inserting a member mid-list would
/// renumber every later one.
/// </summary>
public enum FILE_CLASS_TYPE
{
    FILEITEM = 0,
    DIRECTORY,
    FILE,
    FATDIRECTORY,
    NTFSDIRECTORY,
    NTFSFILE,				//5
    ZIPFILE,
    HFSPLUSFILE,
    L01FILE,
    FILE7Z,
    LOCAL_FILE,             //10
    LOCAL_DIRECTORY,
    UFS_FILE,
    UFS_DIRECTORY,
    APFS_VOLUMN_DIRECTORY,
    APFSFILE,               //15
    BLOB_FILE,
    BLOB_DIRECORY,
};

public enum DEVICE_CLASS_TYPE
{
    DEVICE = 0,
    FAT,
    NTFS,
    CD_DVD,
    HFS,
    HFSPLUS,
    EXT,				//6
    PANFS,				//7
    UNKNOWN,            //8
    DISKGROUP,          //9
    LO1,                //10
    YAFFS2,             //11
    UFS,                //12
    APFS,               //13
    XFS,                //14
    F2FS,               //15
    APFS_V2,               //16
};


public enum DYNAMIC_VOLUME_TYPE
{
    NOT_DYNAMIC_VOLUME = 0,
    SIMPLE_VOLUME = 1,
    SPAN_VOLUME = 2,
    RAID0_VOLUME = 3,
    RAID1_VOLUME = 4,
    RAID5_LEFT_SYNCHRO_VOLUME = 5,
    RAID5_LEFT_ASYNCHRO_VOLUME = 6,
    RAID5_RIGHT_SYNCHRO_VOLUME = 7,
    RAID5_RIGHT_ASYNCHRO_VOLUME = 8,
};

/// <summary>
/// Each attribute sits in a single bit at bit 16 or above, so values can be OR-ed together, e.g.
/// READONLY|HIDDEN = 0x030000. Because the enum lacks [Flags], such a combination prints as a plain
/// number.
/// </summary>
public enum FILEITEM_ATTRIBUTE
{
    READONLY = 0x010000,
    HIDDEN   = 0x020000,
    SYSTEM   = 0x040000,
    ARCHIVE  = 0x200000,
};

public enum SIGNATURE_TYPE
{
    SIGNATURE_NONE = 0,
    SIGNATURE_DAMAGE,
    SIGNATURE_FULL,
};

/// <summary>
/// Starts at 1, so MD5 is 1, SHA256 is 2 and SHA1 is 3, and 0 has no name.
/// </summary>
public enum HashType
{
    MD5 = 1,
    SHA256,
    SHA1
};

/// <summary>
/// In this and the following verdict enums, the _NONE member is 0, which is the default for an
/// unset field and is distinct from the explicit _NO answer.
/// </summary>
public enum INTEGRITY_TYPE
{
    INTEGRITY_NONE = 0,
    INTEGRITY_YES,
    INTEGRITY_NO,
};

public enum ENCRYPT_TYPE
{
    ENCRYPT_NONE = 0,
    ENCRYPT_YES,
    ENCRYPT_NO,
};

public enum MALWARE_STATE
{
    MALWARE_NONE = 0,
    MALWARE_YES,
    MALWARE_NO,
};

public enum PORNOGRAPHY_STATE
{
    PORNOGRAPHY_NONE = 0,
    PORNOGRAPHY_YES,
    PORNOGRAPHY_NO,
};

/// <summary>
/// Starts at 1 and runs to CUSTOME_METAFILE = 7, which leaves 0 unnamed.
/// </summary>
public enum FOLDER_TYPE
{
    LOST_FILES_DIR = 1,
    FOLDER_RECOVER_DIR,
    SIGN_RECOVER_DIR,
    PRINT_SPOOL_DIR,
    COMPOUND_DOC_DIR,
    SYS_METAFILE,
    CUSTOME_METAFILE,
};

public enum DELETE_STATUS
{
    NORMAL = 0,
    DELETED,
    DELETED_OVERWRITEN,
    DELETED_INTACT,
};

public enum ENTRYTYPE
{
    ENTRY_TYPE_UNKNOWN = 0,
    ENTRY_TYPE_DEVICE,
    ENTRY_TYPE_VOLUME,
    ENTRY_TYPE_DIRECTORY,
    ENTRY_TYPE_FILE,
    ENTRY_TYPE_BOOKMARK,        //5
    ENTRY_TYPE_CASE,
    ENTRY_TYPE_FSROOT,
    ENTRY_TYPE_KEYWORDS,
    ENTRY_TYPE_SEARCHHIT,
    ENTRY_TYPE_WEBRECORD,       //10
    ENTRY_TYPE_REGISTRY,
    ENTRY_TYPE_EVENTLOG,
    ENTRY_TYPE_MAIL,
    ENTRY_TYPE_IM,
    ENTRY_TYPE_IME,             //15
    ENTRY_TYPE_RECYCLEBIN,
    ENTRY_TYPE_INIT,
    ENTRY_TYPE_DOWN,
    ENTRY_TYPE_HASHSET,
    ENTRY_TYPE_FILEANALYZER,    //20
    ENTRY_TYPE_NETDISK,
    ENTRY_TYPE_TEXT_INDEX_HIT,
    ENTRY_TYPE_MEDIA_PLAYER,
    ENTRY_TYPE_WEB_SERVER,
    ENTRY_TYPE_LOG_ANALYZRER,   //25
    ENTRY_TYPE_NAME_VALUE_RECORD,
    ENTRY_TYPE_MEMORY_DATA,
    ENTRY_TYPE_DEVICE_RECORD,
    ENTRY_TYPE_VOLUME_GROUP,
    ENTRY_TYPE_LOGICAL_VOLUME,  //30
};

public enum ENTRY_SELECT_STATE
{
    ENTRY_SELECT_UNCHECKED = 0,
    ENTRY_SELECT_CHECKED,
    ENTRY_SELECT_GRAY,
};

/// <summary>
/// Each member is a single bit so states can combine, e.g. SAVED|MODIFIED = 0x0C. There is no zero
/// member, so an unset value prints as 0.
/// </summary>
[Flags]
public enum IOState {
    NEW = 0x01,
    SAVING = 0x02,
    SAVED = 0x04,
    MODIFIED = 0x08,
}

/// <summary>
/// None is -1, so the following members count from 0: FileValut = 0, BitLocker = 1, TrueCrypt = 2
/// and ApfsVolume = 3. A zero-initialized field therefore reads as FileValut, not None.
/// </summary>
public enum DeviceEncryptType {
    None = -1,
    FileValut,
    BitLocker,
    TrueCrypt,
    ApfsVolume,
}
