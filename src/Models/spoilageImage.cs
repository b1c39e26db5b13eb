/*
 * Stores one image as bytes under an integer id, tied to a product by spoilageID.
 */
namespace POS.Models
{
    public partial class spoilageImage
    {
        public int id { get; set; }
        public string spoilageID { get; set; }
        public byte[] spoilageImage1 { get; set; }
    
        public virtual product product { get; set; }
    }
}
