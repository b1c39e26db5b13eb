/*
 * Describes one producer under the integer prodID, with contact and business details kept as text.
 * Products linked to it through prodID sit in products1, which the constructor starts empty.
 */
namespace POS.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class producer
    {
        public producer()
        {
            this.products1 = new HashSet<product>();
        }
    
        public int prodID { get; set; }
        public string producerName { get; set; }
        public string owner { get; set; }
        public string address { get; set; }
        public Nullable<int> legalStatus { get; set; }
        /// <summary>
        /// Free text and not a relation; the linked product rows are in products1.
        /// </summary>
        public string products { get; set; }
        public string productDescription { get; set; }
        public string rawMaterialUsed { get; set; }
        public string natureOfBusiness { get; set; }
        public string employmentSize { get; set; }
        public string contactNo { get; set; }
        public string emailAddress { get; set; }
    
        public virtual ICollection<product> products1 { get; set; }
    }
}
