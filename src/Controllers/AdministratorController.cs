/*
 * Handles sign-in, registration and sign-out, keeping the signed-in user's id and upper-cased name
 * in session. SignIn finds the account by username, turns a matching plain-text stored password
 * into a hash, then checks the hash and redirects to the order page. Every failure, including any
 * exception, shows the Login view with one generic message. RegisterAccount refuses a taken
 * username, builds an id and stores only the hashed password. All actions share one POSEntities
 * context, disposed along with the controller.
 */
using POS.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;


namespace POS.Controllers
{
    public class AdministratorController : Controller
    {
        private POSEntities db = new POSEntities();

        
        public ActionResult Login()
        {
            if (Request.IsAuthenticated)
            {
                return RedirectToAction("Dashboard", "Home");
            }

            return View();
        }


        public ActionResult Register()
        {
            return View();
        }



        [HttpPost, AllowAnonymous]
        public ActionResult SignIn(user acc)
        {
            try
            {
                if (ModelState.IsValid) {


                    string user = acc.uname;
                    // A missing password becomes an empty string, so the comparison and the
                    // hashing calls below get a non-null value.
                    string pass = acc.upass ?? "";

                    var sign_in = db.users.SingleOrDefault(e => e.uname == user);

                    // An account stored before passwords were hashed holds it in plain text: its first sign-in hashes it.
                    if (sign_in != null && !IsHashed(sign_in.upass) && sign_in.upass == pass)
                    {
                        sign_in.upass = Crypto.HashPassword(pass);
                        db.SaveChanges();
                    }

                    // After the upgrade above, upass holds a hash in both cases, so this one check
                    // covers old and new accounts.
                    if (sign_in != null && Crypto.VerifyHashedPassword(sign_in.upass, pass))
                    {

                        Session["UID"] = sign_in.Uid;
                        Session["Uname"] = sign_in.name?.ToUpper();
                        return Redirect("../Transaction/Order");
                    }
                    else
                    {
                        ModelState.AddModelError("", "Invalid username or password!");
                        return View("Login");
                    }


                }
                else
                {
                    ModelState.AddModelError("", "Invalid username or password!");
                    return View("Login");
                }
            }
            catch {

                // Any exception lands here, for example SingleOrDefault throwing when two rows
                // share a username, and it gets the same message as a wrong password.
                ModelState.AddModelError("", "Invalid username or password!");
                return View("Login");
            }
        }

        [HttpPost, ValidateAntiForgeryToken, AllowAnonymous]
        public ActionResult RegisterAccount(user u)
        {
            string ShortGuid;
            Guid guid = Guid.NewGuid();

            // The GUID string without dashes is 32 hex digits; only the first 8 are kept,
            // upper-cased.
            ShortGuid = guid.ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 8).ToUpper();

            if (u.uname == null)
                return RedirectToAction("Login", "Administrator");

            user checkUser = db.users.SingleOrDefault(e => e.uname == u.uname);
            if (checkUser != null)
            {
                ModelState.AddModelError("", "username has already taken.");
                return View("Login");
            }

            // Eight GUID digits plus the current seconds and milliseconds, e.g. "UN" + "3F2A9C1B"
            // + "07123" gives a 15-character id.
            u.Uid = "UN" + ShortGuid + DateTime.Now.ToString("ssfff");
            u.upass = Crypto.HashPassword(u.upass ?? "");

            db.users.Add(u);
            db.SaveChanges();

            // The success message goes through ModelState so the Login view shows it where it
            // shows errors.
            ModelState.AddModelError("", "Registration success! You can now sign in with your account.");
            return View("Login");

        }

        // Crypto.HashPassword's value is 49 bytes in base64.
        private static bool IsHashed(string upass)
        {
            try
            {
                // Plain text that is not valid base64 throws FormatException and counts as not
                // hashed.
                return upass != null && Convert.FromBase64String(upass).Length == 49;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        [HttpGet]
        public ActionResult SignOut()
        {
            Session.RemoveAll();
            return RedirectToAction("Login");
        }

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
