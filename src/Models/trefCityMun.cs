/*
 * Maps one row of a reference list with a non-nullable citymunCode, a description, and psgcCode,
 * regDesc and provCode numbers. Its child trefBrgy rows sit in trefBrgies, which the constructor
 * starts empty.
 */
namespace POS.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class trefCityMun
    {
        public trefCityMun()
        {
            this.trefBrgies = new HashSet<trefBrgy>();
        }
    
        public Nullable<int> id { get; set; }
        public Nullable<int> psgcCode { get; set; }
        public string cityMunDesc { get; set; }
        public Nullable<int> regDesc { get; set; }
        public Nullable<int> provCode { get; set; }
        public int citymunCode { get; set; }
    
        public virtual ICollection<trefBrgy> trefBrgies { get; set; }
    }
}
