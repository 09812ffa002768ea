/*
 * Drives JsonFilter by hand with no web server. A context whose request carries a JSON body is
 * wrapped in MVC's controller and action contexts. The filter's OnActionExecuting then runs, and
 * the test reads the typed object it placed in the action parameters.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Cyrarix.CCSWeb.Common;
using Xunit;

namespace Cyrarix.CCSWeb.Common.Tests
{
    public class JsonFilterTests
    {
        public class Widget
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        public class WidgetController : Controller
        {
            /// <summary>
            /// The parameter name, widgets, is the key the test expects the filter to fill.
            /// </summary>
            public ActionResult Save(Widget widgets)
            {
                return null;
            }
        }

        /// <summary>
        /// Overrides only ContentType and InputStream. The other HttpRequestBase members throw
        /// NotImplementedException, so the filter must read nothing else.
        /// </summary>
        private class JsonRequest : HttpRequestBase
        {
            private readonly Stream body;

            public JsonRequest(string json)
            {
                body = new MemoryStream(Encoding.UTF8.GetBytes(json));
            }

            /// <summary>
            /// The setter is ignored, so the content type always stays JSON.
            /// </summary>
            public override string ContentType { get { return "application/json; charset=utf-8"; } set { } }
            public override Stream InputStream { get { return body; } }
        }

        /// <summary>
        /// Only Request is overridden, and the filter reaches the body through it.
        /// </summary>
        private class JsonContext : HttpContextBase
        {
            private readonly HttpRequestBase request;

            public JsonContext(HttpRequestBase request)
            {
                this.request = request;
            }

            public override HttpRequestBase Request { get { return request; } }
        }

        [Fact]
        public void JsonBodyBecomesTheWidgetsParameter()
        {
            var controller = new WidgetController();
            var controllerContext = new ControllerContext(new JsonContext(new JsonRequest("{\"Name\":\"proxy\",\"Count\":3}")), new RouteData(), controller);
            var action = new ReflectedActionDescriptor(typeof(WidgetController).GetMethod("Save"), "Save", new ReflectedControllerDescriptor(typeof(WidgetController)));
            // The parameter dictionary starts empty, so any entry present after the call was put
            // there by the filter.
            var context = new ActionExecutingContext(controllerContext, action, new Dictionary<string, object>());

            new JsonFilter { JsonDataType = typeof(Widget) }.OnActionExecuting(context);

            var widget = Assert.IsType<Widget>(context.ActionParameters["widgets"]);
            Assert.Equal("proxy", widget.Name);
            Assert.Equal(3, widget.Count);
        }
    }
}
