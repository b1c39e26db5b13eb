/*
 * Maps one product, keyed by the string productID, which belongs to a category and a producer
 * through categoryID and prodID. Its prices, inventory logs, ledger lines and spoilage images are
 * held in four collections. The constructor starts these collections empty so a new product can be
 * filled before saving.
 */
namespace POS.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class product
    {
        public product()
        {
            this.inventroyLogs = new HashSet<inventroyLog>();
            this.ledgerDetails = new HashSet<ledgerDetail>();
            this.ProductPrices = new HashSet<ProductPrice>();
            this.spoilageImages = new HashSet<spoilageImage>();
        }
    
        public string productID { get; set; }
        public string productName { get; set; }
        public Nullable<int> categoryID { get; set; }
        /// <summary>
        /// Raw image bytes stored in the row itself, so loading a product also loads its picture.
        /// </summary>
        public byte[] picture { get; set; }
        public Nullable<bool> isActive { get; set; }
        public Nullable<decimal> stocks { get; set; }
        public string unit { get; set; }
        public string spoilage { get; set; }
        public string commodityId { get; set; }
        public Nullable<int> prodID { get; set; }
        public string spoilageID { get; set; }
    
        public virtual category category { get; set; }
        public virtual ICollection<inventroyLog> inventroyLogs { get; set; }
        public virtual ICollection<ledgerDetail> ledgerDetails { get; set; }
        public virtual producer producer { get; set; }
        public virtual ICollection<ProductPrice> ProductPrices { get; set; }
        public virtual ICollection<spoilageImage> spoilageImages { get; set; }
    }
}
