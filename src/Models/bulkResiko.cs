/*
 * Carries one bulk entry tied to a ledger line by ledgerDetailsID, productID and ledgerID, along
 * with the weight, count, amount, description and date values held in its txt-prefixed fields and
 * a classType.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure;

namespace POS.Models
{
    public class bulkResiko
    {
        
        public string ledgerDetailsID { get; set; }
        public string productID { get; set; }
        public string ledgerID { get; set; }
        public decimal txtKGresiko { get; set; }
        public decimal txtResiko { get; set; }
        public decimal txtAmount { get; set; }
        public string txtDescriptionresika { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset date is DateTime.MinValue.
        /// </summary>
        public DateTime txtDateResika { get; set; }

        public string classType { get; set; }

    }
}
