/*
 * Builds a JSON report of bulk sales for one calendar day. Ledgers are filtered to the date part
 * of searchD and grouped by that date, so there is at most one group. For that group, one query
 * gives a grand total of price times quantity over the day's detail lines, skipping status IDs
 * 1002, 1003 and 1004. Other queries give a per-product summary and a total of kilos, which also
 * skip category 1. The result is serialized with Newtonsoft.Json and returned as application/json.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using System.Data;
using System.Data.Entity;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Only the date part of searchD is used, so any time of day matches the whole day. A day
        /// with no ledgers yields an empty JSON array.
        /// </summary>
        public ActionResult specificDateBulkSales(DateTime searchD)
        {
            // grandTotal is a separate subquery over every detail line of the day, not over the
            // group's members. Unlike the summary, it keeps category 1 lines.
            var list = db.ledgers.Where(d => System.Data.Entity.DbFunctions.TruncateTime(d.logDate) == System.Data.Entity.DbFunctions.TruncateTime(searchD)).GroupBy(d => System.Data.Entity.DbFunctions.TruncateTime(d.logDate)).Select(a => new
            {
                grandTotal = (from ledD in db.ledgerDetails
                              join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                              where System.Data.Entity.DbFunctions.TruncateTime(ledgerTrans.logDate) == System.Data.Entity.DbFunctions.TruncateTime(searchD) && ledD.transactionStatusID != 1002 && ledD.transactionStatusID != 1003 && ledD.transactionStatusID != 1004
                              select ledD.pricePerKG * ledD.qty).Sum(),
                dateToday = (DateTime)a.Key,

                displayLed = a.Select(g => new
                {
                    // Take(1) leaves displayLed with one element; its subqueries ignore g.
                    // sumOfKilos adds qty times producePacksInKG for each price match, e.g. qty 4
                    // at 2.5 gives 10.
                    summariesReport = (from ld in db.ledgers
                                       join LDD in db.ledgerDetails on ld.ledgerID equals LDD.ledgerID
                                       where System.Data.Entity.DbFunctions.TruncateTime(ld.logDate) == System.Data.Entity.DbFunctions.TruncateTime(searchD) && LDD.transactionStatusID != 1002 && LDD.transactionStatusID != 1003 && LDD.transactionStatusID != 1004 && LDD.product.categoryID != 1
                                       group LDD by new { LDD.product.productID, LDD.product.productName, LDD.priceID, LDD.pricePerKG, LDD.resikoKG, LDD.classType } into ledD
                                       select new
                                       {
                                           // categoryID, producePacksInKG and unit are nested
                                           // sequences, one inner list per detail line. qty sums
                                           // the group, so lines of 3 and 2 give 5.
                                           productID = ledD.Key.productID,
                                           productName = ledD.Key.productName,
                                           pricePerKG = ledD.Key.pricePerKG,
                                           resikoKG = ledD.Key.resikoKG,
                                           classType = ledD.Key.classType,
                                           categoryID = ledD.Select(q => (from k in q.product.ProductPrices where k.priceID == ledD.Key.priceID select k).Select(x => x.product.categoryID)),
                                           producePacksInKG = ledD.Select(q => (from k in q.product.ProductPrices where k.priceID == ledD.Key.priceID select k).Select(x => x.producePacksInKG)),
                                           unit = ledD.Select(q => (from k in q.product.ProductPrices where k.priceID == ledD.Key.priceID select k).Select(x => x.unit)),
                                           qty = ledD.Select(d => d.qty).Sum()
                                       }),
                    sumOfKilos = (from ledD2 in db.ledgerDetails
                                  from prodP2 in db.ProductPrices
                                  where ledD2.priceID == prodP2.priceID && System.Data.Entity.DbFunctions.TruncateTime(ledD2.ledger.logDate) == System.Data.Entity.DbFunctions.TruncateTime(searchD) && prodP2.product.categoryID != 1
                                        && ledD2.transactionStatusID != 1002 && ledD2.transactionStatusID != 1003 && ledD2.transactionStatusID != 1004
                                  select ledD2.qty * prodP2.producePacksInKG).Sum()
                }).Take(1)
            });

            // The deferred query runs here, during serialization, and reference loops are skipped
            // rather than followed.
            string json = JsonConvert.SerializeObject(list, Formatting.None,
                                   new JsonSerializerSettings()
                                   {
                                       ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                                   });

            return Content(json, "application/json");


        }
    }
}
