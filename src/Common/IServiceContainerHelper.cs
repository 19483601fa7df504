using System;
using System.ComponentModel.Design;

namespace ZALRELIN.Common
{
    public static class IServiceContainerHelper
    {
        /// <summary>
        /// Registers a service that the factory creates on its first request.
        /// </summary>
        public static void AddService<T>(IServiceContainer container, Func<T> factory)
        {
            container.AddService(typeof(T), delegate(IServiceContainer c, Type serviceType) { return factory(); });
        }
    }
}
