// Stand-in for the sync engine of the desktop program's sync library (not in this repo): compares
// items by the value of one property.
using System.Collections.Generic;
using System.Reflection;

namespace SyncLibrary.SyncImpl
{
    /// <summary>
    /// Counts two items as equal when the named property has equal values.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class PropertyComparer<T> : IEqualityComparer<T>
    {
        #region Fields

        private readonly PropertyInfo property;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyComparer{T}"/> class.
        /// </summary>
        /// <param name="propertyName">The name of the property to compare.</param>
        public PropertyComparer(string propertyName)
        {
            property = typeof(T).GetProperty(propertyName);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Tells whether the two items have equal values of the property.
        /// </summary>
        public bool Equals(T x, T y)
        {
            return object.Equals(GetValue(x), GetValue(y));
        }

        /// <summary>
        /// Gets the hash of the value of the property.
        /// </summary>
        public int GetHashCode(T obj)
        {
            object value = GetValue(obj);
            return value == null ? 0 : value.GetHashCode();
        }

        /// <summary>
        /// Gets the value of the property, or null for a null item.
        /// </summary>
        private object GetValue(T item)
        {
            return item == null ? null : property.GetValue(item, null);
        }

        #endregion Methods
    }
}
