/*
 * Serves a barcode page and a JSON feed of active products in category 1 for this point-of-sale
 * app. The feed query joins each product to its category and attaches its inventory log amounts,
 * this month's spoilage total and its price rows. The query is sent to the database only when the
 * serializer enumerates it. The result goes out as raw JSON text. The shared database context is
 * released when the controller is disposed.
 */
using POS.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public class GenerateController : Controller
    {
        /// <summary>
        /// One context per controller instance, used by the query and freed in Dispose.
        /// </summary>
        private POSEntities db = new POSEntities();
        [SessionTimeout]
        public ActionResult Barcode()
        {
            return View();
        }
        
        public ActionResult loadProducts()
        {
            // Read once so every month filter in the query compares against the same month and year.
            DateTime dt = DateTime.Now;

            // The inner join drops any product whose categoryID has no matching category row.
            var allProduct = (from get in db.products join cat in db.categories on get.categoryID equals cat.categoryID where get.isActive == true && get.categoryID==1 select new
            {
                get.productID,
                get.productName,
                get.picture,
                get.isActive,
                get.stocks,
                get.unit,
                get.spoilage,
                get.commodityId,
                get.producer.producerName,
                amount = get.inventroyLogs.Where(x => x.productID == get.productID).Select(a => a.amount),
                totalSpoil = db.ledgerDetails.Where(x => x.productID == get.productID
                     && x.ledger.logDate.Value.Month == dt.Month && x.ledger.logDate.Value.Year == dt.Year).Select(i => i.spoilageKG).Sum(),
                categoryList = new
                {
                    cat.categoryID,
                    cat.catName
                },
                
                pricesH = (from pri in db.ProductPrices where get.productID == pri.productID select new 
                { 
                    // Price, barcode and cost come through each ProductPrice's priceHistory
                    // navigation.
                    pri.priceHistory.price,
                    pri.priceHistory.priceID,
                    pri.priceHistory.logDate,
                    pri.productID,
                    pri.isActive,
                    pri.producePacks,
                    pri.unit,
                    pri.producePacksInKG,
                    spoilageInPacks = pri.product.ledgerDetails.Where(v=>v.priceID==pri.priceID 
                     && v.transactionStatusID == 1004
                     && v.ledger.logDate.Value.Month == dt.Month && v.ledger.logDate.Value.Year == dt.Year
                     && v.product.categoryID != 1).Select(x=>x.spoilageKG).Sum(),
                    pri.priceHistory.barcodeID,
                    pri.priceHistory.cost,
                   
                }),
            }) ;
            // Serializing runs the deferred query. Ignoring reference loops keeps the serializer
            // from failing on objects that point back to each other.
            var json = JsonConvert.SerializeObject(allProduct, Formatting.None,
                    new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    }
                );
            // Content sends the prebuilt string as is, so it is not serialized a second time.
            return Content(json, "application/json");
        }

        protected override void Dispose(bool disposing)
        {
            // Managed resources are freed only on an explicit Dispose call.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
