/*
 * Fills the adapter list once, at construction, with one InterfaceData row for each IPv4 address
 * of each adapter whose status is Up. Each row gives the adapter's name, the address as text, and
 * the adapter's physical address.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Controls;

namespace TelleRen.Pages
{
    /// <summary>
    /// Interaction logic for IPconfig_Page.xaml
    /// </summary>
    public partial class IPconfig_Page : UserControl
    {
        /// <summary>
        /// Lists each adapter that is up once per IPv4 address it holds.
        /// </summary>
        public IPconfig_Page()
        {
            // InitializeComponent has to run first, because it creates List_Adapters, which the
            // loop below adds to.
            InitializeComponent();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;

                foreach (UnicastIPAddressInformation ainfo in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    // IPv6 addresses are skipped. An adapter with two IPv4 addresses gives two
                    // rows with the same name and physical address, and an adapter with none gives
                    // no row.
                    if (ainfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        List_Adapters.Items.Add(new InterfaceData(
                            networkInterface.Name,
                            ainfo.Address.ToString(),
                            networkInterface.GetPhysicalAddress().ToString()));
                    }
                }
            }
        }
    }
}
