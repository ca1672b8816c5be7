// Stand-in for Visual Studio, which can't be had here: a console program that opens a solution,
// loads the packages as Visual Studio does, shows their menus and command states, and clicks one
// of their menu items. Only the members that the packages and the wizard call are given.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VsHost
{
    public static class Program
    {
        /// <summary>
        /// VsHost solution.sln [--vs version] [--select project] [--load package.dll]... [--click caption]
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string sln = null;
            string version = "14.0";
            string selected = null;
            string click = null;
            List<string> packages = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--vs": version = args[++i]; break;
                    case "--select": selected = args[++i]; break;
                    case "--load": packages.Add(args[++i]); break;
                    case "--click": click = args[++i]; break;
                    default: sln = args[i]; break;
                }
            }
            if (sln == null)
            {
                Console.WriteLine("Usage: VsHost solution.sln [--vs version] [--select project] [--load package.dll]... [--click caption]");
                return 1;
            }

            // The menus come from the packages' menu resources before any package is loaded.
            Menus menus = new Menus();
            HostSolution solution = new HostSolution(sln, version, selected, menus.CommandBars);
            List<Type> packageTypes = new List<Type>();
            List<List<MenuItem>> buttons = new List<List<MenuItem>>();
            foreach (string path in packages)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetTypes())
                {
                    if (type.IsDefined(typeof(PackageRegistrationAttribute), false))
                    {
                        string resource = type.GetCustomAttribute<ProvideMenuResourceAttribute>().ResourceID;
                        buttons.Add(menus.Add(XDocument.Load(type.Assembly.GetManifestResourceStream(resource))));
                        packageTypes.Add(type);
                    }
                }
            }
            menus.Build();

            List<IMenuCommandService> services = new List<IMenuCommandService>();
            foreach (Type type in packageTypes)
            {
                Package package = (Package)Activator.CreateInstance(type);
                package.SetSite((IOleServiceProvider)solution.Dte);
                services.Add((IMenuCommandService)((IServiceProvider)package).GetService(typeof(IMenuCommandService)));
            }
            menus.Print();

            MenuCommand clicked = null;
            for (int i = 0; i < services.Count; i++)
            {
                foreach (MenuItem button in buttons[i])
                {
                    MenuCommand command = services[i].FindCommand(button.Command);
                    // Asking the status raises BeforeQueryStatus, as a menu about to show does.
                    int status = command.OleStatus;
                    Console.WriteLine(button.Caption + ": " + (command.Enabled ? "enabled" : "disabled"));
                    if (button.Caption == click)
                    {
                        clicked = command;
                    }
                }
            }
            if (click != null)
            {
                if (clicked == null)
                {
                    Console.WriteLine("No menu item " + click);
                    return 1;
                }
                Console.WriteLine("Click: " + click);
                clicked.Invoke();
            }
            return 0;
        }
    }
}
