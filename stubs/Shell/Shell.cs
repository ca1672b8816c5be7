// Stand-in for the Shell library of the Visual Studio SDK (Microsoft.VisualStudio.Shell), which
// needs WPF and so does not run on Mono. It holds only the members that the two packages call; the
// host stand-in in stubs/VsHost sites the packages through SetSite, as Visual Studio does.
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Base of a package: the host sites it, and it answers services through its site.
    /// </summary>
    public abstract class Package : IServiceProvider
    {
        private static IOleServiceProvider globalProvider;
        private OleMenuCommandService menuService;

        /// <summary>
        /// Sites the package: keeps the site as the global provider, then runs Initialize.
        /// </summary>
        public int SetSite(IOleServiceProvider site)
        {
            globalProvider = site;
            Initialize();
            return 0;
        }

        protected virtual void Initialize()
        {
            menuService = new OleMenuCommandService(this);
        }

        /// <summary>
        /// Answers IMenuCommandService with the package's own; asks the site for the rest.
        /// </summary>
        protected object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService))
            {
                return menuService;
            }
            return GetGlobalService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        public static object GetGlobalService(Type serviceType)
        {
            return QueryService(serviceType.GUID, serviceType.GUID);
        }

        /// <summary>
        /// HKCU key of the host's settings, named by its SLocalRegistry service.
        /// </summary>
        public RegistryKey ApplicationRegistryRoot
        {
            get
            {
                string root;
                ILocalRegistry2 registry = (ILocalRegistry2)QueryService(typeof(SLocalRegistry).GUID, typeof(ILocalRegistry2).GUID);
                registry.GetLocalRegistryRoot(out root);
                return Registry.CurrentUser.CreateSubKey(root);
            }
        }

        /// <summary>
        /// Asks the site for a service; null when the site has none.
        /// </summary>
        private static object QueryService(Guid service, Guid iid)
        {
            IntPtr pointer;
            if (globalProvider.QueryService(ref service, ref iid, out pointer) != 0)
            {
                return null;
            }
            object result = Marshal.GetObjectForIUnknown(pointer);
            Marshal.Release(pointer);
            return result;
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    }

    /// <summary>
    /// Menu command that raises BeforeQueryStatus whenever its status is asked.
    /// </summary>
    public class OleMenuCommand : MenuCommand
    {
        public event EventHandler BeforeQueryStatus;

        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id)
        {
        }

        public override int OleStatus
        {
            get
            {
                BeforeQueryStatus?.Invoke(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    /// <summary>
    /// Names the package's embedded menu resource, which the host reads back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
            ResourceID = resourceID;
        }

        public string ResourceID { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }
}
