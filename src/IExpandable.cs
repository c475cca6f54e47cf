/*
 * Lets a node report whether it can be expanded.
 */
namespace VALMELOR.Logical;
public interface IExpandable
{
    bool IsExpandable { get; }
}
