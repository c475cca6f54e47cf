/*
 * Extends an entry with its physical length on disk, stored MD5, SHA-256 and SHA-1 digests, and a
 * link to a source entry.
 */
using VALMELOR.Foundation;
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical;

public interface IDiskEntry : IEntry
{
    ulong ItemPhysicalLength { get; }
    byte[] MD5 { get; set; }
    byte[] SHA256 { get; set; }
    byte[] SHA1 { get; set; }
    IDiskEntry SrcFile { get; set; }
}
