/*
 * Serves a returns screen for recorded sales. It looks up one ledger with its line items and total
 * as JSON, and lists active products with their price entries as JSON. It also handles two posted
 * edits to a ledger line: removing a line adds the posted quantity back to the product's stocks
 * and the price entry's producePacks before deleting the line, while changing a line rewrites its
 * product, price and quantity and subtracts posted amounts from stock. All actions share one
 * POSEntities context per controller instance, each posted edit is persisted by one SaveChanges
 * call, and the context is released in Dispose.
 */
using Newtonsoft.Json;
using POS.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace POS.Controllers
{
    public class ReturnController : Controller
    {
        /// <summary>
        /// Every action reads and tracks changes through this single context, which Dispose
        /// releases.
        /// </summary>
        private POSEntities db = new POSEntities();

        [SessionTimeout]
        public ActionResult Purchase()
        {
            return View();
        }

        /// <summary>
        /// Returns a JSON array that is empty when no ledger matches searchD, and otherwise holds
        /// one object per matching ledger.
        /// </summary>
        public ActionResult loadLedger(string searchD)
        {
            var sale = (from led in db.ledgers
                            where led.ledgerID == searchD
                            select new
                            {
                                ledgerID = led.ledgerID,
                                logDate = led.logDate,
                                grandTotal = (from ledD in db.ledgerDetails
                                              join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                                              where ledgerTrans.ledgerID == searchD
                                              select (ledD.priceHistory.price * ledD.qty)).Sum(),
                                details = (from ledD in db.ledgerDetails
                                           from prodP in db.ProductPrices
                                           where led.ledgerID == ledD.ledgerID && ledD.priceID == prodP.priceID
                                           select new
                                           {
                                               ledgerDetailsID = ledD.ledgerDetailsID,
                                               productName = ledD.product.productName,
                                               qty = ledD.qty,
                                               price = ledD.priceHistory.price,
                                               producePacksInKG = prodP.producePacksInKG,
                                               unit = prodP.unit,
                                               productID = prodP.productID,
                                               priceID = prodP.priceID
                                           })
                            });

            string JSONresult;
            // Ignoring reference loops stops serialization from recursing through navigation
            // properties that point back to their parent.
            JSONresult = JsonConvert.SerializeObject(sale, Formatting.None,
                      new JsonSerializerSettings()
                      {
                          ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                      });

            return Content(JSONresult, "application/json");
        }

        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public String RemoveOrder(string ledgerDetailsID, string productID, decimal qtyToAdd, string priceID)
        {
            ledgerDetail itemRemove = db.ledgerDetails.FirstOrDefault(d => d.ledgerDetailsID == ledgerDetailsID);
            product itemUpMaster = db.products.FirstOrDefault(d => d.productID == productID);
            ProductPrice itemUpMasterPrice = db.ProductPrices.FirstOrDefault(d => d.priceID == priceID);

            if (itemRemove != null)
            {
                if (itemUpMaster != null)
                {
                    // qtyToAdd is added to both counters exactly as posted; for example, stocks of
                    // 10 and a qtyToAdd of 2.5 give 12.5.
                    itemUpMaster.stocks = itemUpMaster.stocks + qtyToAdd;
                }
                if (itemUpMasterPrice != null)
                {
                    itemUpMasterPrice.producePacks = itemUpMasterPrice.producePacks + qtyToAdd;
                }
                // Remove only marks the row, and SaveChanges below writes the stock updates and
                // the deletion together.
                db.ledgerDetails.Remove(itemRemove);
            }
            else
            {
                return "Error in the system";
            }

            db.SaveChanges();
            return "Deleted";
        }

        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public string changeProduct(string ledgerDetailsID, string priceID, string productID, int qty, decimal minusKGinOverAllStocks)
        {
            ledgerDetail itemToEdit = db.ledgerDetails.FirstOrDefault(d => d.ledgerDetailsID == ledgerDetailsID);
              if (itemToEdit != null)
              {
                  itemToEdit.priceID = priceID;
                  itemToEdit.productID = productID;
                  itemToEdit.qty = qty;
                  product itemUpMaster = db.products.FirstOrDefault(l => l.productID == productID);
                  if(itemUpMaster != null)
                  {
                      // minusKGinOverAllStocks lowers the product's overall stocks, while qty
                      // lowers the price entry's pack count; for example, 3 packs of 0.5 kg could
                      // be posted as qty 3 and minusKGinOverAllStocks 1.5.
                      itemUpMaster.stocks = itemUpMaster.stocks - minusKGinOverAllStocks;
                  }
                  
                  ProductPrice itemUpMasterPrice = db.ProductPrices.FirstOrDefault(pp => pp.priceID == priceID);
                  if(itemUpMasterPrice != null)
                  {
                      itemUpMasterPrice.producePacks = itemUpMasterPrice.producePacks - qty;
                  }
              }
              // Runs whether or not the detail was found, and the caller gets "Return" in both
              // cases.
              db.SaveChanges();

            return "Return";
        }


        public ActionResult loadProducts()
        {
            // The inner join on categories leaves out products with no matching category, and only
            // products with isActive set are listed.
            var products = (from get in db.products
                            join cat in db.categories on
                                get.categoryID equals cat.categoryID
                            where get.isActive == true
                            select new
                            {
                                productID = get.productID,
                                productName = get.productName,
                                picture = get.picture,
                                isActive = get.isActive,
                                stocks = get.stocks,
                                unit = get.unit,
                                spoilage = get.spoilage,
                                categoryList = new { categoryID = cat.categoryID, catName = cat.catName },
                                pricesH = (from pri in db.ProductPrices
                                           where get.productID == pri.productID && (pri.producePacks != null
                                               || pri.producePacks <= 0 && pri.isActive == true)
                                           select new
                                           {
                                               price = pri.priceHistory.price,
                                               priceID = pri.priceHistory.priceID,
                                               logDate = pri.priceHistory.logDate,
                                               productID = pri.productID,
                                               isActive = pri.isActive,
                                               producePacks = pri.producePacks,
                                               unit = pri.unit,
                                               producePacksInKG = pri.producePacksInKG,
                                               spoilageInPacks = pri.spoilageInPacks
                                           })
                            });


            var JSONresult = JsonConvert.SerializeObject(products, Formatting.None,
                      new JsonSerializerSettings()
                      {
                          ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                      });
            return Content(JSONresult, "application/json");
        }

        /// <summary>
        /// Disposing the context along with the controller releases its database resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
