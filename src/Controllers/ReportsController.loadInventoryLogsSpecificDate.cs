/*
 * Builds a JSON report of one day's inventory log entries grouped by municipality and barangay,
 * each group carrying its entries in time order, per-entry amount-times-deposit values and their
 * total.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace POS.Controllers
{
	public partial class ReportsController : Controller
	{
		public ActionResult loadInventoryLogsSpecificDate(DateTime searchD)
		{
			// TruncateTime compares only the calendar day, so any time on searchD matches; priced
			// entries, category 1 products and transaction statuses other than 1 are dropped
			// before grouping.
			var fetch = from inv in db.inventroyLogs
						where inv.priceID == null
						&& DbFunctions.TruncateTime(inv.logDate) == DbFunctions.TruncateTime(searchD)
						&& inv.product.categoryID != 1
						&& inv.transactionStatusID == 1
						group inv by new
						{
							inv.municipalityName,
							inv.barangayName,
						} into f
						select new
						{
							municipalityName = f.Key.municipalityName,
							barangayName = f.Key.barangayName,
							listArr = from t in f
									  where t.priceID == null
									  && DbFunctions.TruncateTime(t.logDate) == DbFunctions.TruncateTime(searchD)
									  && t.transactionStatusID == 1
									  && t.municipalityName == f.Key.municipalityName
									  && t.barangayName == f.Key.barangayName
									  orderby t.logDate
									  select new
									  {
										  logDate = t.logDate,
										  amount = t.amount,
										  producerName = t.producerName,
										  deposit = t.deposit,
										  municipalityName = t.municipalityName,
										  barangayName = t.barangayName,
										  name = t.user.name,
										  price = t.priceHistory.price,
										  productName = t.product.productName,
										  classType = t.classType
									  },
							listMun = from q in f where q.municipalityName == f.Key.municipalityName select q,
							date = f.OrderBy(e => e.logDate).Select(k => new { date = k.logDate }),
							perBeneficiary = from n in f select new { per = n.amount * n.deposit },
							grandTotal = f.Select(h => h.amount * h.deposit).Sum(),
						};

			var report = Newtonsoft.Json.JsonConvert.SerializeObject(fetch, Newtonsoft.Json.Formatting.None,
						new Newtonsoft.Json.JsonSerializerSettings()
						{
							ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
						});

			return base.Content(report, "application/json");
		}
	}
}
