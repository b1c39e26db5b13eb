/*
 * Serves one month's inventory end-call data as JSON, passing the month unchecked to
 * db.sp_InventoyEndCall.
 */
using POS.Models;
using System.Web;
using System.Web.Mvc;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        public ActionResult inventoryEndCallByMonth(int month)
        {
            // Without AllowGet, MVC's Json result rejects GET requests.
            return Json(db.sp_InventoyEndCall(month), JsonRequestBehavior.AllowGet);
        }
    }
}
