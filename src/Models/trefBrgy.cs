/*
 * Maps one row of a reference list with a non-nullable brgyCode, a description, and regCode,
 * provCode and citymunCode numbers. The trefCityMun navigation points to its parent row, and the
 * NonVerifiedBeneficiary rows that refer to it sit in a collection started empty.
 */
namespace POS.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class trefBrgy
    {
        public trefBrgy()
        {
            this.NonVerifiedBeneficiaries = new HashSet<NonVerifiedBeneficiary>();
        }
    
        public Nullable<int> id { get; set; }
        public int brgyCode { get; set; }
        public string brgyDesc { get; set; }
        public Nullable<int> regCode { get; set; }
        public Nullable<int> provCode { get; set; }
        public Nullable<int> citymunCode { get; set; }
    
        public virtual ICollection<NonVerifiedBeneficiary> NonVerifiedBeneficiaries { get; set; }
        public virtual trefCityMun trefCityMun { get; set; }
    }
}
