using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace TelleRen.Tests;

public class MacDatabaseTests
{
    /// <summary>
    /// Network_Scanner reads this table before every scan and compares Mac with the first six
    /// hex digits of an arp MAC, upper case and without separators.
    /// </summary>
    [Fact]
    public void EmbeddedTableDeserializesIntoTheProgramsOwnTypeWithSixHexDigitPrefixes()
    {
        Assembly program = Assembly.LoadFrom(BuiltProgram.ExePath);
        Type jsonObject = program.GetType("JsonObject", throwOnError: true);
        using var stream = program.GetManifestResourceStream("TelleRen.Resources.MAC_DATABASE.json");
        Assert.NotNull(stream);

        var table = (IList)JsonConvert.DeserializeObject(new StreamReader(stream).ReadToEnd(), typeof(List<>).MakeGenericType(jsonObject));

        Assert.NotEmpty(table);
        foreach (object entry in table)
        {
            string mac = (string)jsonObject.GetProperty("Mac").GetValue(entry);
            Assert.Matches(new Regex("^[0-9A-F]{6}$"), mac);
            Assert.False(string.IsNullOrWhiteSpace((string)jsonObject.GetProperty("Info").GetValue(entry)), mac);
        }
    }
}
