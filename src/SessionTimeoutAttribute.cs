using System.Web.Mvc;

namespace POS
{
    /// <summary>
    /// Sends a request whose session holds no signed-in user (Session["UID"], set by
    /// AdministratorController.SignIn) to the sign-in page.
    /// </summary>
    public class SessionTimeoutAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var session = filterContext.HttpContext.Session;
            if (session == null || session["UID"] == null)
            {
                filterContext.Result = new RedirectResult("~/Administrator/Login");
                return;
            }
            base.OnActionExecuting(filterContext);
        }
    }
}
