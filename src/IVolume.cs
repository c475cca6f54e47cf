/*
 * A device that additionally exposes a settable root directory.
 */
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical;

public interface IVolume : IAbstractDevice
{
    IDirectory RootDirectory { get; set; }
}
