/*
 * Maps a service type plus an optional name to a factory delegate. Resolve looks up the unnamed
 * registration and otherwise builds the type by reflection. Build takes the constructor with the
 * most parameters and resolves each parameter the same way, recursing until it reaches registered
 * services or types with parameterless constructors. Singleton registrations wrap the factory in a
 * Lazy, so the first Resolve creates the instance. The dictionary is locked for registration and
 * lookup, but factories run after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yandex.Ioc
{
    /// <summary>
    /// Registers services and resolves them; a concrete type that is not registered is built through
    /// its constructor, its parameters resolved in turn.
    /// </summary>
    public class IocContainer
    {
        /// <summary>
        /// The key is the service type and the name, with null for an unnamed registration;
        /// registering the same key again replaces the earlier factory.
        /// </summary>
        private readonly Dictionary<Tuple<Type, string>, Func<object>> _registrations = new Dictionary<Tuple<Type, string>, Func<object>>();

        public void Register<TService, TImplementation>() where TImplementation : TService
        {
            Register<TService, TImplementation>(null, false);
        }

        /// <summary>
        /// A singleton registration builds one instance and hands it to every consumer.
        /// </summary>
        public void Register<TService, TImplementation>(string name, bool singleton) where TImplementation : TService
        {
            // Build runs each time the factory is called, not at registration, so a missing
            // dependency shows up only when the service is resolved.
            Register<TService, TImplementation>(() => (TImplementation)Build(typeof(TImplementation)), name, singleton);
        }

        public void Register<TService, TImplementation>(Func<TImplementation> factory, string name, bool singleton) where TImplementation : TService
        {
            Func<object> create = () => factory();
            if (singleton)
            {
                // Lazy's default thread-safe mode runs the factory once, even when first calls
                // race.
                var instance = new Lazy<object>(create);
                create = () => instance.Value;
            }
            lock (_registrations)
            {
                _registrations[Tuple.Create(typeof(TService), name)] = create;
            }
        }

        public void RegisterInstance<TService>(TService instance)
        {
            Register<TService, TService>(() => instance, null, false);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        private object Resolve(Type type)
        {
            Func<object> create;
            lock (_registrations)
            {
                // Only unnamed registrations are looked up, so services registered under a name
                // are never returned by Resolve.
                _registrations.TryGetValue(Tuple.Create(type, (string)null), out create);
            }
            return create != null ? create() : Build(type);
        }

        private object Build(Type type)
        {
            // Abstract types and interfaces cannot be constructed, so they must be registered.
            if (type.IsAbstract || type.IsInterface)
            {
                throw new InvalidOperationException("Nothing is registered for " + type);
            }
            // With constructors (IPath) and (IPath, IDictionary), the two-parameter one is chosen.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
