// Stand-in for the WinUI XAML compiler's code-behind output on non-Windows builds (inline task of XamlCodeBehind.targets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class GenerateXamlCodeBehind : Task
{
    const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
    const string Compat = "http://schemas.openxmlformats.org/markup-compatibility/2006";
    static readonly string[] Usings =
    {
        "Microsoft.UI.Xaml", "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml.Controls.Primitives",
        "Microsoft.UI.Xaml.Media", "Microsoft.UI.Xaml.Media.Animation", "Microsoft.UI.Xaml.Media.Imaging",
        "Microsoft.UI.Xaml.Shapes", "Microsoft.UI.Xaml.Documents", "Microsoft.UI.Xaml.Input",
    };
    // Names inside these belong to the template's own name scope, not to the page.
    static readonly HashSet<string> Templates = new HashSet<string> { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate" };

    [Required] public ITaskItem[] Pages { get; set; }
    [Required] public string ProjectDirectory { get; set; }
    [Required] public string OutputDirectory { get; set; }
    [Output] public ITaskItem[] Generated { get; set; }

    public override bool Execute()
    {
        var outDir = Path.GetFullPath(Path.Combine(ProjectDirectory, OutputDirectory));
        Directory.CreateDirectory(outDir);
        var written = new Dictionary<string, string>(); // x:Class -> .xaml
        var outputs = new List<ITaskItem>();
        foreach (var page in Pages)
        {
            var file = page.GetMetadata("FullPath");
            XDocument doc;
            try { doc = XDocument.Load(file, LoadOptions.SetLineInfo); }
            catch (Exception e) { Log.LogError(null, null, null, file, 0, 0, 0, 0, "XAML could not be read: " + e.Message); continue; }
            var root = doc.Root;
            var cls = (string)root.Attribute(XName.Get("Class", Xaml));
            if (string.IsNullOrWhiteSpace(cls)) continue;
            if (written.TryGetValue(cls, out var other))
            {
                Log.LogError(null, null, null, file, 0, 0, 0, 0, "x:Class " + cls + " is also declared by " + other);
                continue;
            }
            written[cls] = file;
            var link = page.GetMetadata("Link");
            var rel = string.IsNullOrEmpty(link) ? GetRelative(ProjectDirectory, file) : link;
            string code;
            try { code = Generate(root, cls, rel.Replace('\\', '/')); }
            catch (Exception e) { Log.LogError(null, null, null, file, 0, 0, 0, 0, e.Message); continue; }
            var target = Path.Combine(outDir, cls + ".g.cs");
            if (!File.Exists(target) || File.ReadAllText(target) != code) File.WriteAllText(target, code);
            outputs.Add(new TaskItem(target));
        }
        Generated = outputs.ToArray();
        return !Log.HasLoggedErrors;
    }

    static string GetRelative(string baseDir, string file)
    {
        var b = Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        return file.StartsWith(b, StringComparison.Ordinal) ? file.Substring(b.Length) : Path.GetFileName(file);
    }

    string Generate(XElement root, string cls, string path)
    {
        var ignorable = new HashSet<string>(((string)root.Attribute(XName.Get("Ignorable", Compat)) ?? "")
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => root.GetNamespaceOfPrefix(p)?.NamespaceName ?? ""));
        var xPrefix = root.GetPrefixOfNamespace(Xaml) ?? "x";
        var xBind = new Regex(@"^\s*\{\s*" + Regex.Escape(xPrefix) + @":Bind\b");
        var fields = new List<(string Type, string Name, string Modifier)>();
        bool usesXBind = false;

        void Walk(XElement e, bool isRoot)
        {
            var ns = e.Name.NamespaceName;
            if (ignorable.Contains(ns) || ns == Compat) return;
            bool isPropertyElement = e.Name.LocalName.Contains('.');
            if (!isPropertyElement && ns == Presentation && Templates.Contains(e.Name.LocalName)) return;
            if (e.Attributes().Any(a => !a.IsNamespaceDeclaration && xBind.IsMatch(a.Value))) usesXBind = true;
            var name = (string)e.Attribute(XName.Get("Name", Xaml)) ?? (isPropertyElement ? null : (string)e.Attribute("Name"));
            if (!isRoot && !isPropertyElement && !string.IsNullOrEmpty(name))
            {
                var type = TypeOf(e);
                if (type == null) Log.LogMessage(MessageImportance.Normal, "XamlCodeBehind: no field for " + name + " (" + e.Name + ")");
                else fields.Add((type, name, Modifier((string)e.Attribute(XName.Get("FieldModifier", Xaml)))));
            }
            foreach (var child in e.Elements()) Walk(child, false);
        }
        Walk(root, true);

        var dot = cls.LastIndexOf('.');
        var nsName = dot < 0 ? null : cls.Substring(0, dot);
        var shortName = cls.Substring(dot + 1);
        var s = new StringBuilder();
        s.AppendLine("// <auto-generated>");
        s.AppendLine("// Written by build/XamlCodeBehind.targets from " + path + ": the non-Windows stand-in for the WinUI XAML compiler's code-behind.");
        s.AppendLine("// </auto-generated>");
        s.AppendLine("#nullable disable");
        var ind = "";
        if (nsName != null) { s.AppendLine("namespace " + nsName); s.AppendLine("{"); ind = "    "; }
        // Inside the namespace so that these win over global usings (e.g. Shapes.Path over System.IO.Path).
        foreach (var u in Usings) s.AppendLine(ind + "using " + u + ";");
        s.AppendLine();
        s.AppendLine(ind + "partial class " + shortName + " : global::Microsoft.UI.Xaml.Markup.IComponentConnector");
        s.AppendLine(ind + "{");
        var i2 = ind + "    ";
        var i3 = i2 + "    ";
        foreach (var f in fields) s.AppendLine(i2 + f.Modifier + " " + f.Type + " " + f.Name + ";");
        s.AppendLine(i2 + "private bool _contentLoaded;");
        s.AppendLine();
        s.AppendLine(i2 + "/// <summary>Loads " + path + " into this object and looks up its named elements.</summary>");
        s.AppendLine(i2 + "public void InitializeComponent()");
        s.AppendLine(i2 + "{");
        s.AppendLine(i3 + "if (_contentLoaded) return;");
        s.AppendLine(i3 + "_contentLoaded = true;");
        s.AppendLine(i3 + "global::Microsoft.UI.Xaml.Application.LoadComponent(this, new global::System.Uri(\"ms-appx:///" + path + "\"));");
        if (fields.Count > 0)
        {
            s.AppendLine(i3 + "var scope = (object)this as global::Microsoft.UI.Xaml.FrameworkElement ?? ((object)this as global::Microsoft.UI.Xaml.Window)?.Content as global::Microsoft.UI.Xaml.FrameworkElement;");
            foreach (var f in fields) s.AppendLine(i3 + f.Name + " = (" + f.Type + ")scope?.FindName(\"" + f.Name + "\");");
        }
        s.AppendLine(i2 + "}");
        s.AppendLine();
        s.AppendLine(i2 + "// Connection ids exist only in the XAML compiler's binary markup; loose markup never calls these.");
        s.AppendLine(i2 + "public void Connect(int connectionId, object target) { }");
        s.AppendLine(i2 + "public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null;");
        if (usesXBind)
        {
            s.AppendLine();
            s.AppendLine(i2 + "// x:Bind is compiled only by the WinUI XAML compiler (Windows); here the calls compile and bind nothing.");
            s.AppendLine(i2 + "private readonly XamlBindings Bindings = new XamlBindings();");
            s.AppendLine(i2 + "private sealed class XamlBindings");
            s.AppendLine(i2 + "{");
            s.AppendLine(i3 + "public void Initialize() { }");
            s.AppendLine(i3 + "public void Update() { }");
            s.AppendLine(i3 + "public void StopTracking() { }");
            s.AppendLine(i2 + "}");
        }
        s.AppendLine(ind + "}");
        if (nsName != null) s.AppendLine("}");
        return s.ToString();
    }

    // C# type for an element: default-xmlns WinUI names stay bare (resolved by the usings); using:/clr-namespace: ones are fully qualified.
    static string TypeOf(XElement e)
    {
        var uri = e.Name.NamespaceName;
        var local = e.Name.LocalName;
        if (uri == Presentation) return local;
        if (uri.StartsWith("using:", StringComparison.Ordinal)) return "global::" + uri.Substring(6) + "." + local;
        if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
            return "global::" + uri.Substring(14).Split(';')[0] + "." + local;
        return null;
    }

    static string Modifier(string fieldModifier)
    {
        switch ((fieldModifier ?? "").ToLowerInvariant())
        {
            case "public": return "public";
            case "internal": case "notpublic": return "internal";
            case "protected": return "protected";
            default: return "private";
        }
    }
}
