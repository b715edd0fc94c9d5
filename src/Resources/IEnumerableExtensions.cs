using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravanex.Web.Resources
{
    internal static class IEnumerableExtensions
    {
        internal static int LastRefIndex(this IEnumerable<ResourceReference> references, string search)
        {
            int i = 0;
            int index = -1;
            var array = references.ToArray();

            foreach (var reference in array) {
                // Scans every element, so the result is the highest matching position; returns -1
                // when nothing matches or the sequence is empty.
                if (array[i].RefId.Contains(search)) {
                    index = i;
                }
                i++;
            }
            return index;
        }
    }
}
