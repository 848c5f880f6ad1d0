/*
 * Lets markup attach a dictionary from routed commands to ICommand objects to any UIElement. When
 * the property receives a dictionary, every entry with a non-null command becomes a CommandBinding
 * that forwards Executed and CanExecute to that ICommand, always with a null parameter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace CalroVik.Behaviors
{
    /// <summary>
    /// This class creates attached properties to intercept events that controls raise (like 
    /// Button.Click) and dispatches them to a command.
    /// </summary>
    public static class AttachedAnyCommandBindings
    {
        /// <summary>
        /// SetAdditionalRegisterCommands Method
        /// </summary>
        public static void SetAdditionalRegisterCommands(UIElement element, ICommand value)
        {
            element.SetValue(AdditionalRegisterCommandsProperty, value);
        }
        /// <summary>
        /// GetAdditionalRegisterCommands Method
        /// </summary>
        public static ICommand GetAdditionalRegisterCommands(UIElement element)
        {
            return (ICommand)element.GetValue(AdditionalRegisterCommandsProperty);
        }

        #region private
        /// <summary>
        /// Each call registers the binding twice: as a class binding for the element's runtime
        /// type, which then reaches every instance of that type, and in the element's own
        /// CommandBindings. Nothing here removes bindings added for an earlier value.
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
        /// OnCollectionChanged Method
        /// </summary>
        static void OnCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;

            // A value that is not this dictionary type registers nothing and leaves earlier
            // bindings in place, and so does null when the property is cleared.
            var collection = e.NewValue as Dictionary<RoutedCommand, ICommand>;
            if (collection == null) return;

            foreach (var entry in collection)
            {
                RoutedCommand routedCommand = entry.Key;
                if (routedCommand == null) continue;
                ICommand command = entry.Value;
                if (command == null) continue;

                RegisterCommandBinding(element, routedCommand, command);
            }
        }

        #endregion

        #region AdditionalRegisterCommands

        /// <summary>
        /// The callback runs only when a different dictionary object is assigned, so entries added
        /// later to the same dictionary are not bound.
        /// </summary>
        public static DependencyProperty AdditionalRegisterCommandsProperty =
            DependencyProperty.RegisterAttached(
                "AdditionalRegisterCommands",
                typeof(Dictionary<RoutedCommand, ICommand>),
                typeof(AttachedAnyCommandBindings),
                new PropertyMetadata(null, OnCollectionChanged));
        #endregion
    }
}
