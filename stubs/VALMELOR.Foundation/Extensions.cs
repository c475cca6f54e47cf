// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using VALMELOR.Foundation.Attributes;

namespace VALMELOR.Foundation.Extensions
{
    /// <summary>
    /// Helpers for byte arrays.
    /// </summary>
    public static class ByteExtensions
    {
        /// <summary>Returns the MD5 of <paramref name="buffer"/> as lower-case hex.</summary>
        public static string GetMd5Str(this byte[] buffer)
        {
            return Convert.ToHexStringLower(MD5.HashData(buffer));
        }
    }

    /// <summary>
    /// Helpers that list the properties and enum values of a type the way the user interface shows
    /// them.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns the public instance readable properties of <paramref name="type"/> that are not
        /// indexers and not marked <see cref="HiddenOnUIAttribute"/> (inherited marks count),
        /// ordered by <see cref="PropOrderAttribute"/>; those without an order come after, in the
        /// order reflection lists them. When a derived class hides a property with <c>new</c>, only
        /// the most derived one is kept, so no name appears twice.
        /// </summary>
        public static List<PropertyInfo> SortPropsByPropOrder(this Type type)
        {
            // One property per name, kept at the place its name first appears.
            var byName = new Dictionary<string, PropertyInfo>();
            var names = new List<string>();
            foreach (var pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (pi.GetIndexParameters().Length != 0)
                    continue;
                if (!byName.TryGetValue(pi.Name, out var kept))
                {
                    byName.Add(pi.Name, pi);
                    names.Add(pi.Name);
                }
                else if (PropertyLookup.Depth(pi.DeclaringType) > PropertyLookup.Depth(kept.DeclaringType))
                {
                    byName[pi.Name] = pi;
                }
            }

            return names
                .Select(name => byName[name])
                .Where(pi => pi.GetGetMethod() != null)
                .Where(pi => pi.GetCustomAttribute<HiddenOnUIAttribute>(true) == null)
                .Select(pi => (Prop: pi, Order: pi.GetCustomAttribute<PropOrderAttribute>(true)))
                // OrderBy is a stable sort, so equal keys keep their listing order.
                .OrderBy(p => p.Order == null ? 1 : 0)
                .ThenBy(p => p.Order?.Order ?? 0)
                .Select(p => p.Prop)
                .ToList();
        }

        /// <summary>
        /// Returns the <see cref="DescriptionAttribute"/> text of the value <paramref name="value"/>
        /// of the enum <paramref name="enumType"/>, else the value's name; null when
        /// <paramref name="value"/> is null.
        /// </summary>
        public static string? GetUIName(this Type enumType, object? value)
        {
            if (value == null)
                return null;
            if (!enumType.IsEnum)
                return value.ToString();

            var enumValue = value.GetType() == enumType ? value : Enum.ToObject(enumType, value);
            var name = Enum.GetName(enumType, enumValue);
            if (name == null)
                return enumValue.ToString();

            var field = enumType.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<DescriptionAttribute>(false)?.Description ?? name;
        }
    }
}
