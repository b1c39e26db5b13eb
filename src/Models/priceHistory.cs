/*
 * Stores one price record, keyed by the string priceID, with price, cost, logDate and barcodeID.
 * ProductPrice, ledgerDetail and inventroyLog rows point back to it through priceID, and they are
 * reached through three collections that the constructor starts empty.
 */
namespace POS.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class priceHistory
    {
        public priceHistory()
        {
            this.inventroyLogs = new HashSet<inventroyLog>();
            this.ledgerDetails = new HashSet<ledgerDetail>();
            this.ProductPrices = new HashSet<ProductPrice>();
        }
    
        public string priceID { get; set; }
        public Nullable<decimal> price { get; set; }
        public Nullable<System.DateTime> logDate { get; set; }
        public Nullable<decimal> cost { get; set; }
        public string barcodeID { get; set; }
    
        public virtual ICollection<inventroyLog> inventroyLogs { get; set; }
        public virtual ICollection<ledgerDetail> ledgerDetails { get; set; }
        public virtual ICollection<ProductPrice> ProductPrices { get; set; }
    }
}
