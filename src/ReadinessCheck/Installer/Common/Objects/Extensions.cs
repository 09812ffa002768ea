using System;
using System.Collections.Generic;
using Installer.Common.System;

namespace Installer.Common.Objects
{
    public static class Extensions
    {
        /// <summary>
        /// Runs action on every item; an item that throws is handed to onError (or logged when
        /// there is none) and the rest still run.
        /// </summary>
        public static void ForEachWithCatch<T>(this IEnumerable<T> source, Action<T> action, Action<Exception> onError = null)
        {
            foreach (T item in source)
            {
                try
                {
                    action(item);
                }
                catch (Exception ex)
                {
                    if (onError != null)
                    {
                        onError(ex);
                    }
                    else
                    {
                        Logging.LogError(ex.Message);
                    }
                }
            }
        }
    }
}
