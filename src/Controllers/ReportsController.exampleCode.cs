/*
 * Builds a JSON summary of today's ledger activity from one deferred LINQ to Entities query.
 * Ledgers are matched on the calendar day of logDate and grouped by that day, so the result holds
 * one group or none. Each figure inside the group is computed from fresh subqueries over all of
 * today's rows. Every subquery repeats the same exclusions on transactionStatusID and product
 * category. Json.NET then serializes the result and returns it as application/json.
 */
using Newtonsoft.Json;
using POS.Models;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Returns a JSON array that is empty when no ledger is dated today, and otherwise holds a
        /// single element.
        /// </summary>
        public ActionResult exampleCode()
        {
            // Uses server local time with the time part dropped, so TruncateTime(logDate) matches
            // any time on the same day.
            DateTime date = DateTime.Now.Date;

            // displayLed is cut to its first item, so the breakdown appears once however many
            // ledgers are in the group. grandTotal sums pricePerKG times qty, so 2.5 × 4 gives 10.
            // Rows are grouped by product and priceID, so one product sold at two prices gives two
            // rows. sumOfKilos adds qty times producePacksInKG, matched on priceID, so 3 × 0.5
            // gives 1.5.
            var summary = db.ledgers.Where(d => DbFunctions.TruncateTime(d.logDate) == date).GroupBy(d => DbFunctions.TruncateTime(d.logDate))
                .Select(
                name => new
                {
                    grandTotal = db.ledgerDetails
                            .Join(db.ledgers, ledD => ledD.ledgerID, ledgerTrans => ledgerTrans.ledgerID, ((ledD, ledgerTrans) => new { ledD, ledgerTrans }))
                            .Where(x => DbFunctions.TruncateTime(x.ledgerTrans.logDate) == date && x.ledD.transactionStatusID != 1004 && x.ledD.transactionStatusID != 1005 && x.ledD.product.categoryID != 1)
                            .Select(x => x.ledD.pricePerKG * x.ledD.qty)
                            .Sum(),
                    dateToday = (DateTime)name.Key,
                    displayLed = name.Select(g => new
                    {
                        summariesReport = db.ledgers
                            .Join(db.ledgerDetails, ld => ld.ledgerID, LDD => LDD.ledgerID, ((ld, LDD) => new { ld, LDD }))
                            .Where(x => DbFunctions.TruncateTime(x.ld.logDate) == date && x.LDD.transactionStatusID != 1004 && x.LDD.transactionStatusID != 1005 && x.LDD.product.categoryID != 1)
                            .GroupBy(x => new { x.LDD.product.productID, x.LDD.product.productName, x.LDD.priceID, x.LDD.pricePerKG, x.LDD.product.unit },
                                x => x.LDD)
                            .Select(ledD => new
                            {
                                productID = ledD.Key.productID,
                                productName = ledD.Key.productName,
                                unit = ledD.Key.unit,
                                pricePerKG = ledD.Key.pricePerKG,
                                categoryID = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.product.categoryID)),
                                producePacksInKG = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.producePacksInKG)),
                                units = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.unit)),
                                qty = ledD.Select(d => d.qty).Sum()
                            }),
                        sumOfKilos = db.ledgerDetails
                            .SelectMany(ledD2 => db.ProductPrices, (ledD2, prodP2) => new { ledD2, prodP2 })
                            .Where(x => x.ledD2.priceID == x.prodP2.priceID && DbFunctions.TruncateTime(x.ledD2.ledger.logDate) == date && x.prodP2.product.categoryID != 1
                                && x.ledD2.transactionStatusID != 1004 && x.ledD2.transactionStatusID != 1005)
                            .Select(x => x.ledD2.qty * x.prodP2.producePacksInKG)
                            .Sum()
                    }).Take(1)
                });

            // The query runs against the database here, when the serializer enumerates it. Ignore
            // skips any reference that would loop back to an object already being written.
            string json = JsonConvert.SerializeObject(summary, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

            // Content sends the string unchanged with the given content type, so nothing is
            // encoded twice.
            return Content(json, "application/json");
        }
    }
}
