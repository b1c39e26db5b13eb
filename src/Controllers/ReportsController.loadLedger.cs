/*
 * Builds today's sales ledger summary as JSON by filtering ledgers logged on the current date and
 * grouping them by day. Each group gets a grand total, per-product quantity summaries and a kilo
 * total, all computed from ledger details joined with product prices. The query stays unexecuted
 * until Json.NET enumerates it during serialization.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Web.Mvc;
using Newtonsoft.Json;
using POS.Models;


namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        public ActionResult loadLedger()
        {
            // Date drops the time of day, so comparing it with TruncateTime matches every entry
            // from today by server local time.
            var dt = DateTime.Now.Date;

            // All rows share today's date, so at most one group is produced; with no ledgers today
            // the JSON is an empty array.
            var queryLedgerOriginal = db.ledgers.Where(d => DbFunctions.TruncateTime(d.logDate) == dt)
                                     .GroupBy(d => DbFunctions.TruncateTime(d.logDate))
            .Select(a => new
            {
                grandTotal = (from ledD in db.ledgerDetails
                              join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                              where DbFunctions.TruncateTime(ledgerTrans.logDate) == dt
                              select ledD.priceHistory.price * ledD.qty).Sum(),
                dateToday = (DateTime)a.Key,
                displayLed = a.Select(g => new
                {
                    // This summary covers all of today's details rather than the ledger g alone,
                    // so each ledger would repeat it; Take(1) keeps one copy.
                    summariesReport = from ledD in db.ledgerDetails
                                      from prodP in db.ProductPrices
                                      where ledD.priceID == prodP.priceID && DbFunctions.TruncateTime(ledD.ledger.logDate) == dt
                                      group ledD by new
                                      {
                                          ledD.product.productID,
                                          ledD.product.productName,
                                          prodP.unit,
                                          prodP.producePacksInKG,
                                          ledD.priceHistory.price
                                      } into ledGroup
                                      select new
                                      {
                                          // The per-group sumOfKilos skips categoryID 1 and
                                          // multiplies qty by producePacksInKG, so qty 3 with
                                          // producePacksInKG 0.5 gives 1.5.
                                          productID = ledGroup.Key.productID,
                                          productName = ledGroup.Key.productName,
                                          unit = ledGroup.Key.unit,
                                          producePacksInKG = ledGroup.Key.producePacksInKG,
                                          price = ledGroup.Key.price,
                                          qty = ledGroup.Select(d => d.qty).Sum(),
                                          sumOfKilos = ledGroup.Where(p => p.product.categoryID != 1 && DbFunctions.TruncateTime(p.ledger.logDate) == dt)
                                                  .Sum(d => d.qty * ledGroup.Key.producePacksInKG)
                                      },
                    sumOfKilos = (from ledD2 in db.ledgerDetails
                                  from prodP2 in db.ProductPrices
                                  where ledD2.priceID == prodP2.priceID && DbFunctions.TruncateTime(ledD2.ledger.logDate) == dt && prodP2.product.categoryID != 1
                                  select ledD2.qty * prodP2.producePacksInKG).Sum()
                })
                .Take(1)
            });

            // Circular references are skipped instead of making serialization throw.
            var jss = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            var jsonLedgerOriginal = JsonConvert.SerializeObject(queryLedgerOriginal, Formatting.None, jss);
            // The serialized string is returned as-is with a JSON content type.
            return this.Content(jsonLedgerOriginal, "application/json");
        }
    }
}
