/*
 * Gathers the resource keys any screen can reach and checks every key a screen uses against them.
 * The reachable keys are those in app.xaml, in each MaterialDesignThemes dictionary that app.xaml
 * merges (read from the stubs folder), and those that any C# file under src assigns into
 * Application.Current.Resources. Each XAML file's StaticResource and DynamicResource references,
 * plus FindResource calls in its code-behind, must then be among those keys or defined in that
 * same XAML file. All of this is matched by regular expression over source text, so only \w+ keys
 * written in these exact forms are seen. A second test requires the light and dark theme
 * dictionaries to define the same keys.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace TelleRen.Tests;

/// <summary>
/// The build does not check resource keys: a missing one throws only when its screen opens.
/// </summary>
public class ResourceKeyTests
{
    private static readonly string Src = Path.Combine(BuiltProgram.Root, "src");

    /// <summary>
    /// Returns capture group 1 of each match, so every pattern passed here must capture the key in
    /// its first group.
    /// </summary>
    private static IEnumerable<string> Matches(string text, string pattern) =>
        Regex.Matches(text, pattern).Select(m => m.Groups[1].Value);

    private static HashSet<string> Keys(string xaml) => Matches(xaml, @"x:Key=""(\w+)""").ToHashSet();

    // The stand-in's dictionaries that app.xaml merges, by their pack URI.
    private static IEnumerable<string> MergedDictionaries(string appXaml) =>
        Matches(appXaml, @"Source=""pack://application:,,,/MaterialDesignThemes\.Wpf;component/([\w/.]+)""")
            .Select(path => File.ReadAllText(Path.Combine(BuiltProgram.Root, "stubs", "MaterialDesignThemes.Wpf", path)));

    /// <summary>
    /// Files under obj or bin folders are skipped so that copies made by the build are not read as
    /// sources.
    /// </summary>
    private static string[] SourceFiles(string pattern) =>
        Directory.GetFiles(Src, pattern, SearchOption.AllDirectories)
            .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}")
                && !f.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}")).ToArray();

    [Fact]
    public void EveryKeyUsedInSrcIsDefinedWhereItsScreenCanReachIt()
    {
        string appXaml = File.ReadAllText(Path.Combine(Src, "app.xaml"));
        var global = Keys(appXaml);
        foreach (string dictionary in MergedDictionaries(appXaml))
        {
            global.UnionWith(Keys(dictionary));
        }
        foreach (string code in SourceFiles("*.cs").Select(File.ReadAllText))
        {
            // A key assigned this way counts as reachable from every screen.
            global.UnionWith(Matches(code, @"Application\.Current\.Resources\[""(\w+)""\]\s*="));
        }

        var missing = new List<string>();
        foreach (string xamlFile in SourceFiles("*.xaml"))
        {
            string xaml = File.ReadAllText(xamlFile);
            // A XAML file with no code-behind file gets empty code, so only its markup references
            // are checked.
            string code = File.Exists(xamlFile + ".cs") ? File.ReadAllText(xamlFile + ".cs") : "";
            var own = Keys(xaml);
            var used = Matches(xaml, @"\{(?:Static|Dynamic)Resource (\w+)\}").Concat(Matches(code, @"FindResource\(""(\w+)""\)"));
            missing.AddRange(used.Where(key => !global.Contains(key) && !own.Contains(key))
                .Select(key => $"{Path.GetFileName(xamlFile)}: {key}"));
            if (code.Contains("FindResource(typeof(Window))"))
            {
                Assert.Matches(@"<Style TargetType=""\{x:Type Window\}"">", appXaml);
            }
        }
        Assert.Empty(missing);
    }

    [Fact]
    public void LightAndDarkThemesHoldTheSameKeys()
    {
        string themes = Path.Combine(BuiltProgram.Root, "stubs", "MaterialDesignThemes.Wpf", "Themes");
        var light = Keys(File.ReadAllText(Path.Combine(themes, "MaterialDesignTheme.Light.xaml")));
        var dark = Keys(File.ReadAllText(Path.Combine(themes, "MaterialDesignTheme.Dark.xaml")));

        Assert.NotEmpty(light);
        // Both sets are sorted before comparing, so a key that only one theme defines fails the
        // test.
        Assert.Equal(light.OrderBy(k => k), dark.OrderBy(k => k));
    }
}
