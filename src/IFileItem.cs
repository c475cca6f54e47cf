/*
 * Describes a file or directory item on a disk. It carries timestamps, a class kind, and analysis
 * verdicts for integrity, encryption, damage, malware and pornography. It also holds extracted
 * text, an unpack root, extension details, sparse and compressed flags, special-folder markers,
 * and its own and its parent's file IDs.
 */
using System;
using System.Collections.Generic;
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical;

public interface IFileItem : IDiskEntry{
    DateTime CreateTime { get; set; }
    DateTime ModifyTime { get; set; }
    DateTime LastAccessTime { get; set; }
	FILE_CLASS_TYPE Class { get; }
    INTEGRITY_TYPE IntegrityState { get; set; }
    ENCRYPT_TYPE EncryptedState { get; set; }
    SIGNATURE_TYPE DamageState { get; set; }
    MALWARE_STATE MalwareState { get; set; }
    PORNOGRAPHY_STATE PornographyState { get; set; }
    IFile Text { get; set; }
    IDirectory UnpackRoot { get; set; }
    string ExtName { get; }
    string PossibleExtName { get; set; }
    bool IsSparse { get; set; }
    bool IsCompressed { get; set; }
    bool IsPrintSpoolDir { get; set; }
    bool IsLostDir { get;set;}
    bool IsFolderRecoverDir { get; set; }
    bool IsSignRecorverDir { get; set; }
    bool IsCompoundDocDir { get; set; }
    bool IsSysMetafile { get; set; }
    bool IsCustomeMetafile { get; set; }
    bool IsEFS { get; set; }
    ulong FileID { get; set; }
    ulong ParentFileID { get; set; }

    void ExportTempFile(string filePath);
}

/// <summary>
/// Looks up file items by name or by path, narrowed by a caller-supplied filter, and returns the
/// matches as a list.
/// </summary>
public interface IFileItemQuery {
    IList<IFileItem> GetFileItemsByName(string name , Func<IFileItem, bool> filter);
    IList<IFileItem> GetFileItemsByPath(string path, Func<IFileItem, bool> filter);
}
