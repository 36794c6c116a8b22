/*
 * Static registry that maps a type to a lazily created single instance: Register stores a factory,
 * and Resolve runs it once on first request and returns that same object afterwards.
 */
using System;
using System.Collections.Generic;

namespace Guidelines.Mobile.Services
{
    public static class ServiceContainer
    {
        static Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        /// <summary>
        /// Registering the same type again replaces the earlier entry.
        /// </summary>
        public static void Register<T>(Func<T> function) =>
            services[typeof(T)] = new Lazy<object>(() => function());

        public static T Resolve<T>() => (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            if (services.TryGetValue(type, out Lazy<object> service))
            {
                return service.Value;
            }

            // Resolving an unregistered type throws rather than returning null.
            throw new KeyNotFoundException($"Service not found for type '{type}'");
        }
    }
}
