/*
 * Builds a JSON sales and inventory summary for the current month from ledger and ledger-detail
 * records, leaving out products whose categoryID is 1. A single LINQ query through db filters
 * ledgers to this month and year and groups them by month, so it yields at most one group. Each
 * group carries a grand sales total and one summary object with per-product rows and a kilo total.
 * The query is run when it is serialized with Newtonsoft.Json, and the text is returned as the
 * response.
 */
using POS.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// The response is a JSON array with at most one element, because the ledgers are filtered
        /// to one month and year before grouping by month; if no ledger falls in this month the
        /// array is empty.
        /// </summary>
        public ActionResult inventoryEndCall()
        {
            // The month and year of this local server date are used; the day is not.
            var dt = DateTime.Now.Date;

            // The month-based totals below cover this month of this year only.
            var displayLed =
                from d in db.ledgers
                where d.logDate.Value.Month == dt.Month && d.logDate.Value.Year == dt.Year
                group d by d.logDate.Value.Month into a
                select new
                {
                    // Sums pricePerKG times qty over this month's details, not only the group's
                    // rows; for example, qty 3 at 50 plus qty 2 at 20 gives 190.
                    grandTotal = (from ledD in db.ledgerDetails
                                  join ledgerTrans in db.ledgers
                                  on ledD.ledgerID equals ledgerTrans.ledgerID
                                  where ledgerTrans.logDate.Value.Month == dt.Month && ledgerTrans.logDate.Value.Year == dt.Year && ledD.product.categoryID != 1
                                  select ledD.pricePerKG * ledD.qty).Sum(),
                    Month = a.Key,
                    displayLed = (from g in a
                                  select new
                                  {
                                      // Pairing every ledger detail with every product price and
                                      // keeping pairs with equal priceID acts as an inner join, so
                                      // a detail with no matching price row drops out of the
                                      // summary.
                                      summariesReport = from ledD in db.ledgerDetails
                                                        from prodP in db.ProductPrices
                                                        where prodP.product.categoryID != 1 && ledD.priceID == prodP.priceID
                                                              && ledD.ledger.logDate.Value.Month == dt.Month && ledD.ledger.logDate.Value.Year == dt.Year
                                                        group ledD by new
                                                        {
                                                            // Because the key also holds unit, price, stocks and
                                                            // spoilage, one product sold at two prices yields
                                                            // two summary rows.
                                                            productID = ledD.product.productID,
                                                            productName = ledD.product.productName,
                                                            unit = prodP.unit,
                                                            producePacksInKG = prodP.producePacksInKG,
                                                            price = ledD.priceHistory.price,
                                                            stocks = prodP.product.stocks,
                                                            spoilage = prodP.product.spoilage,
                                                            categoryID = prodP.product.categoryID
                                                        }
                                                        into grp
                                                        select new
                                                        {
                                                            // qty adds the group's quantities, and sumOfKilos
                                                            // multiplies each by the group's producePacksInKG
                                                            // (qty 4 and 6 at 0.5 give 5); its Where repeats
                                                            // filters the group already meets. PackSpoilage adds
                                                            // spoilageInPacks over every price row of the
                                                            // product, with no month filter.
                                                            productID = grp.Key.productID,
                                                            productName = grp.Key.productName,
                                                            unit = grp.Key.unit,
                                                            producePacksInKG = grp.Key.producePacksInKG,
                                                            price = grp.Key.price,
                                                            stocks = grp.Key.stocks,
                                                            spoilage = grp.Key.spoilage,
                                                            categoryID = grp.Key.categoryID,
                                                            grandTotalSalesPerProd = db.ledgerDetails
                                                                .Where(i => i.productID == grp.Key.productID)
                                                                .Sum(d => d.qty * d.pricePerKG),
                                                            PackSpoilage = db.ProductPrices
                                                                .Where(x => x.productID == grp.Key.productID)
                                                                .Sum(d => d.spoilageInPacks),
                                                            qty = (from d in grp
                                                                   select d.qty).Sum(),
                                                            sumOfKilos = grp
                                                                .Where(p => p.product.categoryID != 1
                                                                            && p.ledger.logDate.Value.Month == dt.Month && p.ledger.logDate.Value.Year == dt.Year)
                                                                .Sum(d => d.qty * grp.Key.producePacksInKG)
                                                        },
                                      sumOfKilos = (from ledD2 in db.ledgerDetails
                                                    from prodP2 in db.ProductPrices
                                                    where ledD2.priceID == prodP2.priceID
                                                          && ledD2.ledger.logDate.Value.Month == dt.Month && ledD2.ledger.logDate.Value.Year == dt.Year
                                                          && prodP2.product.categoryID != 1
                                                    select ledD2.qty * prodP2.producePacksInKG).Sum()
                                  }).Take(1)
                };

            // Serializing the query enumerates it, so the database is read here; Ignore makes the
            // serializer skip a property that would point back to an object already being written
            // instead of throwing.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(displayLed, new Newtonsoft.Json.JsonSerializerSettings()
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
            });
            // The string is returned as is with the application/json content type, so no further
            // serialization happens.
            return Content(json, "application/json");
        }
    }
}
