// Stand-in for Prism's Prism.Ioc contracts (IContainerProvider, IContainerRegistry, IContainerExtension) and
// the registration/resolution extension methods.
using System;
using Prism.Mvvm;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        bool IsRegistered(Type type);
        bool IsRegistered(Type type, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        internal static bool IsRegistered(this IContainerProvider provider, Type type, string name) => ((IContainerRegistry)provider).IsRegistered(type, name);
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));

        public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));

        /// <summary>
        /// Registers a page under its type name (or the given name) for navigation URIs.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            // Only the container registration is made here, whereas Prism's RegisterForNavigation
            // also records the name and view type in its PageNavigationRegistry.
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            registry.RegisterForNavigation<TView>(name);
        }

        public static void RegisterDialog<TView>(this IContainerRegistry registry, string name = null)
        {
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }

        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            registry.RegisterDialog<TView>(name);
        }
    }
}
