/*
 * Maps one line of a ledger: a product sold at a given priceID, with quantity, kilogram figures,
 * remarks and a classType. ledgerID, priceID, productID and transactionStatusID each back a
 * navigation property.
 */
namespace POS.Models
{
    using System;
    
    public partial class ledgerDetail
    {
        public string ledgerDetailsID { get; set; }
        public Nullable<decimal> qty { get; set; }
        public string productID { get; set; }
        public string ledgerID { get; set; }
        public string priceID { get; set; }
        public Nullable<int> transactionStatusID { get; set; }
        /// <summary>
        /// Every numeric column here is nullable, and C# arithmetic on nullable decimals gives null
        /// when any operand is null, so 2 + null yields null rather than 2.
        /// </summary>
        public Nullable<decimal> pricePerKG { get; set; }
        public Nullable<decimal> produceKG { get; set; }
        public Nullable<decimal> spoilageKG { get; set; }
        public Nullable<decimal> resikoKG { get; set; }
        public string remarks { get; set; }
        public string classType { get; set; }
    
        public virtual ledger ledger { get; set; }
        public virtual priceHistory priceHistory { get; set; }
        public virtual product product { get; set; }
        public virtual transactionStatu transactionStatu { get; set; }
    }
}
