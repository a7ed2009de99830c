// Stand-in for MvvmCross (not the real library): the IoC container with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// Never null here, since the container is built on first use; in MvvmCross this is null
        /// until setup creates the provider.
        /// </summary>
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance;
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>
    /// Offers no child containers, open-generic registration or property injection, all of which
    /// the MvvmCross container supports.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private static readonly Lazy<MvxIoCProvider> _instance = new Lazy<MvxIoCProvider>(() => new MvxIoCProvider());
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static IMvxIoCProvider Instance => _instance.Value;

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_resolvers)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
            {
                // Throws plain MvxException here, where MvvmCross throws its own resolve
                // exception, a subclass of it, so a catch for that subclass never fires with this
                // stub.
                throw new MvxException("Failed to resolve type " + type.FullName);
            }
            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = (T)value;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_resolvers)
            {
                _resolvers.TryGetValue(type, out resolver);
            }
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            Register(typeof(TFrom), () => IoCConstruct(typeof(TTo)));
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            Register(typeof(TInterface), () => theObject);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            object instance = null;
            var gate = new object();
            Register(typeof(TInterface), () =>
            {
                lock (gate)
                {
                    return instance ??= theConstructor();
                }
            });
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(() => IoCConstruct<TType>());
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>
        /// Calls the public constructor, resolving each parameter; an optional parameter that
        /// can't be resolved takes its default.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new MvxException("No public constructor on " + type.FullName);
            var arguments = constructor.GetParameters().Select(p => ResolveParameter(type, p)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new MvxException(e.InnerException, "Failed to construct " + type.FullName);
            }
        }

        private object ResolveParameter(Type owner, ParameterInfo parameter)
        {
            if (TryResolve(parameter.ParameterType, out var value))
            {
                return value;
            }
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            throw new MvxException("Failed to resolve parameter " + parameter.Name + " (" + parameter.ParameterType.Name + ") of " + owner.FullName);
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers)
            {
                _resolvers[type] = resolver;
            }
        }
    }
}
