/*
 * Builds a JSON summary of today's sales from the ledger tables. One query groups today's ledgers
 * by date, then computes a grand total, a per-product summary and total kilos. Every part leaves
 * out detail rows whose transactionStatusID is 1002, 1003 or 1004.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// The result is an array with at most one element, because all of today's ledgers share
        /// one truncated date; a day with no ledgers gives an empty array.
        /// </summary>
        public ActionResult BulkSalesINV()
        {
            // This is midnight, server-local time. It is compared with TruncateTime(logDate) so
            // that entries from any time of day match.
            var dt = DateTime.Now.Date;

            // grandTotal sums pricePerKG times qty and includes category 1 products, which
            // summariesReport and sumOfKilos leave out. summariesReport sums qty per product and
            // price key, so rows with qty 3 and 5 give 8. sumOfKilos multiplies qty by the
            // matching producePacksInKG, so 4 at 2.5 gives 10. Take(1) keeps one displayLed entry,
            // since the inner queries ignore g.
            var info = db.ledgers.Where(d => DbFunctions.TruncateTime(d.logDate) == dt).GroupBy(d => DbFunctions.TruncateTime(d.logDate)).Select(a => new
            {
                grandTotal = db.ledgerDetails.Join(db.ledgers, ledD => ledD.ledgerID, ledgerTrans => ledgerTrans.ledgerID, (ledD, ledgerTrans) => new { ledD, ledgerTrans }).Where(h => DbFunctions.TruncateTime(h.ledgerTrans.logDate) == dt && h.ledD.transactionStatusID != 1002 && h.ledD.transactionStatusID != 1003 && h.ledD.transactionStatusID != 1004).Select(z => z.ledD.pricePerKG * z.ledD.qty).Sum(),
                dateToday = (DateTime)a.Key,
                displayLed = a.Select(g => new
                {
                    summariesReport = db.ledgers.Join(db.ledgerDetails, ld => ld.ledgerID, LDD => LDD.ledgerID, (ld, LDD) => new { ld, LDD }).Where(h => DbFunctions.TruncateTime(h.ld.logDate) == dt && h.LDD.transactionStatusID != 1002 && h.LDD.transactionStatusID != 1003 && h.LDD.transactionStatusID != 1004 && h.LDD.product.categoryID != 1).GroupBy(h => new
                    {
                        productID = h.LDD.product.productID,
                        productName = h.LDD.product.productName,
                        priceID = h.LDD.priceID,
                        pricePerKG = h.LDD.pricePerKG,
                        resikoKG = h.LDD.resikoKG,
                        classType = h.LDD.classType
                    }, h => h.LDD).Select(ledD => new
                    {
                        productID = ledD.Key.productID,
                        productName = ledD.Key.productName,
                        pricePerKG = ledD.Key.pricePerKG,
                        resikoKG = ledD.Key.resikoKG,
                        classType = ledD.Key.classType,
                        categoryID = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.product.categoryID)),
                        producePacksInKG = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.producePacksInKG)),
                        unit = ledD.Select(q => q.product.ProductPrices.Where(k => k.priceID == ledD.Key.priceID).Select(x => x.unit)),
                        qty = ledD.Select(d => d.qty).Sum()
                    }),
                    sumOfKilos = db.ledgerDetails.SelectMany(ledD2 => db.ProductPrices, (ledD2, prodP2) => new { ledD2, prodP2 }).Where(h => h.ledD2.priceID == h.prodP2.priceID && DbFunctions.TruncateTime(h.ledD2.ledger.logDate) == dt && h.prodP2.product.categoryID != 1 && h.ledD2.transactionStatusID != 1002 && h.ledD2.transactionStatusID != 1003 && h.ledD2.transactionStatusID != 1004).Select(h => h.ledD2.qty * h.prodP2.producePacksInKG).Sum()
                }).Take(1)
            });

            // Serializing enumerates the IQueryable, so the database query runs here. Ignore skips
            // any reference that loops back to an object already being written.
            string jsonObj = JsonConvert.SerializeObject(info, Formatting.None, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });

            // The serialized string is sent unchanged as the response body, with a JSON content
            // type.
            return Content(jsonObj, "application/json");
        }
    }
}
