// Stand-in for System.Management (WMI), which works only on Windows. It answers from Linux's view
// of the same things: the block-device folder (/sys/block) and the mounts table (/proc/mounts).

namespace System.Management
{
    /// <summary>
    /// One property of an object: just its value.
    /// </summary>
    public class PropertyData
    {
        /// <summary>The property's value, or null when the object does not have it.</summary>
        private readonly object value;

        /// <summary>Holds the given value.</summary>
        internal PropertyData(object value)
        {
            this.value = value;
        }

        /// <summary>Gets the property's value, or null when the object does not have it.</summary>
        public object Value
        {
            get { return this.value; }
        }
    }
}
