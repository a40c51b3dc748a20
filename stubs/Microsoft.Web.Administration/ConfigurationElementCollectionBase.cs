// Stand-in for IIS's base of configuration collections (sites, bindings, application pools): the
// elements in order, by position, and removal.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// An ordered collection of configuration elements.
    /// </summary>
    public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T>
        where T : class
    {
        internal List<T> Items { get; } = new List<T>();

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        public int Count => this.Items.Count;

        /// <summary>
        /// Gets the element at a position.
        /// </summary>
        public T this[int index] => this.Items[index];

        /// <summary>
        /// Removes an element.
        /// </summary>
        public void Remove(T element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            this.Items.Remove(element);
        }

        /// <inheritdoc/>
        public IEnumerator<T> GetEnumerator() => this.Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
