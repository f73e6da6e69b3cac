/*
 * A named region that holds its countries. The constructor gives each new Region an empty,
 * non-null Countries collection.
 */
using System.Collections.Generic;

namespace TelemetrySdk.Models
{
    public class Region
    {
        public Region()
        {
            Countries = new List<Country>();
        }

        public int RegionId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public virtual ICollection<Country> Countries { get; set; }
    }
}
