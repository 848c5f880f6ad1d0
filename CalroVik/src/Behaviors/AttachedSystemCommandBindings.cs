/*
 * Binds the five window system commands (minimize, restore, maximize, close and show system menu)
 * to ICommand objects given through attached properties. Setting one of the properties runs its
 * change callback, which passes the value and the matching SystemCommands routed command to
 * RegisterCommandBinding. The binding then forwards Executed and CanExecute to the ICommand with a
 * null parameter. The getters and setters only read and write the attached values.
 */
using System.Windows;
using System.Windows.Input;

namespace CalroVik.Behaviors
{
    /// <summary>
    /// This class creates attached properties to intercept events that controls raise (like 
    /// Button.Click) and dispatches them to a command.
    /// </summary>
    public static class AttachedSystemCommandBindings
    {
        #region Public

        /// <summary>
        /// Setting a command here is what triggers OnMinimizeWindowCommandChanged; reading it back
        /// returns the stored ICommand, not the binding made from it.
        /// </summary>
        public static void SetMinimizeWindowCommand(UIElement element, ICommand value)
        {
            element.SetValue(MinimizeWindowCommandProperty, value);
        }

        public static ICommand GetMinimizeWindowCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MinimizeWindowCommandProperty);
        }

        public static void SetRestoreWindowCommand(UIElement element, ICommand value)
        {
            element.SetValue(RestoreWindowCommandProperty, value);
        }

        public static ICommand GetRestoreWindowCommand(UIElement element)
        {
            return (ICommand)element.GetValue(RestoreWindowCommandProperty);
        }

        public static void SetMaximizeWindowCommand(UIElement element, ICommand value)
        {
            element.SetValue(MaximizeWindowCommandProperty, value);
        }

        public static ICommand GetMaximizeWindowCommand(UIElement element)
        {
            return (ICommand)element.GetValue(MaximizeWindowCommandProperty);
        }

        public static void SetCloseWindowCommand(UIElement element, ICommand value)
        {
            element.SetValue(CloseWindowCommandProperty, value);
        }

        public static ICommand GetCloseWindowCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CloseWindowCommandProperty);
        }

        public static void SetShowSystemMenuCommand(UIElement element, ICommand value)
        {
            element.SetValue(ShowSystemMenuCommandProperty, value);
        }

        public static ICommand GetShowSystemMenuCommand(UIElement element)
        {
            return (ICommand)element.GetValue(ShowSystemMenuCommandProperty);
        }

        #endregion Public

        #region private

        /// <summary>
        /// Adds the binding both as a class binding for element.GetType(), which every instance of
        /// that type shares, and to the element's own CommandBindings. Execute and CanExecute
        /// always receive null, so the ICommand never sees a command parameter.
        /// </summary>
        static void RegisterCommandBinding(UIElement element, RoutedCommand routedCommand, ICommand command)
        {
            CommandBinding commandBinding = new CommandBinding(routedCommand,
                (sender1, e1) => { command.Execute(null); },
                (sender1, e1) => { e1.CanExecute = command.CanExecute(null); });

            CommandManager.RegisterClassCommandBinding(element.GetType(), commandBinding);
            element.CommandBindings.Add(commandBinding);
        }

        /// <summary>
        /// Ignores senders that are not UIElements and values that are not ICommands, so setting
        /// null leaves any earlier binding active.
        /// </summary>
        static void OnMinimizeWindowCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;

            if (element == null) return;

            ICommand command = e.NewValue as ICommand;
            if (command == null) return;

            RegisterCommandBinding(element, SystemCommands.MinimizeWindowCommand, command);
        }

        /// <summary>
        /// Same steps as the minimize callback, mapped to SystemCommands.RestoreWindowCommand.
        /// </summary>
        static void RestoreWindowCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;

            if (element == null) return;

            ICommand command = e.NewValue as ICommand;
            if (command == null) return;

            RegisterCommandBinding(element, SystemCommands.RestoreWindowCommand, command);
        }

        /// <summary>
        /// Same steps, mapped to SystemCommands.MaximizeWindowCommand; setting a second command
        /// later adds a second binding beside the first.
        /// </summary>
        static void MaximizeWindowCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;

            if (element == null) return;

            ICommand command = e.NewValue as ICommand;
            if (command == null) return;

            RegisterCommandBinding(element, SystemCommands.MaximizeWindowCommand, command);
        }

        /// <summary>
        /// Same steps, mapped to SystemCommands.CloseWindowCommand; the ICommand decides what
        /// closing does, since nothing here calls Window.Close.
        /// </summary>
        static void OnCloseWindowCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;

            if (element == null) return;

            ICommand command = e.NewValue as ICommand;
            if (command == null) return;

            RegisterCommandBinding(element, SystemCommands.CloseWindowCommand, command);
        }

        /// <summary>
        /// Same steps, mapped to SystemCommands.ShowSystemMenuCommand; the ICommand receives no
        /// position, because the parameter is null.
        /// </summary>
        static void OnShowSystemMenuCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;

            if (element == null) return;

            ICommand command = e.NewValue as ICommand;
            if (command == null) return;

            RegisterCommandBinding(element, SystemCommands.ShowSystemMenuCommand, command);
        }

        #endregion

        #region MinimizeWindowCommand

        /// <summary>
        /// Each registration below names the attached property, gives it type ICommand with a null
        /// default and wires its change callback; a property has effect only once a non-null
        /// command is assigned to it.
        /// </summary>
        public static DependencyProperty MinimizeWindowCommandProperty =
            DependencyProperty.RegisterAttached(
                "MinimizeWindowCommand",
                typeof(ICommand),
                typeof(AttachedSystemCommandBindings),
                new PropertyMetadata(null, new PropertyChangedCallback(OnMinimizeWindowCommandChanged)));
        #endregion

        #region RestoreWindowCommand

        /// <summary>
        /// Restore uses RestoreWindowCommandChanged, whose name lacks the On prefix that the other
        /// callbacks carry.
        /// </summary>
        public static DependencyProperty RestoreWindowCommandProperty =
            DependencyProperty.RegisterAttached(
                "RestoreWindowCommand",
                typeof(ICommand),
                typeof(AttachedSystemCommandBindings),
                new PropertyMetadata(null, new PropertyChangedCallback(RestoreWindowCommandChanged)));

        #endregion

        #region MaximizeWindowCommand

        /// <summary>
        /// Registered like the others; the callback fires on each change to a different command
        /// object.
        /// </summary>
        public static DependencyProperty MaximizeWindowCommandProperty =
            DependencyProperty.RegisterAttached(
                "MaximizeWindowCommand",
                typeof(ICommand),
                typeof(AttachedSystemCommandBindings),
                new PropertyMetadata(null, new PropertyChangedCallback(MaximizeWindowCommandChanged)));

        #endregion

        #region CloseWindowCommand

        /// <summary>
        /// Close binding property, wired to OnCloseWindowCommandChanged.
        /// </summary>
        public static DependencyProperty CloseWindowCommandProperty =
            DependencyProperty.RegisterAttached(
                "CloseWindowCommand",
                typeof(ICommand),
                typeof(AttachedSystemCommandBindings),
                new PropertyMetadata(null, new PropertyChangedCallback(OnCloseWindowCommandChanged)));

        #endregion

        #region ShowSystemMenuCommand

        /// <summary>
        /// System menu binding property, wired to OnShowSystemMenuCommandChanged.
        /// </summary>
        public static DependencyProperty ShowSystemMenuCommandProperty =
            DependencyProperty.RegisterAttached(
                "ShowSystemMenuCommand",
                typeof(ICommand),
                typeof(AttachedSystemCommandBindings),
                new PropertyMetadata(null, new PropertyChangedCallback(OnShowSystemMenuCommandChanged)));

        #endregion
    }
}
