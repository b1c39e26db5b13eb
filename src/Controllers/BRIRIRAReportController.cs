/*
 * Serves two report pages and two JSON endpoints that summarise one day's ledger activity, all
 * through a single Entity Framework context that lives as long as the controller and is released
 * in Dispose. exampleCode and specificDate run the same query, one for today and one for a date
 * the caller supplies. Each filters ledgers to that day and builds a grand total, a breakdown per
 * product and price, and a kilo total. Json.NET then serializes the result, which also runs the
 * query. The response is an empty array when no ledger falls on the day, otherwise an array of one
 * object.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using POS.Models;

namespace POS.Controllers
{
    public class BRIRIRAReportController : Controller
    {
        /// <summary>
        /// All actions share this context for the controller's lifetime, and Dispose releases it.
        /// </summary>
        private POSEntities db = new POSEntities();
        // GET: BRIRIRAReport
        public ActionResult Transaction()
        {
            // Renders the view matching the action name without a model.
            return View();
        }

        public ActionResult InventoryEnd()
        {
            // Renders the view matching the action name without a model, as Transaction does.
            return View();
        }

        public ActionResult exampleCode()
        {
            // A local date at midnight, compared with TruncateTime, which strips the time in the
            // database, so every ledger logged at any hour today matches.
            var dt = DateTime.Now.Date;
            // The ledgers are already limited to one day, so grouping by their truncated date
            // yields at most one group. The query is deferred until serialization below.
            var data = db.ledgers
                .Where(d => DbFunctions.TruncateTime(d.logDate) == dt)
                .GroupBy(d => DbFunctions.TruncateTime(d.logDate))
                .Select(a => new
                {
                    grandTotal = (from ledD in db.ledgerDetails
                                  join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                                  where
                                      DbFunctions.TruncateTime(ledgerTrans.logDate) == dt &&
                                      ledD.transactionStatusID != 1004 && ledD.transactionStatusID != 1005 && ledD.product.categoryID == 1
                                  select ledD.pricePerKG * ledD.qty).Sum(),
                    dateToday = (DateTime) a.Key,
                    displayLed = a.Select(g => new
                    {
                        // Does not use g and re-queries every ledger of the day, so each ledger in
                        // the group would produce the same summary; Take(1) below keeps a single
                        // copy.
                        summariesReport = from ld in db.ledgers
                                          join LDD in db.ledgerDetails on ld.ledgerID equals LDD.ledgerID
                                          where
                                              DbFunctions.TruncateTime(ld.logDate) == dt &&
                                              LDD.transactionStatusID != 1004 && LDD.transactionStatusID != 1005 && LDD.product.categoryID == 1
                                          group LDD by new
                                          {
                                              // Price fields are part of the key, so one product
                                              // sold at two prices gives two rows. For example,
                                              // product 7 sold at 50 with qty 3 and at 60 with qty
                                              // 2 yields rows with qty 3 and qty 2.
                                              LDD.product.productID,
                                              LDD.product.productName,
                                              LDD.priceID,
                                              LDD.pricePerKG
                                          } into ledD
                                          select new
                                          {
                                              // categoryID, producePacksInKG and unit hold one
                                              // inner list per ledger detail in the group, drawn
                                              // from that product's price rows with the group's
                                              // priceID, so they serialize as nested arrays. For
                                              // example, two details at a price with 0.5 packs
                                              // give [[0.5],[0.5]].
                                              productID = ledD.Key.productID,
                                              productName = ledD.Key.productName,
                                              pricePerKG = ledD.Key.pricePerKG,
                                              categoryID = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.product.categoryID)),
                                              producePacksInKG = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.producePacksInKG)),
                                              unit = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.unit)),
                                              qty = ledD.Sum(d => d.qty)
                                          },
                        sumOfKilos = (from ledD2 in db.ledgerDetails
                                      from prodP2 in db.ProductPrices
                                      where
                                          ledD2.priceID == prodP2.priceID &&
                                          DbFunctions.TruncateTime(ledD2.ledger.logDate) == dt &&
                                          ledD2.transactionStatusID != 1004 && ledD2.transactionStatusID != 1005 && prodP2.product.categoryID == 1
                                      select ledD2.qty * prodP2.producePacksInKG).Sum()
                    }).Take(1)
                });
            // Enumerating the query happens here, so database errors surface at this call.
            // Properties that point back to an object already being written are skipped instead of
            // failing.
            var json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings() {ReferenceLoopHandling = ReferenceLoopHandling.Ignore});
            // The serialized string goes out unchanged with a JSON content type.
            return Content(json, "application/json");
        }

        /// <summary>
        /// searchD is a non-nullable parameter filled by model binding, so a request without a
        /// parsable value fails before the body runs.
        /// </summary>
        public ActionResult specificDate(DateTime searchD)
        {
            // grandTotal sums pricePerKG * qty over category 1 details, leaving out statuses 1004
            // and 1005. For example, 3 at 50 plus 2 at 20 gives 190. sumOfKilos sums qty *
            // producePacksInKG over the same details that have a price; 4 packs of 0.5 give 2.
            // Both totals cover the entire day, not a single ledger.
            var data = db.ledgers
                .Where(d => DbFunctions.TruncateTime(d.logDate) == DbFunctions.TruncateTime(searchD))
                .GroupBy(d => DbFunctions.TruncateTime(d.logDate))
                .Select(a => new
                {
                    grandTotal = (from ledD in db.ledgerDetails
                                  join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                                  where
                                      DbFunctions.TruncateTime(ledgerTrans.logDate) == DbFunctions.TruncateTime(searchD) &&
                                      ledD.transactionStatusID != 1004 && ledD.transactionStatusID != 1005 && ledD.product.categoryID == 1
                                  select ledD.pricePerKG * ledD.qty).Sum(),
                    dateToday = (DateTime) a.Key,
                    displayLed = a.Select(g => new
                    {
                        // Both sides of each date comparison are truncated, so any time part of
                        // searchD is ignored.
                        summariesReport = from ld in db.ledgers
                                          join LDD in db.ledgerDetails on ld.ledgerID equals LDD.ledgerID
                                          where
                                              DbFunctions.TruncateTime(ld.logDate) == DbFunctions.TruncateTime(searchD) &&
                                              LDD.transactionStatusID != 1004 && LDD.transactionStatusID != 1005 && LDD.product.categoryID == 1
                                          group LDD by new
                                          {
                                              // Same grouping as in exampleCode, keyed by product
                                              // and price, so each price of a product gets its own
                                              // row.
                                              LDD.product.productID,
                                              LDD.product.productName,
                                              LDD.priceID,
                                              LDD.pricePerKG
                                          } into ledD
                                          select new
                                          {
                                              // The three price-derived fields are nested arrays
                                              // with one inner list per detail, as in exampleCode.
                                              productID = ledD.Key.productID,
                                              productName = ledD.Key.productName,
                                              pricePerKG = ledD.Key.pricePerKG,
                                              categoryID = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.product.categoryID)),
                                              producePacksInKG = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.producePacksInKG)),
                                              unit = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.unit)),
                                              qty = ledD.Sum(d => d.qty)
                                          },
                        sumOfKilos = (from ledD2 in db.ledgerDetails
                                      from prodP2 in db.ProductPrices
                                      where
                                          ledD2.priceID == prodP2.priceID &&
                                          DbFunctions.TruncateTime(ledD2.ledger.logDate) == DbFunctions.TruncateTime(searchD) &&
                                          ledD2.transactionStatusID != 1004 && ledD2.transactionStatusID != 1005 && prodP2.product.categoryID == 1
                                      select ledD2.qty * prodP2.producePacksInKG).Sum()
                    }).Take(1)
                });
            // Serialization executes the query and skips reference loops, as in exampleCode.
            var json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            return Content(json, "application/json");
        }

        /// <summary>
        /// MVC calls this when the request is finished with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The context is touched only on an explicit dispose, not from a finalizer.
            if (disposing)
            {
                db.Dispose();
            }
            // The base controller's own cleanup runs in both cases.
            base.Dispose(disposing);
        }
    }
}
