// Stand-in for System.Management (WMI), which works only on Windows. It answers from Linux's view
// of the same things: the block-device folder (/sys/block) and the mounts table (/proc/mounts).

using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The properties of an object, looked up by name.
    /// </summary>
    public class PropertyDataCollection
    {
        /// <summary>The property values by name.</summary>
        private readonly Dictionary<string, object> values;

        /// <summary>Wraps the given property values.</summary>
        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Gets the named property. A name the object does not have gives a property whose
        /// value is null.
        /// </summary>
        /// <param name="propertyName">The property name, such as "MediaType" or "Name".</param>
        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                this.values.TryGetValue(propertyName, out value);
                return new PropertyData(value);
            }
        }
    }
}
