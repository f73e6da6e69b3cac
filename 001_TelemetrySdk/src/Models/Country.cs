namespace TelemetrySdk.Models
{
    /// <summary>  
    ///     more information on ISO 3166-1 - Codes https://www.iso.org/iso-3166-country-codes.html
    ///     ISO 3166-1 ALPHA 2 https://www.iso.org/obp/ui/#search/code/
    ///     ISO 3166-1 ALPHA 3 and numeric https://www.iso.org/obp/ui/#search/code/
    /// </summary>
    public class Country
    {
        /// <summary>  
        ///     primary key (PK)
        /// </summary> 
        public int CountryId { get; set; }

        /// <summary>  
        ///     country official English name
        /// </summary> 
        public string Name { get; set; }

        /// <summary>  
        ///     three-letter code as set out in ISO 3166-1
        /// </summary> 
        public string Code3Letters { get; set; }

        /// <summary>  
        ///     two-letter code as set out in ISO 3166-1 
        /// </summary> 
        public string Code2Letters { get; set; }

        /// <summary>  
        ///     holds currency  
        /// </summary> 
        public string Currency { get; set; }

        /// <summary>  
        ///     foreign key (FK)
        /// </summary> 
        public int RegionRefId { get; set; }

        #region Navigation Properties

        /// <summary>  
        ///     Country belongs to one Region
        /// </summary> 
        public virtual Region Region { get; set; }

        #endregion Navigation Properties
    }
}
