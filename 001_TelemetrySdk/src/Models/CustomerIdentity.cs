using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Newtonsoft.Json;

namespace TelemetrySdk.Models
{
    public class CustomerIdentity
    {
        public CustomerIdentity()
        {
            // Collections start empty, so PccList and the navigations work on a new instance.
            Products = new List<ProductInfo>();
            Pccs = new List<Pcc>();
        }

        public int CustomerId { get; set; }

        public string CustomerName { get; set; }

        public string Description { get; set; }

        public DateTime DateAdded { get; set; }

        public Gds Gds { get; set; }

        /// <summary>
        /// Customer time zone.
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        ///     Authorisation token of this customer issued by Dratarel Agent if required by any registered products from Dratarel
        ///     Desktop.
        /// </summary>
        public string AuthToken { get; set; }

        /// <summary>
        /// Customer time zone information.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public TimeZoneInfo TimeZone => TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId);

        /// <summary>
        /// Current date/time in the Customer's time zone.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public DateTime CurrentTimeZoneDateTime
        {
            get
            {
                // FindSystemTimeZoneById throws when TimeZoneId is null or not known on this
                // machine, so this getter throws too.
                var customerTimeZone = TimeZone;
                var customerDateTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, customerTimeZone);
                return customerDateTime;
            }
        }

        /// <summary>
        /// All Pccs that are allowed to be used with the Dratarel Desktop
        /// </summary>
        public List<string> PccList => Pccs.Any() ? Pccs.Select(a => a.PccCode).ToList() : new List<string>();

        #region Navigation Properties

        /// <summary>  
        ///     Customer refers to one Country, but one Country may be referred by zero to many Customers
        /// </summary> 
        [ForeignKey("CountryRefId")]
        public virtual Country Country { get; set; }

        /// <summary>
        /// Named by the ForeignKey attribute on Country; the key and the navigation must refer to
        /// the same country.
        /// </summary>
        public int CountryRefId { get; set; }

        /// <summary>
        /// One customer belongs to many products.
        /// </summary>
        public virtual ICollection<ProductInfo> Products { get; set; }

        /// <summary>  
        ///     1:many, one Customer can have zero to many Pcc, but one Pcc belongs to exactly one customer
        /// </summary> 
        public virtual ICollection<Pcc> Pccs { get; set; }

        #endregion Navigation Properties
    }
}
