// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows a dialog over its own content. Show finds a host by Identifier, and the returned
    /// task ends with the parameter of CloseDialogCommand.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost));

        private static readonly HashSet<DialogHost> Instances = new HashSet<DialogHost>();
        private TaskCompletionSource<object> _closed;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            // Counted from the start, so a window that is shown and asks at once (Exit from the
            // tray) finds its host before Loaded.
            Instances.Add(this);
            Loaded += (sender, e) => Instances.Add(this);
            Unloaded += (sender, e) => Instances.Remove(this);
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) => Close(e.Parameter)));
        }

        public object Identifier
        {
            get { return GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public static Task<object> Show(object content, object dialogIdentifier)
        {
            DialogHost host = Instances.FirstOrDefault(h => Equals(h.Identifier, dialogIdentifier));
            if (host == null)
            {
                throw new InvalidOperationException("No DialogHost has the Identifier " + dialogIdentifier + ".");
            }
            if (host.IsOpen)
            {
                throw new InvalidOperationException("The DialogHost is already open.");
            }
            host._closed = new TaskCompletionSource<object>();
            host.DialogContent = content;
            host.IsOpen = true;
            // The dialog's buttons ask again whether CloseDialogCommand can run, now that they sit in the host.
            CommandManager.InvalidateRequerySuggested();
            return host._closed.Task;
        }

        private void Close(object parameter)
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            DialogContent = null;
            _closed.TrySetResult(parameter);
        }
    }
}
