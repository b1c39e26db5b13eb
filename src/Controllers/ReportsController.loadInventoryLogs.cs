/*
 * Builds a JSON report of inventory log entries within a day range, grouped first by municipality
 * and barangay and then by producer and exact log time, with money totals at both levels. The LINQ
 * query is deferred and runs against the database only when the serializer walks it, so the inner
 * listArr lookup is re-queried under each place group.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using System.Data.Entity;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Both dates are compared by calendar day only, so a log at 14:00 on the end day is still
        /// included.
        /// </summary>
        public ActionResult loadInventoryLogs(DateTime startDate, DateTime endDate)
        {
            // Keeps rows with no priceID, a product category other than 1 and transaction status
            // 1; the same filter is repeated for listArr so both levels count the same rows.
            var logsByPlace = from inv in db.inventroyLogs
                           where
                           inv.priceID == null &&
                           inv.product.categoryID != 1 &&
                           inv.transactionStatusID == 1 && 
                           DbFunctions.TruncateTime(inv.logDate) >= DbFunctions.TruncateTime(startDate) &&
                           DbFunctions.TruncateTime(inv.logDate) <= DbFunctions.TruncateTime(endDate)
                           group inv by new
                           {
                               // Places are keyed by municipality and barangay together, so one
                               // barangay name under two municipalities gives two separate
                               // entries.
                               inv.municipalityName,
                               inv.barangayName
                           } into f
                           select new
                           {
                               // grandTotal sums amount times deposit over every row in this place
                               // group.
                               municipalityName = f.Key.municipalityName,
                               barangayName = f.Key.barangayName,
                               listArr = from t in db.inventroyLogs
                                         where
                                         t.priceID == null &&
                                         t.product.categoryID != 1 &&
                                         t.transactionStatusID == 1 &&
                                         f.Key.municipalityName == t.municipalityName &&
                                         f.Key.barangayName == t.barangayName &&
                                         DbFunctions.TruncateTime(t.logDate) >= DbFunctions.TruncateTime(startDate) &&
                                         DbFunctions.TruncateTime(t.logDate) <= DbFunctions.TruncateTime(endDate)
                                         group t by new
                                         {
                                             // Grouping uses the full logDate including time, so
                                             // entries from one producer on the same day but at
                                             // different times become separate groups.
                                             t.producerName,
                                             t.logDate
                                         } into g
                                         select new
                                         {
                                             // perBeneficiary is the sum of amount times deposit
                                             // within this producer-and-time group; for rows of 3
                                             // by 50 and 2 by 50 it gives 150 plus 100, that is
                                             // 250.
                                             producerName = g.Key.producerName,
                                             logDate = g.Key.logDate,
                                             listMun = (from q in g
                                                        where q.municipalityName == f.Key.municipalityName
                                                        select new
                                                        {
                                                            // Each detail row is flattened, pulling the user's
                                                            // name, the price and the product name through
                                                            // navigation properties, and rows are ordered by
                                                            // logDate.
                                                            logDate = q.logDate,
                                                            amount = q.amount,
                                                            producerName = q.producerName,
                                                            deposit = q.deposit,
                                                            municipalityName = q.municipalityName,
                                                            barangayName = q.barangayName,
                                                            name = q.user.name,
                                                            price = q.priceHistory.price,
                                                            productName = q.product.productName,
                                                            classType = q.classType
                                                        }).OrderBy(y => y.logDate),

                                             date = from e in g
                                                    group e by e.logDate into k
                                                    select new
                                                    {
                                                        // As the group key already holds one logDate, this
                                                        // list holds a single entry.
                                                        date = k.Key
                                                    },

                                             perBeneficiary = (from h in g
                                                               select (h.amount * h.deposit)).Sum()
                                         },

                               grandTotal = (from n in f
                                             select (n.amount * n.deposit)).Sum()

                           };
            // Serializing enumerates the query and runs it; reference loops are skipped rather
            // than raising an error.
            var json = JsonConvert.SerializeObject(logsByPlace, Formatting.None,
                            new JsonSerializerSettings()
                            {
                                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                            });
            // The text is returned directly as application/json.
            return Content(json, "application/json");
        }
    }
}
