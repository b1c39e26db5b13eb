/*
 * Builds a JSON sales summary for an inclusive date range, compared by calendar day only. Ledgers
 * in the range are grouped under one constant key, so the result holds one summary object, or none
 * if no ledger falls in the range. Each summary holds a money total across all categories and one
 * entry with per-product quantities and a kilogram total, both leaving out category 1. All three
 * figures skip details with status 1002, 1003 or 1004.
 */
using POS.Models;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using Newtonsoft.Json;
using System.Web.Mvc;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        public ActionResult chartTableSellPerCom( DateTime startDate, DateTime endDate)
        {
            // Every row that passes the Where also makes the GroupBy key true, so at most one
            // group is formed.
            var summariesReport = db.ledgers
               .Where(d => DbFunctions.TruncateTime(d.logDate) >= startDate.Date && DbFunctions.TruncateTime(d.logDate) <= endDate.Date)
               .GroupBy(d => DbFunctions.TruncateTime(d.logDate) >= startDate.Date && DbFunctions.TruncateTime(d.logDate) <= endDate.Date);

            // grandTotal adds pricePerKG times qty for each counted detail; a detail at 50 per KG
            // with qty 2 adds 100.
            var displayLed = summariesReport.Select(a => new
            {
                grandTotal = (from ledD in db.ledgerDetails
                              join ledgerTrans in db.ledgers on ledD.ledgerID equals ledgerTrans.ledgerID
                              where DbFunctions.TruncateTime(ledgerTrans.logDate) >= startDate.Date && DbFunctions.TruncateTime(ledgerTrans.logDate) <= endDate.Date
                                    && ledD.transactionStatusID != 1002 && ledD.transactionStatusID != 1003 && ledD.transactionStatusID != 1004
                              select ledD.pricePerKG * ledD.qty).Sum(),
                displayLed = a.Select(g => new
                {
                    // This query does not use g, so every entry would be the same; the Take(1)
                    // below keeps only one.
                    summariesReport = from ld in db.ledgers
                                      join LDD in db.ledgerDetails on ld.ledgerID equals LDD.ledgerID
                                      where DbFunctions.TruncateTime(ld.logDate) >= startDate.Date && DbFunctions.TruncateTime(ld.logDate) <= endDate.Date
                                            && LDD.transactionStatusID != 1002 && LDD.transactionStatusID != 1003 && LDD.transactionStatusID != 1004 && LDD.product.categoryID != 1
                                      group LDD by new
                                      {
                                          // Rows are grouped by product, price, resikoKG and
                                          // classType together, so one product sold at two prices
                                          // gives two rows.
                                          productID = LDD.product.productID,
                                          productName = LDD.product.productName,
                                          priceID = LDD.priceID,
                                          pricePerKG = LDD.pricePerKG,
                                          resikoKG = LDD.resikoKG,
                                          classType = LDD.classType
                                      } into ledD
                                      select new
                                      {
                                          // The categoryID, producePacksInKG and unit fields are
                                          // nested collections per detail, read from the product
                                          // price that matches the group's priceID, not single
                                          // values.
                                          productID = ledD.Key.productID,
                                          productName = ledD.Key.productName,
                                          pricePerKG = ledD.Key.pricePerKG,
                                          resikoKG = ledD.Key.resikoKG,
                                          classType = ledD.Key.classType,
                                          categoryID = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.product.categoryID)),
                                          producePacksInKG = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.producePacksInKG)),
                                          unit = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.unit)),
                                          qty = ledD.Select(d => d.qty).Sum()
                                      },
                    sumOfKilos = (from ledD2 in db.ledgerDetails
                                  from prodP2 in db.ProductPrices
                                  where ledD2.priceID == prodP2.priceID && DbFunctions.TruncateTime(ledD2.ledger.logDate) >= startDate.Date && DbFunctions.TruncateTime(ledD2.ledger.logDate) <= endDate.Date && prodP2.product.categoryID != 1
                                        && ledD2.transactionStatusID != 1002 && ledD2.transactionStatusID != 1003 && ledD2.transactionStatusID != 1004
                                  select ledD2.qty * prodP2.producePacksInKG).Sum()
                }).Take(1)
            });

            // ReferenceLoopHandling.Ignore skips object cycles instead of throwing during
            // serialization.
            string result = JsonConvert.SerializeObject(displayLed, Formatting.None,  
       new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            // The body is a JSON array with at most one element.
            return Content(result, "application/json");
        }


    }
}
