/*
 * Builds a JSON report of one calendar day's inventory log entries for category 1 products that
 * have no price ID and have transaction status 1. Entries are grouped by municipality and
 * barangay. Each location carries its own total of amount times deposit. It also holds a nested
 * list grouped by producer name and exact log timestamp, giving that group's entries, its distinct
 * dates and its own amount-times-deposit sum.
 */
using POS.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        public ActionResult loadInventoryLogsPasalubongDate(DateTime searchD)
        {
            // TruncateTime compares only the date part, so a searchD of any time of day matches
            // every log from that day.
            var entry = db.inventroyLogs
              .Where(inv => inv.priceID == null && inv.product.categoryID == 1
              && System.Data.Entity.DbFunctions.TruncateTime(inv.logDate) == System.Data.Entity.DbFunctions.TruncateTime(searchD) && inv.transactionStatusID == 1)
               .GroupBy(inv => new { inv.municipalityName, inv.barangayName })
                .Select(inv => new { municipalityName = inv.Key.municipalityName, barangayName = inv.Key.barangayName, listArr = db.inventroyLogs.Where(t => t.priceID == null && t.product.categoryID == 1
              && System.Data.Entity.DbFunctions.TruncateTime(t.logDate) == System.Data.Entity.DbFunctions.TruncateTime(searchD) && t.transactionStatusID == 1 && inv.Key.municipalityName == t.municipalityName && inv.Key.barangayName == t.barangayName)
               .GroupBy(t => new { producerName = t.product.producer.producerName, logDate = t.logDate })
               .Select(f => new { producerName = f.Key.producerName, logDate = f.Key.logDate,
                    listMun = f.Where(q => q.municipalityName == inv.Key.municipalityName).Select(o => new { logDate = o.logDate, amount = o.amount, producerName = o.producerName, deposit = o.deposit, municipalityName = o.municipalityName, barangayName = o.barangayName, name = o.user.name, price = o.priceHistory.price, productName = o.product.productName, classType = o.classType }).OrderBy(y => y.logDate),
                    date = f.GroupBy(e => e.logDate).Select(k => new { date = k.Key }),
                    perBeneficiary = f.Select(h => h.amount * h.deposit).Sum() }),
                    grandTotal = inv.Select(n => n.amount * n.deposit).Sum() });

            string JSONresult;
            // Ignoring reference loops stops serialization from failing on cyclic references.
            JSONresult = JsonConvert.SerializeObject(entry, Newtonsoft.Json.Formatting.None,
                       new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

            // The string is already JSON, so it is returned as raw content.
            return Content(JSONresult, "application/json");
        }
    }
}
