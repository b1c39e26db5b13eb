/*
 * Names one status through transactionStatusID and transactionStatusDesc; inventroyLog and
 * ledgerDetail rows refer to it by that ID, and are reached through two collections the
 * constructor starts empty.
 */
namespace POS.Models
{
    using System.Collections.Generic;
    
    public partial class transactionStatu
    {
        public transactionStatu()
        {
            this.inventroyLogs = new HashSet<inventroyLog>();
            this.ledgerDetails = new HashSet<ledgerDetail>();
        }
    
        public int transactionStatusID { get; set; }
        public string transactionStatusDesc { get; set; }
    
        public virtual ICollection<inventroyLog> inventroyLogs { get; set; }
        public virtual ICollection<ledgerDetail> ledgerDetails { get; set; }
    }
}
