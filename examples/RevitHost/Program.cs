// Does Revit's part for the add-in, on the Revit stand-in: reads the .addin manifest, loads the add-in's
// application class, calls OnStartup, opens the project file given on the command line (making a small
// one with the stand-in first when the file does not exist), and presses the ribbon button.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: RevitHost <project.rvt>");
            return 2;
        }

        var folder = AppDomain.CurrentDomain.BaseDirectory;
        var manifest = XDocument.Load(Path.Combine(folder, "Alreto.Revit.FamilyStudio.addin")).Root.Element("AddIn");
        var assemblyPath = Path.Combine(folder, manifest.Element("Assembly").Value);
        var className = manifest.Element("FullClassName").Value;
        Console.WriteLine($"manifest: {manifest.Element("Name").Value}, {className} in {Path.GetFileName(assemblyPath)}");

        var application = new Application("2024");
        var controlled = new UIControlledApplication(application);
        var addIn = (IExternalApplication)Activator.CreateInstance(Assembly.LoadFrom(assemblyPath).GetType(className));
        Console.WriteLine($"OnStartup: {addIn.OnStartup(controlled)}");

        var button = controlled.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().First();
        Console.WriteLine($"ribbon button: {button.ItemText} runs {button.ClassName}");

        if (!File.Exists(args[0]))
        {
            MakeProject(application, args[0]);
            Console.WriteLine($"made project file: {args[0]}");
        }

        var uiApplication = new UIApplication(application);
        var document = uiApplication.OpenAndActivateDocument(args[0]).Document;
        Console.WriteLine($"opened: {document.Title} ({new FilteredElementCollector(document).OfClass(typeof(Family)).ToElements().Count} families)");

        var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName));
        var message = string.Empty;
        try
        {
            var result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            Console.WriteLine($"Execute: {result} {message}");
        }
        catch (Exception e)
        {
            Console.WriteLine($"Execute stopped: {e.GetType().Name}: {e.Message}");
        }

        addIn.OnShutdown(controlled);
        return 0;
    }

    private static void MakeProject(Application application, string path)
    {
        var document = application.CreateProjectDocument(Path.GetFileNameWithoutExtension(path));
        var desk = document.AddFamily("Desk", BuiltInCategory.OST_Furniture);
        desk.AddSymbol("120x60").AddParameter("Width", StorageType.Double, 1.2);
        document.AddView(ViewType.DraftingView, "Wall Detail");
        document.AddSheet("A101", "Plans");
        document.SaveAs(Path.GetFullPath(path));
        document.Close(false);
    }
}
