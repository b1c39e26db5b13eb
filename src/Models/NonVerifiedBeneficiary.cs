namespace POS.Models
{
    using System;
    
    public partial class NonVerifiedBeneficiary
    {
        /// <summary>
        /// A beneficiary not yet verified, placed in a barangay and entered by a user.
        /// </summary>
        public int beneficiaryID { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string middlename { get; set; }
        public Nullable<int> brgyCode { get; set; }
        public string Uid { get; set; }
    
        public virtual trefBrgy trefBrgy { get; set; }
        public virtual user user { get; set; }
    }
}
