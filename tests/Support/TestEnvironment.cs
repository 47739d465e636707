using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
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

        /// <summary>
        /// IDevice and IDeviceEntry name System.Windows.Controls.Control, and the runtime resolves
        /// that name when it loads a class implementing them (CH4Device, CH4DeviceEntry), which
        /// PresentationFramework can't do here. An empty class under that name in an in-memory
        /// assembly lets those classes load; a path that uses a WPF type still fails. This runs
        /// when the test assembly loads, before any method naming those classes is compiled.
        /// </summary>
        [ModuleInitializer]
        internal static void LetDeviceClassesLoad()
        {
            var presentationFramework = new Lazy<Assembly>(() =>
            {
                var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                assembly.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Controls.Control", TypeAttributes.Public).CreateType();
                return assembly;
            });
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => new AssemblyName(e.Name).Name == "PresentationFramework" ? presentationFramework.Value : null;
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
