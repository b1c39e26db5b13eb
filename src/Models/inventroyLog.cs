/*
 * Maps one inventory log row: the product and price it concerns, the Uid that logged it, its
 * transactionStatusID, amounts, producer and location text, and a brgyCode. Each of these four
 * keys sits beside a virtual navigation property that Entity Framework can load on demand.
 */
namespace POS.Models
{
    using System;
    
    public partial class inventroyLog
    {
        /// <summary>
        /// The only non-nullable value column; every other number and date here may be null.
        /// </summary>
        public int recNo { get; set; }
        public Nullable<int> transactionStatusID { get; set; }
        public string productID { get; set; }
        public string Uid { get; set; }
        public Nullable<System.DateTime> logDate { get; set; }
        public Nullable<decimal> deposit { get; set; }
        public string description { get; set; }
        public string producerID { get; set; }
        public string classType { get; set; }
        public string priceID { get; set; }
        public string producerName { get; set; }
        public Nullable<decimal> amount { get; set; }
        public string municipalityName { get; set; }
        public string barangayName { get; set; }
        public string purokName { get; set; }
        public Nullable<int> verified { get; set; }
        /// <summary>
        /// Kept as a bare number with no trefBrgy navigation on this class, so any join to that
        /// table has to be written in the query.
        /// </summary>
        public Nullable<int> brgyCode { get; set; }
    
        public virtual priceHistory priceHistory { get; set; }
        public virtual product product { get; set; }
        public virtual transactionStatu transactionStatu { get; set; }
        public virtual user user { get; set; }
    }
}
