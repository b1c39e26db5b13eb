/*
 * Heads one transaction: ledgerID keys a set of ledgerDetail lines, Uid ties it to a user, and
 * logDate and CashAmount may be null. The constructor starts ledgerDetails empty so lines can be
 * added before saving.
 */
namespace POS.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class ledger
    {
        public ledger()
        {
            this.ledgerDetails = new HashSet<ledgerDetail>();
        }
    
        public string ledgerID { get; set; }
        public Nullable<System.DateTime> logDate { get; set; }
        public string Uid { get; set; }
        public Nullable<decimal> CashAmount { get; set; }
    
        public virtual user user { get; set; }
        public virtual ICollection<ledgerDetail> ledgerDetails { get; set; }
    }
}
