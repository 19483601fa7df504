// Stand-in for System.Management (WMI), which works only on Windows. It answers from Linux's view
// of the same things: the block-device folder (/sys/block) and the mounts table (/proc/mounts).

using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The result of a query: a fixed list of objects that can be walked with foreach.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        /// <summary>The objects found by the query.</summary>
        private readonly List<ManagementObject> items;

        /// <summary>Wraps the objects found by a query.</summary>
        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        /// <summary>Returns an enumerator over the objects.</summary>
        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>Returns an enumerator over the objects.</summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
