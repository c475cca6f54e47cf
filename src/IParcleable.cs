/*
 * Pairs a pack operation with an unpack operation that takes a parameter.
 */
namespace VALMELOR.Logical;

public interface IParcleable {
    object Pack();
    object Unpack(object param);
}
