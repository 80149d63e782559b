// Stands in for the part of IIS's session handling that Mono lacks: Mono's SessionStateModule gives
// a session only to handlers that implement IRequiresSessionState and ignores
// HttpContext.SetSessionStateBehavior. For a request whose application asked for Required, this
// module wraps the mapped asynchronous handler (Web API's) in one that carries the marker.
using System;
using System.Reflection;
using System.Web;
using System.Web.SessionState;

namespace SPR.Stubs.Web
{
    public class WebApiSessionModule : IHttpModule
    {
        static readonly PropertyInfo behavior = typeof(HttpContext).GetProperty(
            "SessionStateBehavior", BindingFlags.Instance | BindingFlags.NonPublic);

        public void Init(HttpApplication app)
        {
            app.PostMapRequestHandler += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                var handler = context.Handler as IHttpAsyncHandler;
                if (handler != null && !(handler is IRequiresSessionState)
                    && (SessionStateBehavior)behavior.GetValue(context) == SessionStateBehavior.Required)
                    context.Handler = new SessionHandler(handler);
            };
        }

        public void Dispose()
        {
        }

        class SessionHandler : IHttpAsyncHandler, IRequiresSessionState
        {
            readonly IHttpAsyncHandler inner;

            public SessionHandler(IHttpAsyncHandler inner)
            {
                this.inner = inner;
            }

            public bool IsReusable => false;

            public void ProcessRequest(HttpContext context) => inner.ProcessRequest(context);

            public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
                => inner.BeginProcessRequest(context, cb, extraData);

            public void EndProcessRequest(IAsyncResult result) => inner.EndProcessRequest(result);
        }
    }
}
