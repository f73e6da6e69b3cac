using System.Collections.Generic;

namespace TelemetrySdk.Models
{
    public class ProductInfo
    {
        /// <summary>
        /// Collections start empty, so logs and customers can be added to a new product without
        /// null checks.
        /// </summary>
        public ProductInfo()
        {
            ActivityLogs = new List<ActivityLog>();
            Customers = new List<CustomerIdentity>();
        }

        /// <summary>
        /// ActivityLog.ProductRefId is filled from ClientMetadata.ProductId, and
        /// ActivityLog.Product navigates to this type.
        /// </summary>
        public int ProductId { get; set; }

        public string Name { get; set; }

        public ProductType ProductType { get; set; }

        public string Description { get; set; }

        /// <summary>
        ///     If parameter is set, the desktop product should request an authorisation token from Dratarel for each customer, and
        ///     provided it with every telemetry request.
        /// </summary>
        public bool RequiresAuthorisation { get; set; }

        #region Navigation Properties

        /// <summary>
        ///     One Product is linked to many Activity logs, but 1 log comes from 1 client.
        /// </summary>
        public virtual ICollection<ActivityLog> ActivityLogs { get; set; }

        /// <summary>
        /// One product belong to many customers.
        /// </summary>
        public virtual ICollection<CustomerIdentity> Customers { get; set; }

        #endregion Navigation Properties
    }
}
