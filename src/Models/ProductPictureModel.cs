/*
 * Binds a form upload to a product, with productID choosing the product and picture holding the
 * posted file.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure;
using System.Web;

namespace POS.Models
{
    public class ProductPictureModel
    {
        public string productID { get; set; }
        public HttpPostedFileBase picture { get; set; }
    }
}
