// Stand-in for the sign-in that this project lacks: every request's session gets the user id that
// web.config's appSettings "SignInStandIn.UserId" names, as Session["uid"].
using System;
using System.Configuration;
using System.Web;

namespace Stubs
{
    public class SignInStandIn : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.PostAcquireRequestState += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                if (context.Session != null && context.Session["uid"] == null)
                    context.Session["uid"] = ConfigurationManager.AppSettings["SignInStandIn.UserId"];
            };
        }

        public void Dispose() { }
    }
}
