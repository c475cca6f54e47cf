// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

using System.Collections.Concurrent;
using System.Reflection;

namespace VALMELOR.Foundation.Reflect
{
    /// <summary>
    /// Reads a property, found by name with case ignored, from objects of any type, looking the
    /// property up once per runtime type.
    /// </summary>
    public class FastPropName
    {
        private readonly ConcurrentDictionary<Type, PropertyInfo?> _cache = new ConcurrentDictionary<Type, PropertyInfo?>();

        /// <summary>Creates a reader for the property named <paramref name="name"/>.</summary>
        public FastPropName(string name)
        {
            Name = name;
        }

        /// <summary>The property name, compared with case ignored.</summary>
        public string Name { get; }

        /// <summary>
        /// Returns the value of the property on <paramref name="obj"/>, or null when its type has
        /// no such readable property. When several properties match (a derived class hiding one
        /// with <c>new</c>), the most derived one is read.
        /// </summary>
        public object? GetValue(object obj)
        {
            if (obj == null)
                return null;

            var pi = _cache.GetOrAdd(obj.GetType(), Lookup);
            return pi?.GetValue(obj);
        }

        private PropertyInfo? Lookup(Type type)
        {
            var pi = PropertyLookup.Find(type, Name, ignoreCase: true);
            return pi?.GetGetMethod() != null ? pi : null;
        }
    }
}
