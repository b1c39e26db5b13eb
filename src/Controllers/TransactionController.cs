/*
 * Records a point-of-sale transaction and serves product data as JSON for an order page.
 * cmdSumbitTransaction builds one ledger and one ledgerDetail per posted line, lowers product and
 * pack stock, and commits all of it with a single SaveChanges. It then stores the new ledger ID in
 * a "resibo" cookie through printdata and returns the saved rows, joined with user and product
 * data, as JSON. All actions share one POSEntities context per controller instance, which Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public class TransactionController : Controller
    {

        POSEntities db = new POSEntities();
        // GET: TransactionController
        [SessionTimeout]
        public ActionResult Order()
        {
            return View();
        }

        public ActionResult loadVegeProducts()
        {
            // Serializes the whole products set; ReferenceLoopHandling.Ignore skips navigation
            // properties that point back to an object already being written, so entity cycles
            // don't throw.
            var API = JsonConvert.SerializeObject(db.products, Formatting.None,
                        new JsonSerializerSettings()
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });
            return Content(API, "application/json");
        }
        public ActionResult printdata(string ledgerID)
        {   //receipt cookie
            // Only writes the cookie to the current response, which is why cmdSumbitTransaction
            // can call this and ignore the result.
            var myCookie = new HttpCookie("resibo")
            {
                Value = ledgerID // Value of the cookie   
            };
            // Set the cookie value.  
            Response.Cookies.Add(myCookie);
            // A null ActionResult leaves an empty response body when this is requested as an
            // action.
            return null;
        }

        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult cmdSumbitTransaction(List<TransactionModel> trans, decimal CashAmount)
        {
            var ledger = new ledger();
            ActionResult actionresult;
            var todayDate = DateTime.Now;
            // Takes the first 8 hex characters of a new GUID, uppercased, for example "3F9A12BC".
            // The same value also goes into every detail ID.
            var ldID = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
            // Appends seconds and milliseconds, so 07 s 123 ms gives "LID3F9A12BC07123".
            var ledgerID = "LID" + ldID + DateTime.Now.ToString("ssfff");
            try
            {
                ledger.ledgerID = ledgerID;
                ledger.logDate = todayDate;
                // Throws if the session has no "Uid". The catch below rethrows it, and nothing is
                // saved because SaveChanges hasn't run yet.
                ledger.Uid = Session["Uid"].ToString();
                ledger.CashAmount = CashAmount;
                db.ledgers.Add(ledger);
                foreach (var d in trans)
                {
                    // INTERNAL ledgerDetail ledgerDetailsID
                    var ledgerDetailsID = "LDID" + DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.ToString("MM") + "-" + DateTime.Now.TimeOfDay + "-" + ldID + DateTime.Now.ToString("ssfff") + "-" + trans.IndexOf(d);
                    var LedgerDetails = new ledgerDetail
                    {
                        ledgerDetailsID = ledgerDetailsID,
                        qty = d.qty,
                        productID = d.productID,
                        ledgerID = ledgerID
                    };
                    //if no price id means it does not have predefine price
                    if (d.priceID == null)
                    {
                        LedgerDetails.transactionStatusID = 1003; // 1003 equivalent to no pprofile price
                        LedgerDetails.pricePerKG = d.pricePerKG;
                    }
                    else
                    {
                        LedgerDetails.priceID = d.priceID;
                        LedgerDetails.pricePerKG = d.price;
                        LedgerDetails.transactionStatusID = 1002; // 1002 equivalent to pprofiles price
                        LedgerDetails.produceKG = d.produceKG;
                    }
                    // set stocks in kg
                    var product = db.products.FirstOrDefault(l => l.productID == d.productID);
                    // The context tracks this stock change and writes it only at SaveChanges. A
                    // productID with no match is skipped silently.
                    if (product != null)
                        product.stocks = product.stocks - d.minusKGinOverAllStocks;
                    // set stocks in prodrucePack
                    var productprice = db.ProductPrices.FirstOrDefault(pp => pp.priceID == d.priceID);
                    // Pack count drops by the line's qty, so 10 packs and a qty of 3 leave 7.
                    if (productprice != null)
                        productprice.producePacks = productprice.producePacks - d.qty;
                    db.ledgerDetails.Add(LedgerDetails);
                }
                // Commits the ledger, its details and the stock changes in one call.
                db.SaveChanges();
                printdata(ledgerID);
                // Re-reads the saved ledger joined to its details, one row per line.
                // producePacksInKG and unit are sequences filtered by the line's priceID.
                var resp = from ld in db.ledgers
                            join LDD in db.ledgerDetails on ld.ledgerID equals LDD.ledgerID
                            where ld.ledgerID == ledgerID
                            select new
                            {
                                ledgerID = ld.ledgerID,
                                name = ld.user.name,
                                logDate = ld.logDate,
                                qty = LDD.qty,
                                producePacksInKG = LDD.product.ProductPrices.Where(x => x.priceID == LDD.priceID).Select(d => d.producePacksInKG),
                                pricePerKG = LDD.pricePerKG,
                                unit = LDD.product.ProductPrices.Where(x => x.priceID == LDD.priceID).Select(d => d.unit),
                                price = LDD.priceHistory.price,
                                productName = LDD.product.productName,
                                CashAmount = ld.CashAmount
                            };
                var API = JsonConvert.SerializeObject(resp, Formatting.None,
                        new JsonSerializerSettings()
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });

                actionresult = Content(API, "application/json");
                 
            }
            catch (Exception)
            {

                // Rethrows unchanged, which keeps the original stack trace.
                throw;
            }
 
            return actionresult;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the context that all actions of this controller instance share.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
