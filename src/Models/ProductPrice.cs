/*
 * Links a product to one priceHistory row through productID and priceID, and keeps pack, unit and
 * spoilage figures for that pairing.
 */
namespace POS.Models
{
    using System;
    
    public partial class ProductPrice
    {
        public int id { get; set; }
        public string productID { get; set; }
        public string priceID { get; set; }
        /// <summary>
        /// Nullable, so a test on this value has to treat null apart from false.
        /// </summary>
        public Nullable<bool> isActive { get; set; }
        public Nullable<decimal> producePacks { get; set; }
        public string unit { get; set; }
        public Nullable<decimal> spoilageInPacks { get; set; }
        public Nullable<decimal> producePacksInKG { get; set; }
    
        public virtual priceHistory priceHistory { get; set; }
        public virtual product product { get; set; }
    }
}
