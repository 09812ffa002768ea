/*
 * Adds an object extension that renders any value as JSON with JavaScriptSerializer for log
 * output.
 */
using System;
using System.Web.Script.Serialization;

namespace Cyrarix.Common.Helpers
{
    internal static class LogHelper
    {
        #region Public Methods

        /// <summary>
        /// Dumps the object as a serialized JSON.
        /// </summary>
        internal static string ToJson(this object input)
        {
            try
            {
                return new JavaScriptSerializer().Serialize(input);
            }
            catch (Exception ex)
            {
                // A serialization error becomes a text holding the exception instead of being
                // thrown, so a log call never fails because of the object it dumps.
                return string.Format("Object could to serialized to JSON. ({0})", ex);
            }
        }

        #endregion
    }
}
