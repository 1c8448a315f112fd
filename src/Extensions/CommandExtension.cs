using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace Soltemex.DroidBuilder.Extensions
{
    /// <summary>
    /// An extension to support command on any event.
    /// </summary>
    public static class CommandExtension
    {
        #region Nested Types

        /// <summary>
        /// One instance per hooked element. It keeps the source so the attached values can be read
        /// when the event fires.
        /// </summary>
        private sealed class EventHooker
        {
            /// <summary>
            /// Get or set the source object.
            /// </summary>
            public DependencyObject EventSource { get; set; }

            /// <summary>
            /// Get the event handler.
            /// </summary>
            /// <param name="routedEvent"></param>
            /// <returns></returns>
            public Delegate GetEventHandler(RoutedEvent routedEvent)
            {
                if (null == routedEvent)
                    throw new ArgumentNullException("routedEvent");

                // The (object, EventArgs) signature of OnEventRaised binds to any routed handler
                // type whose arguments derive from EventArgs. CreateDelegate throws otherwise.
                return Delegate.CreateDelegate(
                    routedEvent.HandlerType,
                    this,
                    GetType().GetMethod("OnEventRaised", BindingFlags.NonPublic | BindingFlags.Instance));
            }

            public Delegate GetEventHandler(EventInfo eventInfo)
            {
                if (eventInfo == null)
                    throw new ArgumentNullException("eventInfo");

                if (eventInfo.EventHandlerType == null)
                    throw new ArgumentException("EventHandlerType is null");

                // With throwOnBindFailure set to false, an incompatible signature returns null
                // instead of throwing.
                Delegate handler = Delegate.CreateDelegate(
                    eventInfo.EventHandlerType,
                    this,
                    GetType().GetMethod("OnEventRaised", BindingFlags.NonPublic | BindingFlags.Instance),
                    false);

                if (null == handler)
                {
                    handler = Delegate.CreateDelegate(
                        eventInfo.EventHandlerType,
                        this,
                        GetType().GetMethod("OnPropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance),
                        false);
                }

                return handler;
            }

            private void OnEventRaised(object sender, EventArgs e)
            {
                // Read when the event fires, so changes to Command or CommandParameter after
                // hookup still apply.
                ICommand command = CommandExtension.GetCommand(this.EventSource);
                bool useArgumentAsParameter = CommandExtension.GetUseArgumentAsParameter(this.EventSource);
                object parameter = CommandExtension.GetCommandParameter(this.EventSource);

                // Without a command the event is ignored. Execute is called directly, and
                // CanExecute is not consulted.
                if (null != command)
                {
                    // Passes the event arguments themselves instead of the attached
                    // CommandParameter.
                    if (useArgumentAsParameter)
                    {
                        command.Execute(e);
                    }
                    else
                    {
                        command.Execute(parameter);
                    }
                }
            }
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// Define the command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command", typeof(ICommand), typeof(CommandExtension), new PropertyMetadata(null));

        /// <summary>
        /// Define the command parameter dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter", typeof(object), typeof(CommandExtension), new PropertyMetadata(null));

        /// <summary>
        /// Define a boolean value to determine whether the command parameter uses the argument object.
        /// </summary>
        public static readonly DependencyProperty UseArgumentAsParameterProperty =
            DependencyProperty.RegisterAttached(
                "UseArgumentAsParameter", typeof(bool), typeof(CommandExtension), new PropertyMetadata(false));

        /// <summary>
        /// Define the routed event property.
        /// </summary>
        public static readonly DependencyProperty RoutedEventProperty =
            DependencyProperty.RegisterAttached(
                "RoutedEvent", typeof(RoutedEvent), typeof(CommandExtension),
                new FrameworkPropertyMetadata(OnRoutedEventChanged));

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the command
        /// </summary>
        /// <param name="obj">The object with the dependency property</param>
        /// <returns></returns>
        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        /// <summary>
        /// Set the command
        /// </summary>
        /// <param name="obj">The object with the dependency property</param>
        /// <param name="value">A command object.</param>
        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Get the command parameter
        /// </summary>
        /// <param name="obj">The object with the dependency property</param>
        /// <returns></returns>
        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Set the command parameter
        /// </summary>
        /// <param name="obj">The object with the dependency property</param>
        /// <param name="value">An object regarded as command parameter.</param>
        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Get the use of argument as parameter
        /// </summary>
        /// <param name="obj">The object with the dependency property</param>
        /// <returns></returns>
        public static bool GetUseArgumentAsParameter(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseArgumentAsParameterProperty);
        }

        /// <summary>
        /// Set the use of argument as parameter
        /// </summary>
        /// <param name="obj">The object with the dependency property</param>
        /// <param name="value">A boolean value determins whether the command parameter uses the argument object.</param>
        public static void SetUseArgumentAsParameter(DependencyObject obj, bool value)
        {
            obj.SetValue(UseArgumentAsParameterProperty, value);
        }

        /// <summary>
        /// Get the routed event.
        /// </summary>
        /// <param name="obj">The object with the dependency property.</param>
        /// <returns></returns>
        public static RoutedEvent GetRoutedEvent(DependencyObject obj)
        {
            return (RoutedEvent)obj.GetValue(RoutedEventProperty);
        }

        /// <summary>
        /// Set The routed event.
        /// </summary>
        /// <param name="obj">The object with the dependency property.</param>
        /// <param name="value">The routed event.</param>
        public static void SetRoutedEvent(DependencyObject obj, RoutedEvent value)
        {
            obj.SetValue(RoutedEventProperty, value);
        }

        #endregion

        #region Private Methods

        private static void OnRoutedEventChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RoutedEvent newEvent = e.NewValue as RoutedEvent;
            if (null != newEvent && source is UIElement)
            {
                // Every non-null value set on a UIElement adds another handler. Earlier handlers
                // are never removed, so changing the event leaves both events hooked.
                EventHooker hooker = new EventHooker();
                hooker.EventSource = source;

                (source as UIElement).AddHandler(newEvent, hooker.GetEventHandler(newEvent));
            }
        }

        #endregion
    }
}
