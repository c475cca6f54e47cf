// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

using System.ComponentModel;
using System.Reflection;

namespace VALMELOR.Foundation
{
    /// <summary>
    /// An object that wraps a handle to a native object. When <see cref="Own"/> is true the wrapper
    /// is responsible for releasing the native object.
    /// </summary>
    public interface NativeObject
    {
        /// <summary>The handle of the native object.</summary>
        IntPtr Handle { get; set; }

        /// <summary>Whether this wrapper owns (and so releases) the native object.</summary>
        bool Own { get; set; }
    }

    /// <summary>
    /// Translates property names into the names shown to the user.
    /// </summary>
    public static class TypesNameTranslator
    {
        /// <summary>
        /// Returns the <see cref="DisplayNameAttribute"/> text of the public instance property
        /// <paramref name="propName"/> of <paramref name="type"/>, or null when the property does
        /// not exist or has no display name.
        /// </summary>
        public static string? Translate(Type type, string propName)
        {
            var pi = PropertyLookup.Find(type, propName, ignoreCase: false);
            return pi?.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName;
        }
    }

    /// <summary>
    /// Finds public instance properties by name without tripping over properties that a derived
    /// class hides with <c>new</c>.
    /// </summary>
    internal static class PropertyLookup
    {
        /// <summary>
        /// Returns the public instance property named <paramref name="name"/> of
        /// <paramref name="type"/>; when several match, the one declared in the most derived class.
        /// Returns null when none matches.
        /// </summary>
        public static PropertyInfo? Find(Type type, string name, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            PropertyInfo? best = null;
            foreach (var pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!string.Equals(pi.Name, name, comparison) || pi.GetIndexParameters().Length != 0)
                    continue;
                if (best == null || Depth(pi.DeclaringType) > Depth(best.DeclaringType))
                    best = pi;
            }
            return best;
        }

        /// <summary>
        /// Returns how many base classes <paramref name="type"/> has; a larger number means a more
        /// derived class.
        /// </summary>
        public static int Depth(Type? type)
        {
            int depth = 0;
            for (var t = type?.BaseType; t != null; t = t.BaseType)
                depth++;
            return depth;
        }
    }
}
