/*
 * Represents an entry located at a position and size within a source file, tagged with an app name
 * and class code.
 */
using System;

namespace VALMELOR.Logical;

public interface IRecord : IEntry
{
    bool IsFolder { get; set; }
    IFileItem SrcFile { get; set; }
    UInt64 PosInSrc { get; set; }
    UInt64 SizeInSrc { get; set; }
    string AppName { get; set; }
    string ClassTypeCode { get; set; }
    bool HasLeaf { get; }
}
