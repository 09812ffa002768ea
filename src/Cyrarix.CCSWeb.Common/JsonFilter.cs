/*
 * Action filter that, for requests whose content type contains application/json, reads the whole
 * request body, deserializes it with JavaScriptSerializer into JsonDataType and passes the result
 * to the action as its parameter named widgets, replacing whatever model binding put there.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Web.Mvc;
using Cyrarix.Common.Logging;

namespace Cyrarix.CCSWeb.Common
{
	public class JsonFilter : ActionFilterAttribute
	{
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

		public System.Type JsonDataType { get; set; }

		public override void OnActionExecuting(ActionExecutingContext filterContext)
		{
            Logger.Trace("OnActionExecuting...");

			if (filterContext.HttpContext.Request.ContentType.Contains("application/json"))
			{
				String inputContent;
				using (var sr = new StreamReader(filterContext.HttpContext.Request.InputStream))
				{
					inputContent = sr.ReadToEnd();
				}
				var serializer = new JavaScriptSerializer();
				var result = serializer.Deserialize(inputContent, JsonDataType);
				filterContext.ActionParameters["widgets"] = result;
			}
		}
	}
}
