using System.ComponentModel.DataAnnotations;

namespace TelemetrySdk.Models
{
    public class Pcc
    {
        /// <summary>
        /// PccCode allows 3 to 4 characters, the same range as ActivityLog.Pcc.
        /// </summary>
        public int PccId { get; set; }

        /// <summary>  
        ///     4-character Travel Agency Code.
        ///     IATA codes starting with 9 are reserved for national usage
        /// </summary>  
        [Required]
        [StringLength(4, MinimumLength = 3)]
        public string PccCode { get; set; }

        /// <summary> 
        ///     City Code - 3-character point-of-sale city code. This can be an IATA code or a market specific code,
        ///     i.e.: LHR, blank, etc
        /// </summary> 
        [MaxLength(3)]
        public string PosCity { get; set; }

        public Gds Gds { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Foreign key behind Customer; each Pcc belongs to exactly one customer.
        /// </summary>
        public int CustomerRefId { get; set; }
        #region Navigation Properties

        /// <summary>
        ///     one Pcc have exactly one Customer
        /// </summary> 
        public virtual CustomerIdentity Customer { get; set; }

        #endregion Navigation Properties
    }
}
