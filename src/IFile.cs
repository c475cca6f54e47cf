/*
 * A file interface that adds no members to IFileItem.
 */
namespace VALMELOR.Logical;

public interface IFile : IFileItem
{
}
