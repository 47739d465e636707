// Stand-in for Prism's UnityBootstrapper (Prism is not served here): only the members this program
// calls. The container is the real Unity container.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Creates the container, registers one event aggregator, points the service locator at the
    /// container and then creates the shell.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        public void Run()
        {
            Container = new UnityContainer();
            var eventAggregator = new EventAggregator();
            Container.RegisterInstance(eventAggregator);
            Container.RegisterInstance<IEventAggregator>(eventAggregator);
            var locator = new UnityServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            CreateShell();
        }

        protected abstract DependencyObject CreateShell();
    }

    /// <summary>
    /// Lets CommonServiceLocator resolve from a Unity container.
    /// </summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.ResolveAll(serviceType);
        }
    }
}
