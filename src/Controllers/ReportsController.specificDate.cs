/*
 * Builds a one-day summary of ledger records for the date in searchD and returns it as JSON. The
 * outer query groups that day's ledgers by day. For the group it computes a money total, a
 * per-product breakdown and a kilo total. Each of these re-queries ledger details for the same day
 * and excludes transaction statuses 1004 and 1005 and products in category 1. The query runs when
 * Json.NET enumerates it during serialization.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Only the calendar day of searchD matters, because TruncateTime drops the time on the
        /// database side, so an afternoon value matches every ledger logged that day.
        /// </summary>
        public ActionResult specificDate(DateTime searchD)
        {
            // The where clause limits rows to one day, so grouping by the truncated date gives at
            // most one group. With no ledgers that day the response is an empty JSON array.
            var tranSummary = from d in db.ledgers
                              where DbFunctions.TruncateTime(d.logDate) == DbFunctions.TruncateTime(searchD)
                              group d by DbFunctions.TruncateTime(d.logDate) into g
                              select new // g is grouping of Orders by DAY
                              {
                                  // grandTotal does not use g's rows; it joins details to ledgers
                                  // again and sums pricePerKG times qty, so lines of 50×2 and 30×1
                                  // give 130.
                                  grandTotal = (from ledD in db.ledgerDetails
                                                join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                                                where DbFunctions.TruncateTime(ledgerTrans.logDate) == DbFunctions.TruncateTime(searchD)
                                                && ledD.transactionStatusID != 1004 && ledD.transactionStatusID != 1005
                                                && ledD.product.categoryID !=1 //needs to include categoryID is NOT 1
                                                select ledD.pricePerKG * ledD.qty
                                              ).Sum(),
                                  dateToday = (DateTime)g.Key,
                                  displayLed = (from led in g
                                                select new
                                                {
                                                    // displayLed makes one entry per ledger, but Take(1)
                                                    // keeps only the first, and its contents never use
                                                    // led. summariesReport groups details by product,
                                                    // priceID and price and sums qty per group.
                                                    // categoryID, producePacksInKG and unit come out as
                                                    // nested lists, one inner list per detail row, taken
                                                    // from the ProductPrices rows with the group's
                                                    // priceID. sumOfKilos multiplies each detail's qty
                                                    // by producePacksInKG from the price row with the
                                                    // same priceID, so qty 3 at 0.5 adds 1.5.
                                                    summariesReport = (from ld in db.ledgers
                                                                       join LDD in db.ledgerDetails on ld.ledgerID equals LDD.ledgerID
                                                                       where DbFunctions.TruncateTime(ld.logDate) == DbFunctions.TruncateTime(searchD)
                                                                       && LDD.transactionStatusID != 1004 && LDD.transactionStatusID != 1005
                                                                       && LDD.product.categoryID != 1
                                                                       group LDD by new { LDD.product.productID, 
                                                                           LDD.product.productName, LDD.priceID, LDD.pricePerKG })
                                                                      .Select(ledD => new
                                                                      {
                                                                          productID= ledD.Key.productID, productName=ledD.Key.productName, pricePerKG= ledD.Key.pricePerKG,
                                                                          categoryID= ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x=> x.product.categoryID)),
                                                                          producePacksInKG= ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x=> x.producePacksInKG)),
                                                                          unit= ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x=> x.unit)),
                                                                          qty= ledD.Sum(d=>d.qty),
                                                                           }),
                                                    sumOfKilos = (from ledD2 in db.ledgerDetails
                                                                  from prodP2 in db.ProductPrices
                                                                  where ledD2.priceID == prodP2.priceID
                                                                  && DbFunctions.TruncateTime(ledD2.ledger.logDate) == DbFunctions.TruncateTime(searchD)
                                                                  && prodP2.product.categoryID != 1
                                                                  && ledD2.transactionStatusID != 1004 && ledD2.transactionStatusID != 1005

                                                                  select ledD2.qty * prodP2.producePacksInKG
                                                                 ).Sum()
                                                }).Take(1)
                              };

            // ReferenceLoopHandling.Ignore skips any reference that loops back to an object
            // already being written. Formatting.None writes compact output.
            var result = JsonConvert.SerializeObject(tranSummary, Newtonsoft.Json.Formatting.None,
                   new JsonSerializerSettings
                   {
                       ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                   });
            // Content sends the Json.NET string unchanged with a JSON content type.
            return Content(result, "application/json");
        }
    }
}
