/*
 * Returns the result of sp_InventoyEndCall for today's month as JSON, with GET requests allowed.
 */
using System;
using System.Web;
using System.Web.Mvc;
using POS.Models;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        public ActionResult example2()
        {
            DateTime dt = DateTime.Now.Date;
            // Only the month number (1 to 12) is passed, so the year plays no part in the call.
            return Json(db.sp_InventoyEndCall(dt.Month), JsonRequestBehavior.AllowGet);
        }
    }
}
