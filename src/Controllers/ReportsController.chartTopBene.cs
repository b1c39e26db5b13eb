/*
 * Returns, as JSON, up to ten producer names ranked by their total deposit from inventory log
 * entries in a date range, for charting. Only entries with active products and transaction status
 * 1 count, and the listed producer and class types are left out.
 */
using System;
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
        /// Both dates are cut to their calendar day, so every entry on endDate is included whatever
        /// its time.
        /// </summary>
        public ActionResult chartTopBene(DateTime startDate, DateTime endDate)
        {
            var getList =
                from get in db.inventroyLogs
                join prod in db.products on get.productID equals prod.productID
                where prod.isActive == true
                      && get.transactionStatusID == 1
                      && get.producerID != "PASALUBONG PRODUCT"
                      && get.classType != "Bundle"
                      && get.classType != "Sack"
                      && DbFunctions.TruncateTime(get.logDate) >= startDate.Date
                      && DbFunctions.TruncateTime(get.logDate) <= endDate.Date
                group get by new { get.producerName } into getGroup
                orderby getGroup.Select(g => g.deposit).Sum() descending
                select new
                {
                    // Every member of a group shares its producer name, so sum equals the total
                    // the ordering uses.
                    producerName = getGroup.Key.producerName,
                    sum = getGroup.Where(b => b.producerName == getGroup.Key.producerName).Select(x => x.deposit).Sum()
                };

            string json = Newtonsoft.Json.JsonConvert
                            .SerializeObject(getList.Take(10), Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                            });
            // The body is an array of producerName and sum pairs, largest sum first.
            return Content(json, "application/json");
        }
    }
}
