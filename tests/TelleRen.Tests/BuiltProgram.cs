using System.Reflection;
using Mono.Cecil;

namespace TelleRen.Tests;

/// <summary>
/// The built program and its sources, found from the repository root. WPF does not load here,
/// so the program is read with Cecil; only its plain types are loaded.
/// </summary>
internal static class BuiltProgram
{
    public static readonly string Root = FindRoot();

    public static readonly string ExePath = Path.Combine(Root, "src", "bin",
        typeof(BuiltProgram).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration, "net48", "TelleRen.exe");

    private static readonly Lazy<ModuleDefinition> LazyModule = new(() => ModuleDefinition.ReadModule(ExePath));

    public static ModuleDefinition Module => LazyModule.Value;

    public static string Source(params string[] path) => File.ReadAllText(Path.Combine([Root, .. path]));

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "TelleRen.csproj")))
        {
            dir = dir.Parent ?? throw new DirectoryNotFoundException("src/TelleRen.csproj not found above the test output.");
        }
        return dir.FullName;
    }
}
