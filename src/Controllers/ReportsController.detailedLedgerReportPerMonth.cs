/*
 * Builds today's ledger report as JSON from the database and returns it. One LINQ query groups
 * today's ledgers by date and, for that day, computes a price total, a per-product quantity
 * summary and a total in kilos. The query runs when Json.NET enumerates it during serialization.
 */
using Newtonsoft.Json;
using POS.Models;
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using static System.Data.Entity.DbFunctions;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {

        public ActionResult detailedLedgerReportPerMonth()
        {
            // Midnight of today; TruncateTime drops the time part of logDate in the query, so any
            // entry logged today matches.
            DateTime returnDT = DateTime.Now.Date;

            // Only today's ledgers pass the filter, so there is at most one group, and an empty
            // array when nothing was logged. grandTotal sums pricePerKG times qty, leaving out
            // category 1 products and status 1004 details. summariesReport leaves out only status
            // 1004 and groups by product, price id and price, summing qty. sumOfKilos pairs each
            // detail with its price row by priceID and adds qty times producePacksInKG, so qty 4
            // at 0.25 adds 1. Take(1) keeps one displayLed entry per group.
            var ready = db.ledgers.Where(d => TruncateTime(d.logDate) == returnDT).GroupBy(d => TruncateTime(d.logDate)).Select(a => new {
                grandTotal = db.ledgerDetails.Join(db.ledgers, ledD => ledD.ledgerID, ledgerTrans => ledgerTrans.ledgerID, (ledD, ledgerTrans) => new { ledD, ledgerTrans })
                            .Where(t => TruncateTime(t.ledgerTrans.logDate) == returnDT && t.ledD.product.categoryID != 1 && t.ledD.transactionStatusID != 1004)
                            .Select(t => t.ledD.pricePerKG * t.ledD.qty).Sum(),
                dateToday = (DateTime)a.Key,
                displayLed = a.Select(g => new
                {
                    summariesReport = db.ledgers.Join(db.ledgerDetails, ld => ld.ledgerID, LDD => LDD.ledgerID, (ld, LDD) => new { ld, LDD })
                            .Where(t => TruncateTime(t.ld.logDate) == returnDT && t.LDD.transactionStatusID != 1004)
                            .GroupBy(t => new {
                                productID = t.LDD.product.productID,
                                productName = t.LDD.product.productName,
                                priceID = t.LDD.priceID,
                                pricePerKG = t.LDD.pricePerKG,
                            }, t => t.LDD)
                            .Select(ledD => new
                            {
                                productID = ledD.Key.productID,
                                productName = ledD.Key.productName,
                                pricePerKG = ledD.Key.pricePerKG,
                                categoryID = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.product.categoryID)),
                                producePacksInKG = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.producePacksInKG)),
                                unit = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.unit)),
                                qty = ledD.Select(d => d.qty).Sum(),
                            }),
                    sumOfKilos = db.ledgerDetails.SelectMany(ledD2 => db.ProductPrices, (ledD2, prodP2) => new { ledD2, prodP2 })
                            .Where(t => t.ledD2.priceID == t.prodP2.priceID && TruncateTime(t.ledD2.ledger.logDate) == returnDT && t.prodP2.product.categoryID != 1 && t.ledD2.transactionStatusID != 1004)
                            .Select(t => t.ledD2.qty * t.prodP2.producePacksInKG).Sum()
                }).Take(1)
            });

            // Ignore skips any property that leads back to an object already being written,
            // instead of failing on the loop.
            string json = JsonConvert.SerializeObject(ready, Formatting.None,
                        new JsonSerializerSettings()
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });
            // The text is already JSON, so it is returned as is with the JSON content type.
            return Content(json, "application/json");
        }
    }
}
