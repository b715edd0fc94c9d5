/*
 * Finds the index of the last resource reference whose RefId contains a search string, or -1 if
 * none does.
 */
using System;
using System.Collections.Generic;

namespace Bravanex.Web.Resources
{
    internal static class IEnumerableExtensions
    {
        internal static int LastRefIndex(this IEnumerable<ResourceReference> references, string search)
        {
            int i = 0;
            int index = -1;
            foreach (var reference in references) {
                if (reference.RefId.Contains(search)) {
                    // Each match overwrites the index, so the last one wins: matches at 1 and 3
                    // give 3.
                    index = i;
                }
                i++;
            }
            return index;
        }
    }
}
