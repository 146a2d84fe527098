// Stand-in for Revit, the host program: loads an add-in, starts it, prints its ribbon, presses a button, shuts it down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;
using RibbonItem = Autodesk.Revit.UI.RibbonItem;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RevitHost <addin.dll> <FullName of IExternalApplication class> [<button name>]");
                return 2;
            }
            string addInPath = Path.GetFullPath(args[0]);
            var context = new AddInLoadContext(addInPath);
            var revit = new Application();
            var uiApplication = new UIApplication(revit);
            var application = new UIControlledApplication(uiApplication, new ControlledApplication(revit));

            IExternalApplication addIn;
            try
            {
                addIn = (IExternalApplication)Activator.CreateInstance(context.LoadFromAssemblyPath(addInPath).GetType(args[1], true));
            }
            catch (Exception e)
            {
                Print("Loading " + args[1], e);
                return 1;
            }

            Call("OnStartup", () => addIn.OnStartup(application));
            PrintRibbon(application);
            try
            {
                // Revit raises ApplicationInitialized once its whole startup is done and every
                // add-in has started. Here it comes straight after this one add-in's OnStartup.
                revit.RaiseApplicationInitialized();
                Console.WriteLine("ApplicationInitialized raised");
            }
            catch (Exception e)
            {
                Print("ApplicationInitialized", e);
            }
            if (args.Length > 2)
                Press(context, application, uiApplication, args[2]);
            Call("OnShutdown", () => addIn.OnShutdown(application));
            return 0;
        }

        private static void Call(string what, Func<Result> call)
        {
            try
            {
                Console.WriteLine($"{what}: {call()}");
            }
            catch (Exception e)
            {
                Print(what, e);
            }
        }

        private static void Print(string what, Exception e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
                Console.WriteLine($"{what}: {inner.GetType().FullName}: {inner.Message}");
        }

        private static IEnumerable<(RibbonTab Tab, RibbonPanel Panel)> Panels(UIControlledApplication application)
            => ComponentManager.Ribbon.Tabs.SelectMany(tab => application.GetRibbonPanels(tab.Id).Select(panel => (tab, panel)));

        private static IEnumerable<RibbonItem> Children(RibbonItem item)
            => item is PulldownButton pulldown ? pulldown.GetItems() : Enumerable.Empty<RibbonItem>();

        private static void PrintRibbon(UIControlledApplication application)
        {
            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
                Console.WriteLine($"Tab \"{tab.Id}\"");
            foreach (var (tab, panel) in Panels(application))
            {
                Console.WriteLine($"  Panel \"{Text(panel.Name)}\" on tab \"{tab.Id}\"");
                foreach (RibbonItem item in panel.GetItems())
                {
                    PrintItem(item, "    ");
                    foreach (RibbonItem child in Children(item))
                        PrintItem(child, "      ");
                }
            }
        }

        private static void PrintItem(RibbonItem item, string indent)
        {
            string command = item is PushButton push
                ? $" -> {push.ClassName} in {Path.GetFileName(push.AssemblyName)}, availability {push.AvailabilityClassName ?? "(none)"}"
                : "";
            Console.WriteLine($"{indent}{item.GetType().Name} \"{item.Name}\" \"{Text(item.ItemText)}\"{command}");
        }

        private static string Text(string text) => text?.Replace("\n", "\\n");

        /// <summary>Runs the button's command over a new in-memory document made active.</summary>
        private static void Press(AddInLoadContext context, UIControlledApplication application, UIApplication uiApplication, string buttonName)
        {
            PushButton button = Panels(application).SelectMany(p => p.Panel.GetItems())
                .SelectMany(item => Children(item).Prepend(item)).OfType<PushButton>().FirstOrDefault(b => b.Name == buttonName);
            if (button == null)
            {
                Console.WriteLine($"No button \"{buttonName}\"");
                return;
            }
            // The command runs whatever the button's Enabled and AvailabilityClassName say. In
            // Revit a disabled button cannot be pressed, and an availability class decides when it
            // is enabled.
            try
            {
                string path = Path.GetFullPath(button.AssemblyName);
                Assembly assembly = context.Assemblies.FirstOrDefault(a => a.Location == path) ?? context.LoadFromAssemblyPath(path);
                var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(button.ClassName, true));
                // Each press runs on a new, empty project document, not on a document the user
                // already has open as in Revit.
                uiApplication.ActiveUIDocument = new UIDocument(uiApplication.Application.NewProjectDocument(""));
                string message = "";
                Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                // The message is only printed here. Revit shows it to the user, and only when the
                // command returns Failed.
                Console.WriteLine($"{buttonName}: {result} \"{message}\"");
                // Posted commands are only listed here and never run. Revit runs them once the
                // command has returned control to it.
                foreach (RevitCommandId posted in uiApplication.PostedCommands)
                    Console.WriteLine($"Posted command {posted.Name}");
            }
            catch (Exception e)
            {
                Print(buttonName, e);
            }
        }
    }

    /// <summary>Loads the add-in's dependencies from its folder; the Revit API assemblies stay the host's.</summary>
    internal sealed class AddInLoadContext : AssemblyLoadContext
    {
        private static readonly string[] Shared = { "RevitAPI", "RevitAPIUI", "AdWindows" };
        private readonly AssemblyDependencyResolver _resolver;
        private readonly string _folder;

        public AddInLoadContext(string addInPath) : base("AddIn")
        {
            _resolver = new AssemblyDependencyResolver(addInPath);
            _folder = Path.GetDirectoryName(addInPath);
        }

        protected override Assembly Load(AssemblyName name)
        {
            if (Shared.Contains(name.Name))
                return null;
            string path = _resolver.ResolveAssemblyToPath(name) ?? Path.Combine(_folder, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            string path = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
            return path == null ? IntPtr.Zero : LoadUnmanagedDllFromPath(path);
        }
    }
}
