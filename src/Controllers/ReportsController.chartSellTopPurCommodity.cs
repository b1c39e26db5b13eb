/*
 * Builds a JSON list of total quantities sold per active product and class type over an inclusive
 * day range, counting only ledger lines with status 1005 and sorting the rows by product name.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using Newtonsoft.Json;
using System.Data.Entity;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        public ActionResult chartSellTopPurCommodity(DateTime startDate, DateTime endDate)
        {
            // Both the log date and the bounds are cut to whole days, so with startDate at the 3rd
            // 15:00, a ledger line logged on the 3rd at 09:00 still counts.
            var LedgerList = from ledD in db.ledgerDetails 
                              join prod in db.products
                              on ledD.productID equals prod.productID
                              where prod.isActive == true &&
                              ledD.transactionStatusID == 1005 &&
                              (DbFunctions.TruncateTime(ledD.ledger.logDate) >= startDate.Date &&
                              DbFunctions.TruncateTime(ledD.ledger.logDate) <= endDate.Date)
                              group ledD by new { prod.productName, prod.productID, ledD.classType } into g
                              orderby g.Key.productName
                              select new
                              {
                                  // A product with two class types yields two rows.
                                  g.Key.productName,
                                  g.Key.productID,
                                  g.Key.classType,
                                  sum = g.Sum(x => x.qty)
                              };

            // The query runs against the database only when the serializer enumerates it. A range
            // with no matches gives "[]".
            var json = JsonConvert.SerializeObject(LedgerList, Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            return Content(json, "application/json");
        }
    }
}
