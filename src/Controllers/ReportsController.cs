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

		[SessionTimeout]
		public ActionResult ChartsBuying()
		{
			return View();
		}

		/// <summary>
		/// Unlike the other report pages here, the sales chart has no SessionTimeout attribute, so
		/// it is served without a live user session.
		/// </summary>
		public ActionResult ChartsSelling()
		{
			return View();
		}
    }
}
