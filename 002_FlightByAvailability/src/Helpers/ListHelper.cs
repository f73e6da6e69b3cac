/*
 * Tests whether list a holds every item of list b, ignoring duplicates and order.
 */
using System.Collections.Generic;
using System.Linq;

namespace FlightByAvailability.Helpers
{
    public static class ListHelper<T>
    {
        public static bool ContainsAllItems(List<T> a, List<T> b)
        {
            return !b.Except(a).Any();
        }
    }
}
