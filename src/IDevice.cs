/*
 * A device interface that adds no members to IAbstractDevice.
 */
namespace VALMELOR.Logical;

public interface IDevice : IAbstractDevice
{
}
