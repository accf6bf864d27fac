using System.Xml.Linq;
using Mono.Cecil;
using Xunit;

namespace TelleRen.Tests;

public class SettingsDefaultsTests
{
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    private static readonly Dictionary<string, string> Defaults = BuiltProgram.Module.GetType("TelleRen.Properties.Settings")
        .Properties.SelectMany(p => p.CustomAttributes.Where(a => a.AttributeType.Name == "DefaultSettingValueAttribute")
            .Select(a => (p.Name, Value: (string)a.ConstructorArguments[0].Value)))
        .ToDictionary(s => s.Name, s => s.Value);

    // The Tag values offered under the element of that x:Name in a XAML file of src/.
    private static List<string> Tags(string xamlFile, string name)
    {
        var element = XDocument.Parse(BuiltProgram.Source("src", xamlFile)).Descendants()
            .Single(e => (string)e.Attribute(X + "Name") == name);
        return element.Descendants().Select(e => (string)e.Attribute("Tag")).Where(t => t != null).ToList();
    }

    /// <summary>
    /// The settings page and the position popup select by value: a default they do not offer
    /// leaves the list with no choice.
    /// </summary>
    [Fact]
    public void DefaultsAreValuesTheListsOffer()
    {
        for (int n = 1; n <= 4; n++)
        {
            Assert.Contains(Defaults[$"Panel_{n}_PingRate"], Tags("settings.xaml", $"Panel_{n}_PingRate"));
            Assert.Contains(Defaults[$"Panel_{n}_TimeoutThreshold"], Tags("settings.xaml", $"Panel_{n}_Threshold"));
            // Ping_Slot indexes the detected gateways for this description, and there may be none.
            Assert.NotEqual("Router IP (Auto Detect)", Defaults[$"Panel_{n}_DESCRIPTION"]);
        }
        Assert.Contains(Defaults["window_transparency"], Tags("settings.xaml", "listbox_transparency"));
        Assert.Contains(Defaults["Window_Position"], Tags("MainWindow.xaml", "Pos_btn_container"));
        // The settings page forces one of panels 1 to 3 on.
        Assert.Contains("True", new[] { Defaults["Panel_1_Active"], Defaults["Panel_2_Active"], Defaults["Panel_3_Active"] });
    }
}
