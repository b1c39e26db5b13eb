/*
 * Serves the product catalogue of a point-of-sale app as JSON over MVC actions. Products, their
 * price rows (ProductPrice) and each row's priceHistory (price, cost, barcode) are created,
 * toggled, searched and read through Entity Framework contexts. The save actions put the new
 * product's ID in Session["CDID"], and UploadPhoto reads it back, so a photo upload has to follow
 * a save in the same session. Most read actions build a deferred LINQ query and let
 * Newtonsoft.Json run it while serializing, ignoring reference loops between navigation
 * properties.
 */
using POS.Models;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public class ProductController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every action that does not open its own
        /// context, and released in Dispose at the end of the request.
        /// </summary>
        POSEntities db = new POSEntities();

        [SessionTimeout]
        public ActionResult Add()
        {
            return View();
        }

        public ActionResult CheckList()
        {
            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult cmdChangeProductStatus(string productID,bool status)
        {
            // If no product has this ID, nothing is saved, yet the caller still gets "success".
            product prod = db.products.FirstOrDefault(x => x.productID == productID);
            if (prod != null)
            {
                // The flag is applied inverted: status true deactivates the product and false
                // activates it.
                if (status == true)
                {
                    prod.isActive = false;
                }
                else
                {
                    prod.isActive = true;
                }
                db.SaveChanges();
            }

            return Json("success", JsonRequestBehavior.AllowGet);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult cmdUpdatePriceStatus(string priceID, bool status)
        {
            ProductPrice productPrice = db.ProductPrices.FirstOrDefault(x => x.priceID == priceID);
            if (productPrice != null)
            {
                // Same inverted rule as the product toggle, applied to one price row.
                if (status == true)
                {
                    productPrice.isActive = false;
                }
                else
                {
                    productPrice.isActive = true;
                }
                db.SaveChanges();
            }

            return Json("success", JsonRequestBehavior.AllowGet);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult cmdAddProductPrices(string prod_ID, decimal price,string barcodeID, decimal cost)
        {

            var logDateTime = DateTime.Now;
            var gu = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
            var priceID = "PRI-" + gu + DateTime.Now.ToString("ssfff");
            // FirstOrDefault gives null when prod_ID matches no product, and the next line reads
            // prod.unit without checking for null.
            product prod = db.products.FirstOrDefault(d => d.productID == prod_ID);
            // Only when the product has a unit and its categoryID is not 2 does the new price row
            // copy that unit; otherwise the row's unit is left unset.
            if(prod.unit!= null && prod.categoryID!= 2)
            {
                // A separate context adds the price row and its history together, so one
                // SaveChanges commits both or neither.
                using (var context = new POSEntities())
                {

                    ProductPrice pp = new ProductPrice();
                    pp.productID = prod_ID;
                    pp.priceID = priceID;
                    pp.isActive = true;
                    pp.unit = prod.unit;


                    priceHistory c = new priceHistory();
                    c.logDate = logDateTime;
                    c.price = price;
                    c.priceID = priceID;
                    // Barcode and cost belong to the history record, not the price row; the
                    // barcode lookups below join through priceID to reach them.
                    c.barcodeID = barcodeID;
                    c.cost = cost;


                    context.ProductPrices.Add(pp);
                    context.priceHistories.Add(c);
                    context.SaveChanges();
                }
                
            }
            else
            {
                using (var context = new POSEntities())
                {

                    ProductPrice pp = new ProductPrice();
                    pp.productID = prod_ID;
                    pp.priceID = priceID;
                    pp.isActive = true;


                    priceHistory c = new priceHistory();
                    c.logDate = logDateTime;
                    c.price = price;
                    c.priceID = priceID;
                    c.barcodeID = barcodeID;
                    c.cost = cost;


                    context.ProductPrices.Add(pp);
                    context.priceHistories.Add(c);
                    context.SaveChanges();
                }
            }

            return Json("Success", JsonRequestBehavior.AllowGet);
        }
        public ActionResult loadProducts()
        {
            var dt = DateTime.Now;
            // Inner join, so an active product whose categoryID has no category row is left out of
            // the result.
            var result = db.products.Join(db.categories,
                get => get.categoryID, cat => cat.categoryID, (get, cat) => new { get, cat }).Where(h => h.get.isActive == true)
                .Select(h => new
                {
                    
                    h.get.productID,
                    h.get.productName,
                    h.get.picture,
                    h.get.isActive,
                    h.get.stocks,
                    h.get.unit,
                    h.get.spoilage,
                    h.get.commodityId,
                    h.get.producer.producerName,
                    amount = h.get.inventroyLogs.Where(x => x.productID == h.get.productID).Select(a => a.amount),
                    totalSpoil = db.ledgerDetails.Where(x => x.productID == h.get.productID && x.ledger.logDate.Value.Month == dt.Month && x.ledger.logDate.Value.Year == dt.Year)
.Select(i => i.spoilageKG).Sum(),
                    categoryList = new
                    {

                        h.cat.categoryID,
                        h.cat.catName,
                    },
                    pricesH = db.ProductPrices.Where(pri => h.get.productID == pri.productID).Select(pri => new
                    {

                        pri.priceHistory.price,
                        pri.priceHistory.priceID,
                        pri.priceHistory.logDate,
                        pri.productID,
                        pri.isActive,
                        pri.producePacks,
                        pri.unit,
                        pri.producePacksInKG,
                        spoilageInPacks = pri.product.ledgerDetails.Where(x => x.priceID == pri.priceID && x.transactionStatusID == 1004 && x.ledger.logDate.Value.Month == dt.Month && x.ledger.logDate.Value.Year == dt.Year&&x.product.categoryID!= 1).Select(xq => xq.spoilageKG).Sum(),
                        pri.priceHistory.barcodeID,
                        pri.priceHistory.cost,
                    })
                });



            // The query runs here, as the serializer enumerates it; ReferenceLoopHandling.Ignore
            // skips any navigation property that points back into an object already being written.
            var jsonVar = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }


        public ActionResult loadProductsKaagapayOnly()
        {
            // Lists only active products whose stocks are not zero and whose categoryID is not 1,
            // with just ID, name, stocks and unit.
            var result = db.products.Join(db.categories,
                                        get => get.categoryID, cat => cat.categoryID, (get, cat) => new { get, cat }).Where(h => h.get.isActive == true && h.get.categoryID != 1 && h.get.stocks != 0)
                                        .Select(h => new
                                        {
                                            h.get.productID,
                                            h.get.productName,
                                            h.get.stocks,
                                            h.get.unit,
                                        }
                                        );
            var jsonVar = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None,
                       new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }

        public ActionResult BarcodeloadProducts(string bCode)
        {
            // Starts from the price history and joins the price row on priceID, so a barcode that
            // is on several history rows returns one entry per matching price row.
            var prices = db.priceHistories.Join(db.ProductPrices,
               prods => prods.priceID,
               p => p.priceID,
               (prods, p) => new { prods, p })
               .Where(r => r.prods.barcodeID == bCode && r.p.isActive == true && r.p.product.stocks != 0 && r.p.producePacksInKG != 0)
               .Select(r => new
               {
                   productName = r.prods.ProductPrices.Select(d => d.product.productName),
                   price = r.prods.price,
                   barcodeID = r.prods.barcodeID,
                   producePacksInKG = r.p.producePacksInKG,
                   producePacks = r.p.producePacks,
                   priceID = r.prods.priceID,
                   unit = r.p.unit,
                   qty = 1,
                   productID = r.prods.ProductPrices.Select(d => d.productID),
                   category = r.prods.ProductPrices.Select(d => d.product.category.catName),
               });

            var jsonVar = JsonConvert.SerializeObject(prices, Newtonsoft.Json.Formatting.None,
                   new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }
        public ActionResult TextloadProducts(string searchCode)
        {
            // Same shape as the barcode lookup, but it matches the exact product name and also
            // needs producePacks to be non-zero and stocks to be positive.
            var prices = db.priceHistories.Join(db.ProductPrices,
              prods => prods.priceID,
              p => p.priceID,
              (prods, p) => new { prods, p })
              .Where(r => r.p.product.productName == searchCode && r.p.isActive == true && r.p.product.stocks != 0 && r.p.producePacksInKG != 0 && r.p.producePacks != 0 && r.p.product.stocks > 0)
              .Select(r => new
              {
                  productName = r.prods.ProductPrices.Select(d => d.product.productName),
                  price = r.prods.price,
                  barcodeID = r.prods.barcodeID,
                  producePacksInKG = r.p.producePacksInKG,
                  producePacks = r.p.producePacks,
                  priceID = r.prods.priceID,
                  unit = r.p.unit,
                  qty = 1,
                  productID = r.prods.ProductPrices.Select(d => d.productID),
                  category = r.prods.ProductPrices.Select(d => d.product.category.catName),
              });

            var jsonVar = JsonConvert.SerializeObject(prices, Newtonsoft.Json.Formatting.None,
                   new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }

        public ActionResult ManualModeGetStocks(string pid)
        {
            // Returns a JSON array that is empty when the product is missing, inactive or has zero
            // stocks; qty again starts at 1.
            var productLists = db.products.Where(prod => prod.productID == pid && prod.isActive == true && prod.stocks != 0).Select(prod => new
            {
                productName = prod.productName,
                stocks = prod.stocks,
                qty = 1,
                unit = prod.unit,
            });

            var jsonVar = JsonConvert.SerializeObject(productLists, Newtonsoft.Json.Formatting.None,
                   new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }
        public ActionResult loadProductsDeactivated()
        {
            // Counterpart of loadProducts for inactive products, with a smaller projection that
            // has no stock, spoilage or cost fields.
            var result = db.products.Join(db.categories,
                get => get.categoryID, cat => cat.categoryID, (get, cat) => new { get, cat }).Where(h => h.get.isActive == false)
                .Select(h => new
                {
                    h.get.productID,
                    h.get.productName,
                    h.get.picture,
                    h.get.isActive,
                    categoryList = new
                    {

                        h.cat.categoryID,
                        h.cat.catName,
                        
                    },
                    pricesH = db.ProductPrices.Where(pri => h.get.productID == pri.productID).Select(pri => new
                    {
                        
                        pri.priceHistory.price,
                        pri.priceHistory.priceID,
                        pri.priceHistory.logDate,
                        pri.productID,
                        pri.isActive,
                        pri.priceHistory.barcodeID,
                    })
                });

            var jsonVar = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }

        public ActionResult loadCategory()
        {
            // categoryList carries the category ID here, not a nested object as in loadProducts.
            var result = db.categories.Select(cat => new
            {
                categoryList = cat.categoryID,
                cat.catName

            });
            var jsonVar = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult cmdSaveProduct(product p, string productName, decimal price, decimal cost, string barcode)
        {
            DateTime date = DateTime.Today;
            // This local context hides the controller's db field for the rest of the action and is
            // disposed explicitly before returning.
            POSEntities db = new POSEntities();
            var gu = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
            // productID and priceID use the same 8 GUID characters, but DateTime.Now is read
            // twice, so their five-digit time suffixes can differ by a millisecond.
            var productID = "PID-" + gu + DateTime.Now.ToString("ssfff");
            var priceID = "PRI-" + gu + DateTime.Now.ToString("ssfff");

            p.productName = productName;
            p.productID = productID;
            // A new product starts with zero stock and zero pack counts, and its first price row
            // is active at once.
            p.stocks = 0;
            p.isActive = true;


            ProductPrice pp = new ProductPrice();
            pp.productID = productID;
            pp.priceID = priceID;
            pp.isActive = true;
            pp.producePacks = 0;
            pp.producePacksInKG = 0;

            priceHistory c = new priceHistory();
            // DateTime.Today keeps only the date, unlike cmdAddProductPrices, which logs the full
            // time.
            c.logDate = date;
            c.price = price;
            c.cost = cost;
            c.priceID = priceID;
            c.barcodeID = barcode;

            db.ProductPrices.Add(pp);
            db.priceHistories.Add(c);
            db.products.Add(p);
            // Stores the new ID for UploadPhoto, which reads this key to know which product the
            // picture belongs to.
            Session["CDID"] = p.productID;
            

            // The product, its price row and the price history are inserted in one SaveChanges.
            db.SaveChanges();

            // After saving, the response is the category list, not the new product.
            var result = db.categories.Select(cat => new
            {
                categoryList = cat.categoryID,
                cat.catName
            });
            var jsonVar = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            db.Dispose();
            return Content(jsonVar, "application/json");
        }



        /// <summary>
        /// Same steps as cmdSaveProduct, except that the name comes from the bound product model
        /// instead of a separate productName parameter.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult cmdSaveProductPasalubong(product p, decimal price,decimal cost, string barcode)
        {
            DateTime date = DateTime.Today;
            POSEntities db = new POSEntities();
            var gu = Guid.NewGuid().ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();
            var productID = "PID-" + gu + DateTime.Now.ToString("ssfff");
            var priceID = "PRI-" + gu + DateTime.Now.ToString("ssfff");

            p.productID = productID;
            p.isActive = true;
            p.stocks = 0;

            ProductPrice pp = new ProductPrice();
            pp.productID = productID;
            pp.priceID = priceID;
            pp.isActive = true;
            pp.producePacks = 0;
            pp.producePacksInKG = 0;

            priceHistory c = new priceHistory();
            c.logDate = date;
            c.price = price;
            c.cost = cost;
            c.priceID = priceID;
            c.barcodeID = barcode;

            db.ProductPrices.Add(pp);
            db.priceHistories.Add(c);
            db.products.Add(p);
            Session["CDID"] = p.productID;
            
            db.SaveChanges();

            var result = db.categories.Select(cat => new
            {
                categoryList = cat.categoryID,
                cat.catName
            });
            var jsonVar = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            db.Dispose();
            return Content(jsonVar, "application/json");
        }

        public ActionResult checkBarcode(string barcodeID)
        {
            // Returns one entry per history row carrying this barcode, each with an array of
            // product names, so an empty array means the barcode is not in use.
            var prices = db.priceHistories.Where(prod => prod.barcodeID == barcodeID).
                Select(prod => new
                {
                    productName = prod.ProductPrices.Select(d => d.product.productName),

                });



            var jsonVar = JsonConvert.SerializeObject(prices, Newtonsoft.Json.Formatting.None,
                   new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }
        public ActionResult getProducers()
        {
            // Lists every producer's name and prodID, with no filter.
            var producers = db.producers.Select(prod => new
            {
                prod.producerName,
                prod.prodID

            });
            var jsonVar = JsonConvert.SerializeObject(producers, Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            return Content(jsonVar, "application/json");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UploadPhoto(HttpPostedFileBase img)
        {
            
            if (img != null)
            {
                byte[] imgbyte = null;
                // Reads exactly ContentLength bytes from the upload stream into memory.
                using (var reader = new BinaryReader(img.InputStream))
                {
                    imgbyte = reader.ReadBytes(img.ContentLength);
                }

                // The product is the one most recently saved in this session; with no CDID set,
                // prodID is null and no product matches.
                var prodID = Session["CDID"]?.ToString();
                
                var a = db.products.FirstOrDefault(b => b.productID == prodID);

                if (a != null)
                {
                    a.picture = imgbyte;
                }
                // Runs even when no product matched, in which case there are no changes to save.
                db.SaveChanges();
            }
            ModelState.AddModelError("", "Registration success! You can now sign in with your account.");
            // The request is redirected back to the page it came from.
            return Redirect(Request.UrlReferrer.ToString());


        }
        [HttpPost, ValidateAntiForgeryToken]
        public string updateProductPrice(string priceID, decimal price)
        {
            var logDateTime = DateTime.Today;
            //PROD PRICE
            var a = db.priceHistories.FirstOrDefault(x => x.priceID == priceID);
            if (a!=null)
            {
                a.price = price;
                a.logDate = logDateTime;
                db.SaveChanges();
            }
            // Returns "Updated" whether or not a history row with that priceID exists.
            return "Updated";

       
        }


        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdatePic(ProductPictureModel model)
        {
            // Uses a separate context that is disposed at the end of this action, apart from the
            // shared db field.
            POSEntities db2 = new POSEntities();
            var file = model.picture;

            var fileRecord = (from b in db2.products
                              where b.productID == model.productID
                              select b).FirstOrDefault();

            // With no product for the ID, a new product is inserted that has only its ID and
            // picture set; every other field keeps its default value.
            if (fileRecord == null) //INSERT
            {
                BinaryReader reader1 = new BinaryReader(file.InputStream);
                byte[] imgbyte = reader1.ReadBytes(file.ContentLength);

                product a = new product();

                a.productID = model.productID;
                a.picture = imgbyte;
                db2.products.Add(a);
                db2.SaveChanges();
            }
            else //UPDATE
            {
                

                    BinaryReader reader = new BinaryReader(file.InputStream);
                    byte[] imgbyte = reader.ReadBytes(file.ContentLength);

                    if (fileRecord != null)
                    {
                        fileRecord.picture = imgbyte;
                    }
                db2.SaveChanges();
            }
            // The response holds every product, picture bytes included, loaded through db2 after
            // the save.
            var productList1 = db2.products.ToList();

            var jsonVar = JsonConvert.SerializeObject(productList1, Newtonsoft.Json.Formatting.None,
                   new JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            db2.Dispose();
            return Content(jsonVar, "application/json");
        }

        public ActionResult RetrieveImage(string id)
        {
            // Null when no product matches or its picture is empty, and then the placeholder image
            // is served.
            byte[] cover = GetImageFromDataBase(id);

            if (cover != null)
            {
                // Always labelled image/jpeg, whatever format the stored bytes are in.
                return File(cover, "image/jpeg");
            }
            return File(Server.MapPath("~/images/noimage.png"), "image/png");
        }

        public byte[] GetImageFromDataBase(string id)
        {
            var q = from temp in db.products where temp.productID == id select temp.picture;
            // SingleOrDefault returns null for no match and throws if more than one product shares
            // the ID.
            byte[] cover = q.SingleOrDefault();
            return cover;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the shared context when MVC disposes the controller at the end of the
                // request.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
