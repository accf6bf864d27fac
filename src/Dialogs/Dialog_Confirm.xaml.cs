/*
 * Loads the XAML view, then makes the given view model its DataContext, so the view's bindings
 * read their texts from it.
 */
using System.Windows.Controls;

namespace TelleRen.Dialogs
{
    /// <summary>
    /// Interaction logic for Dialog_Confirm.xaml
    /// </summary>
    public partial class Dialog_Confirm : UserControl
    {
        public Dialog_Confirm(TextInputDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
