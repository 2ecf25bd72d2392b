using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace ClassControl.Tests.UI;

/// <summary>
/// The string resources (ClassControl.UI/Strings/en-US/Resources.resw) and the files under assets/ that the
/// 001 and 002 sources name: a key used but missing shows as an empty text (ResourceLoader) on screen.
/// </summary>
public class ResourceKeysTests
{
    private static readonly string Root = FindRoot();
    private static readonly string UiFolder = Path.Combine(Root, "ClassControl.UI");

    private static readonly Dictionary<string, string> Resw = XDocument
        .Load(Path.Combine(UiFolder, "Strings", "en-US", "Resources.resw"))
        .Root!.Elements("data")
        .ToDictionary(d => (string)d.Attribute("name")!, d => (string?)d.Element("value") ?? "");

    /// <summary>Key uses: GetString("K") / GetString(NAME) with NAME = "K" in the same file, ShowToast("K"),
    /// new InAppNotification { Message = "K" } (resolved by InAppNotificationService); XAML x:Uid and {CustomResource K}.</summary>
    private static readonly Regex[] CsKeyUses =
    [
        new(@"GetString\(\s*""([^""]+)""\s*[,)]"),
        new(@"ShowToast\(\s*""([^""]+)"""),
        new(@"new InAppNotification\s*\{[^}]*?Message\s*=\s*""([^""]+)""", RegexOptions.Singleline),
    ];
    private static readonly Regex CsKeyByName = new(@"GetString\(\s*([A-Za-z_]\w*)\s*\)");
    private static readonly Regex[] XamlKeyUses = [new(@"x:Uid=""([^""]+)"""), new(@"\{CustomResource\s+([^}\s]+)\s*\}")];

    /// <summary>Format uses and their argument lists: string.Format(...GetString("K"), a, b), ResourceHelper.GetString("K", a)
    /// and GetString("K").Replace("{0}", a).</summary>
    private static readonly Regex[] FormatUses =
    [
        new(@"string\.Format\(\s*[\w.]*GetString\(\s*""(\w+)""\s*\)\s*,([^;]*)\)\s*;"),
        new(@"GetString\(\s*""(\w+)""\s*,([^()]*)\)"),
        new(@"GetString\(\s*""(\w+)""\s*\)\s*\.Replace\(\s*""\{0\}""\s*,([^()]*)\)"),
    ];

    [Fact]
    public void EveryKeyTheSourcesUseIsInTheResw()
    {
        var used = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var (path, text) in Sources("*.cs"))
        {
            foreach (var regex in CsKeyUses)
                used.UnionWith(regex.Matches(text).Select(m => m.Groups[1].Value));
            foreach (Match call in CsKeyByName.Matches(text))
            {
                var constant = Regex.Match(text, $@"\b{call.Groups[1].Value}\s*=\s*""([^""]+)""");
                if (constant.Success)
                    used.Add(constant.Groups[1].Value);
            }
        }
        var uids = Sources("*.xaml").SelectMany(s => XamlKeyUses.SelectMany(r => r.Matches(s.Text))).Select(m => m.Groups[1].Value);

        Assert.Contains("DREAM_SCLS_BODY_YOUR_REQUEST_TO_LEAVE_THE_CLASS_WAS_REJECTED", used); // 001 toast
        Assert.Contains("DREAM_SCLS_BUTTON_JOIN_10", used); // through JoinButtonTextKey
        Assert.Empty(used.Where(k => !Resw.ContainsKey(k)));
        Assert.Empty(uids.Where(u => !Resw.Keys.Any(k => k == u || k.StartsWith(u + ".", StringComparison.Ordinal))));
    }

    [Fact]
    public void FormatStringsTakeAsManyPlaceholdersAsTheCallersPass()
    {
        var uses = Sources("*.cs")
            .SelectMany(s => FormatUses.SelectMany(r => r.Matches(s.Text)))
            .Select(m => (Key: m.Groups[1].Value, Args: m.Groups[2].Value.Split(',').Length))
            .Distinct().ToList();

        Assert.Contains(("IDS_ST_BODY_PDH_PDM_ABB", 2), uses);
        foreach (var (key, args) in uses)
        {
            var indices = Regex.Matches(Resw[key], @"\{(\d+)[^}]*\}").Select(m => int.Parse(m.Groups[1].Value)).ToHashSet();
            Assert.True(indices.SetEquals(Enumerable.Range(0, args)), $"{key} = \"{Resw[key]}\" is given {args} argument(s)");
        }
    }

    [Fact]
    public void EveryAssetTheSourcesNameIsThere()
    {
        // ms-appx:///x resolves to the package root, which is the project folder; Windows paths ignore case.
        var files = Directory.EnumerateFiles(Path.Combine(UiFolder, "assets"), "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(UiFolder, f).Replace('\\', '/'))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var named = Sources("*.cs").Concat(Sources("*.xaml"))
            .SelectMany(s => Regex.Matches(s.Text, @"""(?:ms-appx:///)?((?:a|A)ssets/[^""{}]+\.\w+)"""))
            .Select(m => m.Groups[1].Value).ToList();

        Assert.Contains("assets/ClassControlWindow_Announcement.txt", named);
        Assert.Empty(named.Where(n => !files.Contains(n)));
    }

    private static IEnumerable<(string Path, string Text)> Sources(string pattern) =>
        new[] { "ClassControl.Business", "ClassControl.UI" }
            .SelectMany(d => Directory.EnumerateFiles(Path.Combine(Root, d), pattern, SearchOption.AllDirectories))
            .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}")
                        && !f.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}"))
            .Select(f => (f, File.ReadAllText(f)));

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ClassControl.sln")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("ClassControl.sln not found above " + AppContext.BaseDirectory);
    }
}
