/*
 * Builds a month's ledger summary as JSON for one month number, using ledgers, their detail rows
 * and product prices. The month filter compares only the month of logDate, so rows from every year
 * with that month are combined. Three figures come from separate subqueries that share the same
 * exclusions (product categoryID 1 and transactionStatusID 1004): a money total, per-product
 * quantities and a kilogram total. The query is deferred, so nothing reaches the database until it
 * is serialized.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;

using POS.Models;
using Newtonsoft.Json;


namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
 

        public ActionResult detailedLedgerReportPerMonthByMonth(int month)
        {
            // Every ledger in the filter has the same month, so grouping yields one group when
            // that month has ledgers and none otherwise; an empty month serializes as an empty
            // array.
            var customerLedgerListByMonth =
            (from ledTrans in db.ledgers.Where(d => d.logDate.Value.Month == month)
             group ledTrans by ledTrans.logDate.Value.Month into ledgerGroup//group the ledger transactions by month
             select new
             {

                 // Sums pricePerKG times qty over all qualifying detail rows of the month,
                 // independent of the group, e.g. qty 2 at 50 plus qty 1 at 30 gives 130.
                 grandTotal = (from q in db.ledgerDetails.Join(db.ledgers, ledD => ledD.ledgerID, ledgerTrans => ledgerTrans.ledgerID, (ledD, ledgerTrans) => new
                 {
                     ledD = ledD,
                     ledgerTrans = ledgerTrans
                 }).Where(h => h.ledgerTrans.logDate.Value.Month == month && h.ledD.product.categoryID != 1 && h.ledD.transactionStatusID != 1004)
                              select q.ledD.pricePerKG * q.ledD.qty).Sum(),

                 displayLed = (from g in ledgerGroup
                               select new
                               {
                                   // The projection is repeated for each ledger in the group, but
                                   // Take(1) below keeps just one copy, since every copy gives the
                                   // same month-wide result.
                                   summariesReport = from ld in db.ledgers
                                                     join LDD in db.ledgerDetails
                                                     on ld.ledgerID equals LDD.ledgerID
                                                     where LDD.ledger.logDate.Value.Month == month
                                                     && LDD.product.categoryID != 1
                                                     && LDD.transactionStatusID != 1004
                                                     group LDD by new { LDD.product.productID, LDD.product.productName, LDD.priceID, LDD.pricePerKG } into ledD
                                                     select new
                                                     {
                                                         // categoryID, producePacksInKG and unit are each a
                                                         // nested sequence, one inner list per detail row in
                                                         // the group, holding values from the product's
                                                         // prices whose priceID matches the group key.
                                                         productID = ledD.Key.productID,
                                                         productName = ledD.Key.productName,
                                                         pricePerKG = ledD.Key.pricePerKG,

                                                         categoryID = ledD.Select(q => q.product.ProductPrices
                                                             .Where(k => k.priceID == ledD.Key.priceID)
                                                             .Select(x => x.product.categoryID)),

                                                         /* get the price package description */
                                                         producePacksInKG = ledD.Select(q => q.product.ProductPrices
                                                             .Where(k => k.priceID == ledD.Key.priceID)
                                                             .Select(x => x.producePacksInKG)),
                                                         /* get the price package description */

                                                         /* get the unit description */
                                                         unit = ledD.Select(q => q.product.ProductPrices
                                                             .Where(k => k.priceID == ledD.Key.priceID)
                                                             .Select(x => x.unit)),
                                                         /* get the unit description */

                                                         qty = ledD.Sum(d => d.qty)
                                                     },

                                   sumOfKilos = (from ledD2 in db.ledgerDetails
                                                 from prodP2 in db.ProductPrices
                                                 where ledD2.priceID == prodP2.priceID
                                                 && ledD2.ledger.logDate.Value.Month == month
                                                 && prodP2.product.categoryID != 1 && ledD2.transactionStatusID != 1004
                                                 select ledD2.qty * prodP2.producePacksInKG).Sum()
                               }
                     ).Take(1)
             }
            );

            // Serializing enumerates the query, so the database work runs here;
            // ReferenceLoopHandling.Ignore makes the serializer skip any circular reference
            // instead of failing.
            string json = JsonConvert.SerializeObject(customerLedgerListByMonth,
                                       Newtonsoft.Json.Formatting.None,
                                       new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

           

            // Returns the JSON text with an application/json content type.
            return Content(json, "application/json");
        }
    }
}
