using POS.Models;
using System;
using System.Linq;
using System.Web;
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
                    string pass = acc.upass;

                    var sign_in = db.users.SingleOrDefault(e => e.uname == user && e.upass == pass);

                    if (sign_in != null)
                    {

                        Session["UID"] = sign_in.Uid;
                        Session["Uname"] = sign_in.name.ToUpper();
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

                ModelState.AddModelError("", "Invalid username or password!");
                return View("Login");
            }
        }

        [AllowAnonymous]
        public ActionResult RegisterAccount(user u)
        {
            string ShortGuid;
            Guid guid = Guid.NewGuid();

            ShortGuid = guid.ToString().Replace("-", string.Empty).Replace("+", string.Empty).Substring(0, 2).ToUpper();

            if (u.uname == null)
                return RedirectToAction("Login", "Administrator");

            user checkUser = db.users.SingleOrDefault(e => e.uname == u.uname);
            if (checkUser != null)
            {
                ModelState.AddModelError("", "username has already taken.");
                return View("Login");
            }

            u.Uid = "UN" + ShortGuid + DateTime.Now.ToString("ssfff");

            db.users.Add(u);
            db.SaveChanges();

            ModelState.AddModelError("", "Registration success! You can now sign in with your account.");
            return View("Login");

        }

        [HttpGet]
        public ActionResult SignOut()
        {
            Session.RemoveAll();
            return RedirectToAction("Login");
        }
    }
}
