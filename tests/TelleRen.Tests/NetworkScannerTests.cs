using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace TelleRen.Tests;

/// <summary>
/// The scanner is a WPF page and does not run here, so its "Refresh Network List" branch is read
/// from the built program.
/// </summary>
public class NetworkScannerTests
{
    [Fact]
    public void RefreshNetworkListDetectsTheGatewaysAgainBeforeItRebuildsTheList()
    {
        var scanner = BuiltProgram.Module.GetType("TelleRen.Pages.Network_Scanner");
        var click = scanner.NestedTypes.Single(t => t.Name.StartsWith("<PopupBoxItem_Click>"))
            .Methods.Single(m => m.Name == "MoveNext").Body.Instructions;

        var detect = Assert.Single(click, i => i.Operand is MethodReference m && m.Name == "Auto_Detect_IP");
        Assert.Equal("gwList", Assert.IsAssignableFrom<FieldReference>(detect.Next.Operand).Name);
        var rebuild = Assert.Single(click, i => i.Operand is MethodReference m && m.Name == "Detect_Network");
        Assert.True(detect.Offset < rebuild.Offset);
    }
}
