/*
 * Serves a producer registration page, returns producer records to client script as JSON, and
 * inserts new producers. Reads project the listed producer columns into anonymous objects, so only
 * those fields are serialized. The two filtered reads page by key: the caller passes the last
 * prodID it has seen as i and a page size p, and gets the next p matching rows in prodID order.
 * All actions share one database context per controller instance, released in Dispose.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using POS.Models;
using Newtonsoft.Json;

namespace POS.Controllers
{
    public class ProducerController : Controller
    {
        /// <summary>
        /// Queries here are deferred and run during serialization, so the context must stay open
        /// until each action has built its response.
        /// </summary>
        POSEntities db = new POSEntities();
        // GET: Producer
        public ActionResult Register()
        {
            return View();
        }

        public ActionResult loadProducers()
        {

            // No filter or ordering: every producer is returned in one response.
            var x = db.producers.Select(producers => new
            {
                producers.address,
                producers.contactNo,
                producers.emailAddress,
                producers.employmentSize,
                producers.legalStatus,
                producers.natureOfBusiness,
                producers.owner,
                producers.prodID,
                producers.producerName,
                producers.productDescription,
                producers.rawMaterialUsed


            });
            // Serializing the IQueryable is what runs the database query.
            string json = JsonConvert.SerializeObject(x, Formatting.None, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });

            return Content(json, "application/json");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult cmdSaveProducers(producer producer)
        {
            // The producer is filled by model binding from the posted fields; SaveChanges inserts
            // it.
            db.producers.Add(producer);
            db.SaveChanges();

            return Json("success", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult loadProducer23(string q, int p, int i)
        {
            // Example: q="rice", i=40, p=10 returns up to ten producers whose name contains "rice"
            // with prodID above 40, lowest first. The client then passes the last prodID back as
            // i. The max field counts all producers, ignoring the filter, and repeats on every
            // row.
            var query = db.producers.Where(producers => producers.producerName.Contains(q) && producers.prodID > i)
                .Select(producers => new
                {

                    producers.address,
                    producers.contactNo,
                    producers.emailAddress,
                    producers.employmentSize,
                    producers.legalStatus,
                    producers.natureOfBusiness,
                    producers.owner,
                    producers.prodID,
                    producers.producerName,
                    producers.productDescription,
                    producers.rawMaterialUsed,
                    max = db.producers.Count(),

                }).OrderBy(w => w.prodID).Take(p);

            string json = JsonConvert.SerializeObject(query, Formatting.None, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });

            return Content(json, "application/json");
        }

        /// <summary>
        /// Same paged query as loadProducer23 without max. It has no HttpPost attribute, so GET
        /// requests reach it.
        /// </summary>
        public ActionResult loadPr(string q, int p, int i)
        {

            var q1 = db.producers.Where(producers => producers.producerName.Contains(q) && producers.prodID > i)
                .Select(producers => new
                {

                    producers.address,
                    producers.contactNo,
                    producers.emailAddress,
                    producers.employmentSize,
                    producers.legalStatus,
                    producers.natureOfBusiness,
                    producers.owner,
                    producers.prodID,
                    producers.producerName,
                    producers.productDescription,
                    producers.rawMaterialUsed,
                }).OrderBy(w => w.prodID).Take(p);


            string json = JsonConvert.SerializeObject(q1, Formatting.None, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });

            return Content(json, "application/json");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on the managed path.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }




}
