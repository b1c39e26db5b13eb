/*
 * Holds one POSEntities instance per ReportsController and disposes it when the controller is
 * disposed.
 */
using POS.Models;
using System.Web.Mvc;

namespace POS.Controllers
{
    public partial class ReportsController : Controller
    {
        private POSEntities db = new POSEntities();

        protected override void Dispose(bool disposing)
        {
            // The instance is released only when disposing is true.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
