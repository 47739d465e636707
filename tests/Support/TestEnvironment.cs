using System;
using System.Runtime.InteropServices;
using CommonServiceLocator;
using Prism.Events;
using Prism.Unity;
using Thorlabs.QEPAS.Shared.Common;
using Unity;
using Xunit;

// The device and logger stand-ins keep process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.QEPAS.Tests.Support
{
    /// <summary>
    /// Fills the service locator as the Shell's bootstrapper does: one event aggregator under both
    /// names, the logger and the environment settings.
    /// </summary>
    public static class TestEnvironment
    {
        private static readonly object _lock = new object();
        private static IUnityContainer _container;

        public static IUnityContainer Container
        {
            get
            {
                Initialize();
                return _container;
            }
        }

        public static void Initialize()
        {
            lock (_lock)
            {
                if (_container != null)
                {
                    return;
                }
                var container = new UnityContainer();
                var eventAggregator = new EventAggregator();
                container.RegisterInstance(eventAggregator);
                container.RegisterInstance<IEventAggregator>(eventAggregator);
                container.RegisterInstance(new ThorLogger());
                container.RegisterInstance(new ApplicationEnvironmentVariable
                {
                    TimeIndication = TimeIndication.TimeSpan,
                    PressureUnit = PressureUnit.Torr,
                    FlowUnit = FlowUnit.sccm,
                    ListTimeOut = 2000
                });
                var locator = new UnityServiceLocatorAdapter(container);
                ServiceLocator.SetLocatorProvider(() => locator);
                _container = container;
            }
        }

        /// <summary>
        /// Sets (or with null, removes) a variable that the native stand-ins read: on Linux the
        /// runtime keeps its own copy of the environment, so the C library's one is set directly.
        /// </summary>
        public static void SetNativeEnvironment(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            if (!OperatingSystem.IsWindows())
            {
                if (value == null)
                {
                    unsetenv(name);
                }
                else
                {
                    setenv(name, value, 1);
                }
            }
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        public static ApplicationEnvironmentVariable EnvironmentVariable => Container.Resolve<ApplicationEnvironmentVariable>();
    }
}
