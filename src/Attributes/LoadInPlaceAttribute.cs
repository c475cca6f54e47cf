/*
 * A marker attribute with no members; only its presence on a target carries information.
 */
namespace VALMELOR.Logical.Attributes
{
    public class LoadInPlaceAttribute : Attribute
    {
    }
}
