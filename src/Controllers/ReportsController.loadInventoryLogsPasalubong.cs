/*
 * Tables Used:
 * 1. inventroyLog
 */
using Newtonsoft.Json;
using POS.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Builds a Pasalubong sales summary for each town and village pair. It reads only logs
        /// with no priceID, product category 1 and transactionStatusID 1. The inner query repeats
        /// these filters because it reads db.inventroyLogs afresh rather than the outer group.
        /// </summary>
        public ActionResult loadInventoryLogsPasalubong(DateTime startDate, DateTime endDate)
        {
            // Towns and villages are taken from all dates, so a pair with no entries between
            // startDate and endDate still appears, with an empty listArr and no grandTotal.
            var loadInven = (from inv in db.inventroyLogs
                             where inv.priceID == null &&
                             inv.product.categoryID == 1 && //PasalubongID
                             inv.transactionStatusID == 1

                             group inv by new { inv.municipalityName, inv.barangayName } into f
                             select new
                             {
                                 // Dates are compared after TruncateTime, so an endDate on the 5th
                                 // at any time of day still takes every entry logged on the 5th.
                                 // grandTotal applies the same day test to the pair's entries and
                                 // adds amount times deposit over them.
                                 municipalityName = f.Key.municipalityName,
                                 barangayName = f.Key.barangayName,
                                 listArr = (from t in db.inventroyLogs
                                            where t.priceID == null &&
                                                t.product.categoryID == 1 && //PasalubongID
                                                t.transactionStatusID == 1 &&
                                                f.Key.municipalityName == t.municipalityName &&
                                                f.Key.barangayName == t.barangayName &&
                                                DbFunctions.TruncateTime(t.logDate) >= DbFunctions.TruncateTime(startDate) &&
                                                DbFunctions.TruncateTime(t.logDate) <= DbFunctions.TruncateTime(endDate)
                                            group t by new
                                            {
                                                // Groups use the exact logDate with its time, so one
                                                // producer's entries made at different times on the
                                                // same day form separate groups. This producerName
                                                // comes from the product's producer, not from the
                                                // log's own producerName field, which listMun
                                                // reports.
                                                producerName = t.product.producer.producerName,
                                                logDate = t.logDate
                                            } into p
                                            select new
                                            {
                                                // date always holds one element, the group's
                                                // logDate, since every entry in p shares it.
                                                // perBeneficiary adds amount times deposit over the
                                                // group: amounts 3 and 2 at deposit 50 give 150 +
                                                // 100 = 250.
                                                producerName = p.Key.producerName,
                                                logDate = p.Key.logDate,
                                                listMun = p.Where(q => q.municipalityName == f.Key.municipalityName).Select(o => new
                                                {
                                                    logDate = o.logDate,
                                                    amount = o.amount,
                                                    producerName = o.producerName,
                                                    deposit = o.deposit,
                                                    municipalityName = o.municipalityName,
                                                    barangayName = o.barangayName,
                                                    name = o.user.name,
                                                    price = o.priceHistory.price,
                                                    productName = o.product.productName,
                                                    classType = o.classType
                                                }).OrderBy(y => y.logDate),
                                                date = p.GroupBy(e => e.logDate).Select(k => new { date = k.Key }),
                                                perBeneficiary = p.Select(h => h.amount * h.deposit).Sum()
                                            }),

                                 grandTotal = f.Where(n => DbFunctions.TruncateTime(n.logDate) >= DbFunctions.TruncateTime(startDate) &&
                                                 DbFunctions.TruncateTime(n.logDate) <= DbFunctions.TruncateTime(endDate))
                                             .Select(n => n.amount * n.deposit).Sum()
                             });

            // Serializing enumerates the query, so the database is read at this point.
            // ReferenceLoopHandling.Ignore drops any property that would lead back to an object
            // already being written.
            var jsonget = JsonConvert.SerializeObject(loadInven, Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            // Content sends the prepared string as it is, labelled with the JSON media type.
            return Content(jsonget, "application/json");
        }
    }
}
