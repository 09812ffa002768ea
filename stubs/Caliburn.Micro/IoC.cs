// Stands in for Caliburn.Micro 2/3's static service locator IoC, as 007 calls it; the start
// code points it at the container.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public static class IoC
    {
        /// <summary>
        /// Gets all instances of a particular type; set by the bootstrapper.
        /// </summary>
        public static Func<Type, IEnumerable<object>> GetAllInstances = service =>
        {
            throw new InvalidOperationException("IoC is not initialized.");
        };
    }
}
