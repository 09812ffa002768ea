// Stands in for System.ServiceModel.Activation.ServiceRoute (Mono's System.ServiceModel.Activation
// lacks it) together with the WCF REST dispatch behind it. Mono's WCF gives operations no
// HttpContext or session, so this is an ASP.NET route whose handler requires session state and
// calls the operation itself: the method of the resolved service class whose [WebInvoke]/[WebGet]
// HTTP method and UriTemplate match the request, with the template variables bound to the
// parameters by name and the XML request body passed as an XElement parameter. A returned XElement
// is written as the response. HttpContext.Current stays set during the operation.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Routing;
using System.Web.SessionState;
using System.Xml.Linq;
using Castle.Facilities.WcfIntegration;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : RouteBase
    {
        private readonly string routePrefix;
        private readonly ServiceHandler handler;

        public ServiceRoute(string routePrefix, WindsorServiceHostFactory serviceHostFactory, Type serviceType)
        {
            this.routePrefix = routePrefix.Trim('/');
            handler = new ServiceHandler(this.routePrefix, serviceHostFactory, serviceType);
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            // "~/Prefix" or "~/Prefix/..."
            var path = httpContext.Request.AppRelativeCurrentExecutionFilePath.Substring(2) + httpContext.Request.PathInfo;
            if (path.Equals(routePrefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(routePrefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                return new RouteData(this, new HandlerRouteHandler(handler));
            }
            return null;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }

        private class HandlerRouteHandler : IRouteHandler
        {
            private readonly IHttpHandler handler;

            public HandlerRouteHandler(IHttpHandler handler)
            {
                this.handler = handler;
            }

            public IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return handler;
            }
        }
    }

    internal class ServiceHandler : IHttpHandler, IRequiresSessionState
    {
        private static readonly Uri BaseAddress = new Uri("http://localhost/");
        private readonly string routePrefix;
        private readonly WindsorServiceHostFactory factory;
        private readonly Type serviceType;

        public ServiceHandler(string routePrefix, WindsorServiceHostFactory factory, Type serviceType)
        {
            this.routePrefix = routePrefix;
            this.factory = factory;
            this.serviceType = serviceType;
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            // the part of the (still escaped) path after "<application>/<prefix>", plus the query
            var appPath = request.ApplicationPath.TrimEnd('/');
            var rest = request.Url.AbsolutePath.Substring(Math.Min(request.Url.AbsolutePath.Length, appPath.Length + 1 + routePrefix.Length));
            var candidate = new Uri(BaseAddress, rest.TrimStart('/') + request.Url.Query);

            var service = factory.ResolveService(context, serviceType);
            try
            {
                var pathMatched = false;
                foreach (var method in service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    string httpMethod, template;
                    var invoke = method.GetCustomAttribute<WebInvokeAttribute>();
                    var get = method.GetCustomAttribute<WebGetAttribute>();
                    if (invoke != null)
                    {
                        httpMethod = invoke.Method ?? "POST";
                        template = invoke.UriTemplate;
                    }
                    else if (get != null)
                    {
                        httpMethod = "GET";
                        template = get.UriTemplate;
                    }
                    else
                    {
                        continue;
                    }

                    var match = new UriTemplate(template ?? method.Name).Match(BaseAddress, candidate);
                    if (match == null)
                    {
                        continue;
                    }
                    pathMatched = true;
                    if (string.Equals(httpMethod, request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    {
                        Invoke(context, service, method, match);
                        return;
                    }
                }
                context.Response.StatusCode = pathMatched ? 405 : 404;
            }
            finally
            {
                factory.ReleaseService(context, service);
            }
        }

        private static void Invoke(HttpContext context, object service, MethodInfo method, UriTemplateMatch match)
        {
            var parameters = method.GetParameters();
            var arguments = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                var value = match.BoundVariables[parameter.Name];
                if (parameter.ParameterType == typeof(XElement))
                {
                    arguments[i] = context.Request.ContentLength > 0 ? XElement.Load(context.Request.InputStream) : null;
                }
                else if (value != null && (value.Length > 0 || parameter.ParameterType == typeof(string)))
                {
                    // Converts with the parameter type's TypeDescriptor converter, where WCF uses
                    // its QueryStringConverter.
                    arguments[i] = TypeDescriptor.GetConverter(parameter.ParameterType).ConvertFromInvariantString(value);
                }
                else if (parameter.ParameterType.IsValueType)
                {
                    arguments[i] = Activator.CreateInstance(parameter.ParameterType);
                }
            }

            object result;
            try
            {
                result = method.Invoke(service, arguments);
            }
            catch (TargetInvocationException ex)
            {
                // The operation's exception goes on to ASP.NET with its own stack, where WCF would
                // catch it and answer with an error response of its own.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            // A result of any other type, or a void method, writes no body, where WCF would
            // serialize the return value.
            var xml = result as XElement;
            if (xml != null)
            {
                context.Response.ContentType = "application/xml";
                context.Response.Write(xml.ToString(SaveOptions.DisableFormatting));
            }
        }
    }
}
