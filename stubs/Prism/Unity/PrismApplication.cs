// Stand-in for Prism.Unity.Forms' Prism.Unity.PrismApplication and UnityContainerExtension (over Unity 5).
using System;
using System.Linq;
using Prism.Ioc;
using Unity;
using Unity.Injection;
using Unity.Resolution;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer)
        {
        }

        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }

    /// <summary>
    /// Prism's container contracts over a Unity container. Named registrations of object (pages, dialog views)
    /// are built with their parameterless constructor.
    /// </summary>
    public class UnityContainerExtension : IContainerExtension
    {
        private readonly IUnityContainer m_container = new UnityContainer();

        public IUnityContainer Instance => this.m_container;

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            this.m_container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            this.m_container.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            this.m_container.RegisterType(from, to);
            return this;
        }

        /// <summary>
        /// Prism.Unity's named Register passes the registration to Unity unchanged and lets Unity
        /// choose the constructor. For object registrations whose type has a parameterless
        /// constructor, this stub forces that one instead.
        /// </summary>
        public IContainerRegistry Register(Type from, Type to, string name)
        {
            if (from == typeof(object) && to.GetConstructor(Type.EmptyTypes) != null)
                this.m_container.RegisterType(from, to, name, new InjectionConstructor());
            else
                this.m_container.RegisterType(from, to, name);
            return this;
        }

        public bool IsRegistered(Type type) => this.m_container.IsRegistered(type);

        public bool IsRegistered(Type type, string name) => this.m_container.IsRegistered(type, name);

        public object Resolve(Type type) => this.m_container.Resolve(type);

        public object Resolve(Type type, string name) => this.m_container.Resolve(type, name);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            return this.m_container.Resolve(type, parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray());
        }
    }
}
