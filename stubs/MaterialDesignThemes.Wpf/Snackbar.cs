// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows the messages of its MessageQueue one at a time, with an action button when the
    /// message has one.
    /// </summary>
    [TemplatePart(Name = ActionButtonPartName, Type = typeof(Button))]
    public class Snackbar : Control
    {
        public const string ActionButtonPartName = "PART_ActionButton";

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) => ((SnackbarMessageQueue)e.NewValue)?.Attach((Snackbar)d)));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(object), typeof(Snackbar));

        public static readonly DependencyProperty ActionContentProperty = DependencyProperty.Register(
            nameof(ActionContent), typeof(object), typeof(Snackbar));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar));

        private Action _actionHandler;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        /// <summary>
        /// In this stub, Message takes any object and the action content sits on the bar itself. In
        /// the library, Message is a SnackbarMessage, which carries the action content.
        /// </summary>
        public object Message
        {
            get { return GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public object ActionContent
        {
            get { return GetValue(ActionContentProperty); }
            set { SetValue(ActionContentProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild(ActionButtonPartName) is Button button)
            {
                button.Click += (sender, e) =>
                {
                    IsActive = false;
                    _actionHandler?.Invoke();
                };
            }
        }

        internal void Show(object message, object actionContent, Action actionHandler)
        {
            Message = message;
            ActionContent = actionContent;
            _actionHandler = actionHandler;
            IsActive = true;
        }
    }

    /// <summary>
    /// Queued messages are shown in turn on the Snackbar it is given to, each for the queue's
    /// duration.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private readonly TimeSpan _messageDuration;
        private readonly Queue<Tuple<object, object, Action>> _pending = new Queue<Tuple<object, object, Action>>();
        private Snackbar _snackbar;
        private bool _showing;

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            _messageDuration = messageDuration;
        }

        public void Enqueue(object content)
        {
            Enqueue(content, null, null);
        }

        public void Enqueue(object content, object actionContent, Action actionHandler)
        {
            _pending.Enqueue(Tuple.Create(content, actionContent, actionHandler));
            ShowNext();
        }

        internal void Attach(Snackbar snackbar)
        {
            _snackbar = snackbar;
            ShowNext();
        }

        private async void ShowNext()
        {
            if (_showing || _snackbar == null || _pending.Count == 0)
            {
                return;
            }
            _showing = true;
            Tuple<object, object, Action> message = _pending.Dequeue();
            _snackbar.Show(message.Item1, message.Item2, message.Item3);
            // In this stub the wait is a plain fixed delay. The library's queue pauses a message's
            // countdown while the mouse is over the bar, but here a hovered message still goes
            // after the full duration.
            await Task.Delay(_messageDuration);
            // A newer queue given to the same bar owns what it shows now.
            if (_snackbar.MessageQueue == this)
            {
                _snackbar.IsActive = false;
            }
            _showing = false;
            ShowNext();
        }
    }
}
