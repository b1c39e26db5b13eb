/*
 * An MVC controller that changes stock counts and records each change in a log or ledger, and also
 * serves JSON lookups for location and beneficiary screens. Every write action loads the product
 * and price rows it needs from one shared entity context, edits them in memory, adds new log or
 * ledger rows, and then commits everything with a single SaveChanges call at the end. Production
 * and batch stock entries go to the inventory log. Spoilage and resika removals each create a
 * ledger header with one detail row per product. The read-only lookups project a few columns and
 * return them serialized as JSON.
 */
using POS.Models;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Linq;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public class InventoryController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every action; entities loaded in a
        /// request stay tracked until SaveChanges, and the context is released in Dispose.
        /// </summary>
        POSEntities db = new POSEntities();
        [SessionTimeout]
        public ActionResult Details()
        {
            return View();
        }
        /// <summary>
        /// Adds a production batch to a price row, lowers the product's stock by the spoiled amount
        /// SP, and logs the deposit with status 7. Example: a row holding packs 10, spoilage 2 and
        /// kg 5, posted with PP=4, SP=1 and productInKg=2, ends at 14, 3 and 7, while product stock
        /// 20 becomes 19.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult updateStocks(string priceID, string productID , decimal PP , decimal SP, string description, decimal productInKg, string productUnit)
        {
            ProductPrice data = db.ProductPrices.FirstOrDefault(d => d.priceID == priceID);
            if (data != null)
            {
                // A row with all three counters null takes the posted values directly; otherwise
                // each counter is summed, with a null counter read as 0.
                if (data.producePacks == null && data.spoilageInPacks == null && data.producePacksInKG == null)
                {
                    data.producePacks = PP;
                    data.spoilageInPacks = SP;
                    data.producePacksInKG = productInKg;
                    data.unit = productUnit;
                }
                else
                {
                    data.producePacks = (data.producePacks ?? 0) + PP;
                    data.spoilageInPacks = (data.spoilageInPacks ?? 0) + SP;
                    data.producePacksInKG = (data.producePacksInKG ?? 0) + productInKg;
                    data.unit = productUnit;
                }

            }
            // The product lookup does not depend on the price lookup, so either row may be missing
            // while the other is still updated.
            var product = db.products.FirstOrDefault(x => x.productID == productID);
            if (product != null)
            {
                if (product.stocks == null)
                {
                    // A null stock is read as zero, so SP=3 leaves the stock at -3.
                    product.stocks = -SP;
                }
                else
                {
                    product.stocks = product.stocks - SP;
                }
            }
            // The log row is added even when neither the price row nor the product was found.
            inventroyLog inventory = new inventroyLog();
            inventory.transactionStatusID = 7; // production
            inventory.productID = productID;
            inventory.deposit = PP;
            inventory.description = description;
            // If the session holds no UID value, ToString throws here and nothing is saved.
            inventory.Uid = Session["UID"].ToString();
            inventory.logDate = DateTime.Now;
            inventory.priceID = priceID;
            db.inventroyLogs.Add(inventory);
            // Price, product and log changes are committed together in this single call.
            db.SaveChanges();
            return Json("success", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// For each posted entry, adds its stocks to the product and writes a status-1 log row. An
        /// entry with no producerID also adds its packs to the price row and is then tagged with a
        /// fixed producer label.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult updateStocksOverAll(List<InventoryLogsModel> inventLogs)
        {
          
            // Two entries for the same product both see the tracked entity, so the amounts
            // accumulate: null stock plus 5 and then plus 3 gives 8.
            foreach (var x in inventLogs)
            {
                var data = db.products.FirstOrDefault(d => d.productID == x.productID);
                if (data != null)
                {
                    if (data.stocks == null)
                    {
                        data.stocks = x.stocks;
                    }
                    else
                    {
                        data.stocks = data.stocks + x.stocks;
                    }
                
                }

                if (x.producerID == null)
                {
                    var priceData = db.ProductPrices.FirstOrDefault(d => d.priceID == x.priceID);
                    if (priceData != null)
                    {
                        if (priceData.producePacks == null)
                        {
                            priceData.producePacks = x.producePacks;
                            // This branch always resets the kg factor to 1 and the unit to pcs,
                            // overwriting any earlier values.
                            priceData.producePacksInKG = 1;
                            priceData.unit = "pcs";
                        }else
                        {
                            priceData.producePacks = priceData.producePacks + x.producePacks;
                            priceData.producePacksInKG = 1;
                            priceData.unit = "pcs";
                        }
                    }
                    // Changing the posted model here means the log row below records this label as
                    // its producer.
                    x.producerID = "PASALUBONG PRODUCT";

                }
                inventroyLog inventory = new inventroyLog();      
                inventory.transactionStatusID = 1;
                inventory.productID = x.productID;
                inventory.amount = x.amount;
                inventory.deposit = x.stocks;
                inventory.description = x.description;
                inventory.Uid = Session["UID"].ToString();
                // The log date comes from the client entry, not from the server clock.
                inventory.logDate = x.logDate;
                inventory.producerID = x.producerID;
                inventory.producerName = x.producerName;
                inventory.classType = x.classType;
                inventory.municipalityName = x.cityMunicipality;
                inventory.barangayName = x.barangay;
                inventory.brgyCode = x.brgyCode;

                db.inventroyLogs.Add(inventory);

            }
            // Runs once after the loop, so all entries are committed together and any failure
            // leaves none saved.
            db.SaveChanges();
            return Json("success", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Records spoilage for one price row: txtSpoilageItems is taken off the pack count and
        /// itemCount is taken off the product stock. One ledger header and one detail row with
        /// status 1004 are added.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult removeSpoilageItems(string priceID ,string prodID, decimal txtSpoilageItems, decimal itemCount , string txtDescriptionByItem)
        {
            ledger forLedger = new ledger();
            ledgerDetail forLedgerDetail = new ledgerDetail();

            var data = db.ProductPrices.FirstOrDefault(x => x.priceID == priceID);
            if (data != null)
            { 
                // Both branches lower producePacks. Only a row with a kg factor also adds
                // itemCount to spoilageInPacks. Nullable arithmetic leaves a null counter null.
                if (data.producePacksInKG == null)
                {
                    data.producePacks = data.producePacks - txtSpoilageItems;
                    // The detail row gets a priceID only when the price row exists.
                    forLedgerDetail.priceID = priceID;
                }
                else
                {
                    data.producePacks = data.producePacks - txtSpoilageItems;
                    data.spoilageInPacks = data.spoilageInPacks + itemCount;
                    forLedgerDetail.priceID = priceID;
                }

            }

            var prod = db.products.FirstOrDefault(x => x.productID == prodID);
            if (prod != null)
            {
                if (prod.stocks == null)
                {
                    prod.stocks = -itemCount;
                }else
                {
                    prod.stocks = prod.stocks - itemCount;
                }
               
            }
            DateTime t = DateTime.Now;
            // A new GUID is stripped of dashes and its first 8 hex characters are uppercased. With
            // seconds 07 and milliseconds 042, the result is SPO, then those 8 characters, then
            // 07042.
            var subIDmain = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
            var ledgerID = "SPO" + subIDmain + DateTime.Now.ToString("ssfff");
            forLedger.ledgerID = ledgerID;
            forLedger.logDate = t;
            forLedger.Uid = Session["Uid"].ToString();

          
            // The detail ID reuses the same 8 characters, adding the four-digit year and the time
            // of day. DateTime.Now is read separately for each part, so the parts can differ by a
            // few milliseconds.
            var subID = "SPOID" + DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.TimeOfDay + "-" + subIDmain + DateTime.Now.ToString("ssfff");

            forLedgerDetail.ledgerDetailsID = subID;
            forLedgerDetail.ledgerID = ledgerID;
            forLedgerDetail.transactionStatusID = 1004; // spoilage
            forLedgerDetail.productID = prodID;
            forLedgerDetail.spoilageKG = itemCount;
            forLedgerDetail.remarks = txtDescriptionByItem;
            db.ledgerDetails.Add(forLedgerDetail);


            db.ledgers.Add(forLedger);
            db.SaveChanges();

            return Json("success", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Removes spoiled kilograms from a product's stock and records a ledger with one
        /// status-1004 detail. When the product is missing, nothing is added and SaveChanges
        /// commits no changes.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult removeSpoilageByKg(string prodID, decimal txtKG, string txtDescription)
        {
            var prod = db.products.FirstOrDefault(x => x.productID == prodID);
            if (prod != null)
            {

                ledger leg = new ledger();
                DateTime t = DateTime.Now;
                var subIDmain = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
                var ledgerID = "SPO" + subIDmain + DateTime.Now.ToString("ssfff");
                leg.ledgerID = ledgerID;
                leg.logDate = t;
                leg.Uid = Session["Uid"].ToString();
                db.ledgers.Add(leg);

                var subID = "SPOID" + DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.TimeOfDay + "-" + subIDmain + DateTime.Now.ToString("ssfff");

                // A null stock stays null after the subtraction.
                prod.stocks = prod.stocks - txtKG;
                ledgerDetail led = new ledgerDetail();
                led.ledgerDetailsID = subID;
                led.ledgerID = ledgerID;
                led.transactionStatusID = 1004; // spoilage
                led.productID = prodID;
                led.spoilageKG = txtKG;
                led.remarks = txtDescription;
                db.ledgerDetails.Add(led);
            }
            db.SaveChanges();
            return Json("success", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Clears the spoilage counter of one price row to 0 without writing any ledger or log row.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult removeSpoilagePerPrice(string priceID)
        {
            var data = db.ProductPrices.FirstOrDefault(x => x.priceID == priceID);
            if (data != null)
            {
                data.spoilageInPacks = 0;
            }
            db.SaveChanges();
            return Json("succes", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Returns a JSON array that is empty when no product matches. It reports prodID, not the
        /// productID it was matched on, and takes the producer's name through the navigation
        /// property.
        /// </summary>
        public ActionResult searchPasalubongProducer(string prodID)
        {
            var searchP = db.products.Where(prods => prods.productID == prodID).Select(prods => new
            {
                prodID = prods.prodID,
                productName = prods.productName,
                producerName = prods.producer.producerName
            });
            // Serializing the query runs it against the database.
            string json = JsonConvert.SerializeObject(searchP, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            return Content(json, "application/json");
        }
        [SessionTimeout]
        public ActionResult AddStocks()
        {
            return View();
        }
        /// <summary>
        /// Returns every municipality code and name, unfiltered, for populating a dropdown.
        /// </summary>
        public ActionResult trefMun()
        {
            var data = db.trefCityMuns.Select(mun => new
            {
                citymunCode = mun.citymunCode,
                cityMunDesc = mun.cityMunDesc
            });
            string json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            return Content(json, "application/json");
        }
        /// <summary>
        /// Lists the barangays of one municipality code. munCode is a non-nullable int, so a
        /// request without it fails model binding before the query runs.
        /// </summary>
        public ActionResult trefBrgy(int munCode)
        {
            var data = db.trefBrgies.Where(brgy => brgy.citymunCode == munCode).Select(brgy => new
            {
                citymunCode = brgy.citymunCode,
                brgyCode = brgy.brgyCode,
                brgyDesc = brgy.brgyDesc
            });
            string json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            return Content(json, "application/json");
        }
        /// <summary>
        /// The posted beneficiary is saved as bound, except that its Uid is always taken from the
        /// session.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult cmdAddNonVerifiedBeneficiary(NonVerifiedBeneficiary NVB)
        {
            NVB.Uid = Session["UID"].ToString();
            db.NonVerifiedBeneficiaries.Add(NVB);
            db.SaveChanges();
            return Json("success", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Returns rows whose first and last names match exactly. An empty array means no existing
        /// entry, and any decision on duplicates is left to the caller.
        /// </summary>
        public ActionResult filterDuplicateNVB(string fname, string lname)
        {
            var data = db.NonVerifiedBeneficiaries.Where(nvb => nvb.firstname == fname && nvb.lastname == lname)
                .Select(nvb => new
                {
                    nvb.firstname,
                    nvb.lastname,
                    nvb.middlename
                });
            string json = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            return Content(json, "application/json");
        }
        /// <summary>
        /// Matches last names containing the search text and adds barangay and municipality names
        /// read through the navigation properties.
        /// </summary>
        public ActionResult searchNVB(string search)
        {
            var data = db.NonVerifiedBeneficiaries.Where(nvb => nvb.lastname.Contains(search))
            .Select(nvb => new
            {
                nvb.beneficiaryID,
                nvb.firstname,
                nvb.lastname,
                nvb.middlename,
                nvb.trefBrgy.brgyDesc,
                nvb.trefBrgy.trefCityMun.cityMunDesc,
                nvb.brgyCode
            });

            string json = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
            return Content(json, "application/json");
        }


        /// <summary>
        /// Records one resika entry: stock drops by txtKGresika only, while price, quantity and
        /// txtResika are stored on a status-1005 detail. The ledger date comes from the posted
        /// txtDateResika.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult resika(string prodID, decimal txtKGresika, decimal txtPriceresika, decimal txtResika, string txtDescriptionresika, DateTime txtDateResika)
        {
            var prod = db.products.FirstOrDefault(x => x.productID == prodID);
            if(prod != null)
        {

                ledger leg = new ledger();
                var subIDmain = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
                var ledgerID = "RES" + subIDmain + DateTime.Now.ToString("ssfff");
                leg.ledgerID = ledgerID;
                leg.logDate = txtDateResika;
                leg.Uid = Session["Uid"].ToString();
                db.ledgers.Add(leg);
                // Unlike the spoilage IDs, both this detail ID and the ledger ID start with RES.
                var subID = "RES" + DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.TimeOfDay + "-" + subIDmain + DateTime.Now.ToString("ssfff");
                prod.stocks = prod.stocks - txtKGresika;

                ledgerDetail led = new ledgerDetail();
            led.ledgerDetailsID = subID;
            led.ledgerID = ledgerID;
            led.transactionStatusID = 1005; // resika
            led.productID = prodID;
            led.pricePerKG = txtPriceresika;
            led.qty = txtKGresika;
            led.resikoKG = txtResika;
            led.remarks = txtDescriptionresika;
            db.ledgerDetails.Add(led);
        }
            db.SaveChanges();
            return Json("success", JsonRequestBehavior.AllowGet);
        }
        public ActionResult Spoilage()
        {
            return View();
        }
        public ActionResult Selling()
        {
            return View();
        }
        /// <summary>
        /// Batch form of resika: each item whose product exists gets its own ledger and detail, and
        /// items with an unknown productID are skipped.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken, SessionTimeout]
        public ActionResult bulkResiko(List<bulkResiko> br)
        {
         
            foreach (var x in br)
            {
                var prod = db.products.FirstOrDefault(g => g.productID == x.productID);
                if (prod != null)
                {

                    ledger leg = new ledger();
                    // A new GUID per item keeps the IDs distinct even when items share the same
                    // millisecond.
                    var subIDmain = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
                    var ledgerID = "RES" + subIDmain + DateTime.Now.ToString("ssfff");
                    leg.ledgerID = ledgerID;
                    leg.logDate = x.txtDateResika;
                    leg.Uid = Session["Uid"].ToString();
                    db.ledgers.Add(leg);
                    var subID = "RES" + DateTime.Now.ToString("yyyy") + "-" + DateTime.Now.TimeOfDay + "-" + subIDmain + DateTime.Now.ToString("ssfff");
                    // Here the stock drops by both amounts: txtKGresiko 10 and txtResiko 2 remove
                    // 12.
                    prod.stocks = prod.stocks - (x.txtKGresiko + x.txtResiko);

                    ledgerDetail led = new ledgerDetail();
                    led.ledgerDetailsID = subID;
                    led.ledgerID = ledgerID;
                    led.transactionStatusID = 1005; // resika
                    led.productID = x.productID;
                    led.pricePerKG = x.txtAmount;
                    led.qty = x.txtKGresiko;
                    led.resikoKG = x.txtResiko;
                    led.classType = x.classType;
                    db.ledgerDetails.Add(led);

                }
            }
            // One commit for the whole batch.
            db.SaveChanges();
            return Json("success", JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Disposes the shared context only on explicit disposal, then lets the base controller
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
