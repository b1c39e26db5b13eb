/*
 * Returns, as JSON for a chart, the ten producers with the highest summed deposits in a date
 * range, each with a per-product breakdown. Inventory logs are joined to active products, kept
 * only with transaction status 1 and outside one excluded producer ID, then grouped by producer
 * name and ID and sorted by total deposit, highest first. For each producer a nested query
 * regroups the same filtered logs by product and class type. Json.NET serializes the result, which
 * is sent back as raw content.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        /// <summary>
        /// Both bounds are inclusive and compared by calendar day only, so passing the same date
        /// twice covers that whole day.
        /// </summary>
        public ActionResult chartTopBeneByCom(DateTime startDate, DateTime endDate)
        {
            // The query is deferred and only runs when it is serialized below.
            var forTopBeneGroupCom = from get in this.db.inventroyLogs
                                     join prod in this.db.products on get.productID equals prod.productID
                                     where prod.isActive == true
                                     && get.transactionStatusID == 1 && get.producerID != "PASALUBONG PRODUCT"
                                     && DbFunctions.TruncateTime(get.logDate)
                                     >= startDate.Date
                                     && DbFunctions.TruncateTime(get.logDate) <= endDate.Date
                                     group get by new { get.producerName, get.producerID } into producerGroup
                                     orderby producerGroup.Where(f => f.producerID == producerGroup.Key.producerID).Select(x => x.deposit).Sum() descending
                                     select new
                                     {
                                         // perCom matches on producer ID alone, so if one ID is
                                         // logged under two names, each name's row gets the
                                         // breakdown for both.
                                         producerName = producerGroup.Key.producerName,
                                         producerID = producerGroup.Key.producerID,
                                         perCom = from gets in this.db.inventroyLogs
                                                  join prods in this.db.products on gets.productID equals prods.productID
                                                  where prods.isActive == true
                                                  && gets.transactionStatusID == 1 && gets.producerID != "PASALUBONG PRODUCT"
                                                  && gets.producerID == producerGroup.Key.producerID
                                                  && DbFunctions.TruncateTime(gets.logDate) >= startDate.Date
                                                  && DbFunctions.TruncateTime(gets.logDate) <= endDate.Date
                                                  group gets by
                                                  new { gets.producerName, gets.producerID, prods.productName, gets.productID, gets.classType } into h
                                                  select new
                                                  {
                                                      // The Where repeats the group key, so sum is simply
                                                      // the total deposit for that product and class type.
                                                      producerName = h.Key.producerName,
                                                      producerID = h.Key.producerID,
                                                      productName = h.Key.productName,
                                                      productID = h.Key.productID,
                                                      classType = h.Key.classType,
                                                      sum = h.Where(l => l.productID == h.Key.productID && l.classType == h.Key.classType).Select(x => x.deposit).Sum()
                                                  }
                                     };
            // Take(10) is applied to the query before it runs, so only the top ten producers are
            // fetched; producers with equal totals have no set order.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(forTopBeneGroupCom.Take(10), Newtonsoft.Json.Formatting.None,
                        new JsonSerializerSettings()
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });
            // Content sends the Json.NET string unchanged instead of re-serializing it through the
            // MVC Json helper.
            return Content(json, "application/json");
        }
    }
}
