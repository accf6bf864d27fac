using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Being a struct, copies of this value do not share later property changes.
/// </summary>
public struct InterfaceData
{
    /// <summary>
    /// A struct constructor must assign every auto-property before returning, so all three are set
    /// here.
    /// </summary>
    public InterfaceData(string interfacename, string interfaceip, string interfacemac)
    {
        InterfaceName = interfacename;
        InterfaceIP = interfaceip;
        InterfaceMAC = interfacemac;
    }
    public string InterfaceName { get; set; }
    public string InterfaceIP { get; set; }
    public string InterfaceMAC { get; set; }

}

public class NetworkWatcher_ItemTemplate
{
    /// <summary>
    /// List of IP addresses on the current network.
    /// </summary>
    public string nw_IP { get; set; }
    /// <summary>
    /// List of DHCP Client Device Names on the current network.
    /// </summary>
    public string nw_DeviceName { get; set; }
    /// <summary>
    /// List of Windows Network Interfaces on the current network, their IP addresses, and their MAC addresses.
    /// </summary>
    public string nw_Adapter { get; set; }
    /// <summary>
    /// List of MAC addresses on the current network, obtained by using ARP.
    /// </summary>
    public string nw_MAC { get; set; }
    /// <summary>
    /// Generic informational details from a MAC address on the current network.
    /// </summary>
    public string nw_Info { get; set; }
}

public class JsonObject
{
    public string Mac { get; set; }
    public string Info { get; set; }
}
