// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

namespace VALMELOR.Foundation.Attributes
{
    /// <summary>Marks a property that is not shown on the user interface.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class HiddenOnUIAttribute : Attribute
    {
    }

    /// <summary>Marks a property that is shown on the user interface but cannot be edited there.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class FrozenOnUIAttribute : Attribute
    {
    }

    /// <summary>Marks a property whose value is a number of bytes.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class InByteUnitAttribute : Attribute
    {
    }

    /// <summary>Marks a property whose value is an offset.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class OffsetAttribute : Attribute
    {
    }

    /// <summary>
    /// Gives the position of a property when properties are listed; lower orders come first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class PropOrderAttribute : Attribute
    {
        /// <summary>Creates the attribute with the given order.</summary>
        public PropOrderAttribute(int order)
        {
            Order = order;
        }

        /// <summary>The position of the property; lower orders come first.</summary>
        public int Order { get; }
    }
}
