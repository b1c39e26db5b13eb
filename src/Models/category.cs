/*
 * Groups products under an integer categoryID; the constructor starts products as an empty set so
 * a new instance can take products without a null check.
 */
namespace POS.Models
{
    using System.Collections.Generic;
    
    public partial class category
    {
        public category()
        {
            this.products = new HashSet<product>();
        }
    
        public int categoryID { get; set; }
        public string catName { get; set; }
    
        public virtual ICollection<product> products { get; set; }
    }
}
