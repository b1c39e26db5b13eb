/*
 * Serves six report pages; each action is marked SessionTimeout and returns the view named after
 * the action, passing no model.
 */
namespace POS.Controllers
{
    using System.Web.Mvc;

    public partial class ReportsController : Controller
    {
        [SessionTimeout]
        public ActionResult Transaction()
        {
            return View();
        }

        [SessionTimeout]
        public ActionResult Inventory()
        {
            return View();
        }

        [SessionTimeout]
        public ActionResult InventoryEnd()
        {
            return View();
        }

        [SessionTimeout]
        public ActionResult BulkSales()
        {
            return View();
        }

		/// <summary>
		/// The two chart pages use the same pattern as the reports above, and these actions give
		/// their views no data.
		/// </summary>
		[SessionTimeout]
		public ActionResult ChartsBuying()
		{
			return View();
		}

		[SessionTimeout]
		public ActionResult ChartsSelling()
		{
			return View();
		}
    }
}
