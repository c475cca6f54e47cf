/*
 * A directory interface that adds no members to IFileItem.
 */
namespace VALMELOR.Logical;

public interface IDirectory : IFileItem
{
}
