using System.Windows.Controls;

namespace TelleRen
{
    /// <summary>
    /// Interaction logic for Ping.xaml
    /// </summary>
    public partial class Ping_Page : UserControl
    {

        public UserControl Slot_DNS;
        public UserControl Slot_GameServer;
        public UserControl Slot_Router;

        /// <summary>
        /// Each control gets this grid as its parent, and WPF throws if a control already has one.
        /// </summary>
        public Ping_Page(UserControl Slot_1, UserControl Slot_2, UserControl Slot_3, UserControl Slot_4)
        {
            this.InitializeComponent();

            //preload components and memory, then add at runtime
            Container_1.Children.Add(Slot_1);
            Container_2.Children.Add(Slot_2);
            Container_3.Children.Add(Slot_3);
            Container_4.Children.Add(Slot_4);
        }
    }
}
