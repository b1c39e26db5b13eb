/*
 * Carries one sale line as a plain object; ledgerDetailsID, qty, productID, ledgerID, priceID,
 * pricePerKG and produceKG match ledgerDetail, while minusKGinOverAllStocks and price have no
 * column there.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure;

namespace POS.Models
{
    public class TransactionModel
    {
        public string ledgerDetailsID { get; set; }
        /// <summary>
        /// Non-nullable decimal, unlike ledgerDetail.qty, so an unset value reads as 0 rather than
        /// null.
        /// </summary>
        public decimal qty { get; set; }
        public string productID { get; set; }
        public string ledgerID { get; set; }
        public string priceID { get; set; }
        public decimal minusKGinOverAllStocks { get; set; }
        public decimal pricePerKG { get; set; }
        public decimal price { get; set; }
        public decimal produceKG { get; set; }
    }
}
