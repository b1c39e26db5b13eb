/*
 * Maps one account, keyed by the string Uid, with uname, upass, name and contact text. The
 * ledgers, inventroyLog rows and NonVerifiedBeneficiary rows linked to it sit in three collections
 * that the constructor starts empty.
 */
namespace POS.Models
{
    using System.Collections.Generic;
    
    public partial class user
    {
        public user()
        {
            this.inventroyLogs = new HashSet<inventroyLog>();
            this.ledgers = new HashSet<ledger>();
            this.NonVerifiedBeneficiaries = new HashSet<NonVerifiedBeneficiary>();
        }
    
        public string Uid { get; set; }
        public string uname { get; set; }
        public string upass { get; set; }
        public string name { get; set; }
        public string contact { get; set; }
    
        public virtual ICollection<inventroyLog> inventroyLogs { get; set; }
        public virtual ICollection<ledger> ledgers { get; set; }
        public virtual ICollection<NonVerifiedBeneficiary> NonVerifiedBeneficiaries { get; set; }
    }
} 
