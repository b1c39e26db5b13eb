/*
 * Returns, as JSON, the summed deposit for each active product and class type, taken from
 * inventory log entries with transaction status 1, excluding one producer, within a date range,
 * ordered by product name.
 */
using POS.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Both dates are compared by calendar day only, so every entry on endDate's day is
        /// included whatever its time.
        /// </summary>
        public ActionResult chartTopPurCommodity(DateTime startDate, DateTime endDate)
        {
            // Grouping by product name, ID and class type gives one row per product per class
            // type; a product logged under two class types yields two rows.
            var topPurCommodity = from get in db.inventroyLogs
                                  join prod in db.products on get.productID equals prod.productID
                                  where prod.isActive == true
                                  where get.transactionStatusID == 1
                                  where get.producerID != "PASALUBONG PRODUCT"
                                  where DbFunctions.TruncateTime(get.logDate) >= startDate.Date
                                  where DbFunctions.TruncateTime(get.logDate) <= endDate.Date
                                  group get by new { prod.productName, prod.productID, get.classType } into list
                                  orderby list.Key.productName
                                  select new
                                  {
                                      productName = list.Key.productName,
                                      productID = list.Key.productID,
                                      classType = list.Key.classType,
                                      sum = list.Sum( x => x.deposit)
                                  };
            // Ignoring reference loops stops serialization from failing on a cycle, though these
            // anonymous rows hold only plain values.
            var json = JsonConvert.SerializeObject(topPurCommodity, Newtonsoft.Json.Formatting.None,
                            new JsonSerializerSettings
                            {
                                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                            });
            // The string is already serialized, so it is sent as-is with a JSON content type.
            return Content(json, "application/json");
        }
    }

}
