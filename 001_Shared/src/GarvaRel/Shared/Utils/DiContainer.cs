/*
 * Maps each registered type to a factory. An instance registration always hands back that same
 * object, a factory registration runs the factory on every Resolve, and registering a type again
 * replaces the earlier entry.
 */
using System;
using System.Collections.Generic;

namespace GarvaRel.Shared.Utils
{
    public class DiContainer
    {
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public static DiContainer Default { get; } = new DiContainer();

        public void Register<T>(T instance)
        {
            Register<T>(() => instance);
        }

        public void Register<T>(Func<T> factory)
        {
            lock (factories)
            {
                factories[typeof(T)] = () => factory();
            }
        }

        public T Resolve<T>()
        {
            Func<object> factory;
            lock (factories)
            {
                // Lookup is by the exact type given to Register, so an instance registered as its
                // interface is not found under its class.
                if (!factories.TryGetValue(typeof(T), out factory))
                {
                    throw new InvalidOperationException("No implementation registered for " + typeof(T).FullName);
                }
            }
            // Runs after the lock is released, so a slow factory does not hold up other callers.
            return (T)factory();
        }
    }
}
