using System.Text.RegularExpressions;
using Xunit;

namespace TelleRen.Tests;

/// <summary>
/// MainWindow reaches its pages by method name (GetMethod, Broadcast_All): the build does not
/// see a renamed or changed target, only the job that calls it does.
/// </summary>
public class ReflectionJoinTests
{
    // Target type and the parameter types MainWindow passes, for each name it calls.
    private static readonly Dictionary<string, (string Type, string[] Parameters)> Joins = new()
    {
        ["StartPing"] = ("TelleRen.Pages.Ping_Slot", ["System.Boolean"]),
        ["Apply_Settings_to_Slot"] = ("TelleRen.Pages.Ping_Slot", ["System.Boolean"]),
        ["ChangeIP"] = ("TelleRen.Pages.Ping_Slot", ["System.Boolean", "System.String", "System.String"]),
        ["Clean_PingBox"] = ("TelleRen.Pages.Ping_Slot", []),
        ["Startup_Announcer"] = ("TelleRen.Settings_Page", ["System.Boolean"]),
        ["Start_RefreshPing"] = ("TelleRen.Pages.AddressBook", ["System.Int32"]),
        ["Start_UpdateCheck"] = ("TelleRen.Pages.About", []),
        ["Update_StartDownload"] = ("TelleRen.Pages.About", []),
    };

    [Fact]
    public void EveryNameMainWindowCallsIsOnePublicMethodTakingItsArguments()
    {
        string mainWindow = BuiltProgram.Source("src", "MainWindow.xaml.cs");
        var called = Regex.Matches(mainWindow, @"(?:GetMethod|Broadcast_All)\(""(\w+)""")
            .Select(m => m.Groups[1].Value).Distinct().ToList();
        Assert.Equal(Joins.Keys.OrderBy(n => n), called.OrderBy(n => n));

        foreach (var (name, (typeName, parameters)) in Joins)
        {
            var type = BuiltProgram.Module.GetType(typeName);
            Assert.NotNull(type);
            var method = Assert.Single(type.Methods, m => m.Name == name && m.IsPublic);
            Assert.False(method.IsStatic, name);
            Assert.Equal(parameters, method.Parameters.Select(p => p.ParameterType.FullName));
        }
    }
}
