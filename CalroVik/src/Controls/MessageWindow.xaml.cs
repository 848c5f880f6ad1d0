/*
 * Custom WPF message box. The static CreateWindow overloads turn a ButtonType into up to three
 * MessageWindowButton descriptors, using default captions from resources, and the params overload
 * copies those descriptors onto the three buttons in the layout and sets the title, message, icon
 * and optional checkbox. Setting IconType converts a system icon into a cached, frozen
 * ImageSource. Setting IconSource then shows or hides the icon image. A button click stores that
 * descriptor's Result in MessageWindowResult and closes the window; closing by any other route
 * leaves the result at None.
 */
using CalroVik.Properties;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace CalroVik.Controls
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Describes one button: the result it reports, its caption, and whether Enter (IsDefault)
        /// or Escape (IsCancel) activates it.
        /// </summary>
        public class MessageWindowButton
        {
            /// <summary>
            /// Null is allowed; clicking such a button reports OK.
            /// </summary>
            public Result? Result;
            public string Text;
            public bool IsDefault;
            public bool IsCancel;

            public MessageWindowButton(Result? result, string text, bool isDefault = false, bool isCancel = false)
            {
                this.Result = result;
                this.Text = text;
                this.IsDefault = isDefault;
                this.IsCancel = isCancel;
            }
        }

        public enum ButtonType
        {
            OK = 0,
            OkCancel = 1,
            YesNo = 2,
            YesNoCancel = 3,
        }

        public enum IconTypes
        {
            None = 0,
            Information = 1,
            Question = 2,
            Alert = 3,
            Error = 4,
        }

        public enum Result
        {
            None = 0,
            OK = 1,
            Cancel = 2,
            Yes = 3,
            No = 4,
        }

        /// <summary>
        /// Index i holds the descriptor for Button(i+1), and each click handler reads its own
        /// index. The params CreateWindow overload sets this array.
        /// </summary>
        public MessageWindowButton[] Buttons ;

        /// <summary>
        /// Closes the window without setting MessageWindowResult, so the result stays None.
        /// </summary>
        public ReactiveCommand CloseCommand
        {
            get { return (ReactiveCommand)GetValue(CloseCommandProperty); }
            private set { SetValue(CloseCommandProperty, value); }
        }

        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register("CloseCommand", typeof(ReactiveCommand),
            typeof(MessageWindow));

        /// <summary>
        /// Changes go through OnPropertyChanged. Callbacks fire only when the value changes, so
        /// assigning None to a new window does nothing.
        /// </summary>
        public static readonly DependencyProperty IconTypeProperty =
            DependencyProperty.Register("IconType", typeof(IconTypes), typeof(MessageWindow),
            new PropertyMetadata(IconTypes.None, OnPropertyChanged));

        public IconTypes IconType
        {
            get { return (IconTypes)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        /// <summary>
        /// OnPropertyChanged also handles this property, toggling the visibility of the icon image.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(MessageWindow),
            new PropertyMetadata(null, OnPropertyChanged));

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        /// <summary>
        /// Static and shared by every window, so each icon type is converted only once per process.
        /// </summary>
        static Dictionary<IconTypes, ImageSource> iconCache = new Dictionary<IconTypes, ImageSource>();

        /// <summary>
        /// Shared change callback for both icon properties, dispatching on e.Property. An IconType
        /// change resolves a system icon and assigns IconSource, which calls back into this method
        /// to update visibility. When the icon type has no icon, the value is null and the image is
        /// collapsed.
        /// </summary>
        static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var w = d as MessageWindow;
            DependencyProperty p = e.Property;

            if (p == MessageWindow.IconTypeProperty)
            {
                var iconType = (MessageWindow.IconTypes)e.NewValue;
                var icon = IconTypeToSystemIcon(iconType);
                if (icon != null)
                {
                    if (!iconCache.TryGetValue(iconType, out ImageSource iconSource))
                    {
                        // Converts the GDI icon to a PNG held in memory and decodes it as a WPF
                        // frame.
                        using (var bitmap = icon.ToBitmap())
                        {
                            var stream = new System.IO.MemoryStream();
                            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            iconSource = System.Windows.Media.Imaging.BitmapFrame.Create(stream);
                            // Freezing makes the image immutable, so one cached instance can be
                            // shared across windows.
                            iconSource.Freeze();
                            iconCache.Add(iconType, iconSource);
                        }
                    }
                    w.IconSource = iconSource;
                }
                else
                {
                    w.IconSource = null;
                }
            }
            else if (p == MessageWindow.IconSourceProperty)
            {
                w.IconImage.Visibility = e.NewValue == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MessageWindow),
            new PropertyMetadata(false));

        public string CheckBoxContent
        {
            get { return (string)GetValue(CheckBoxContentProperty); }
            set { SetValue(CheckBoxContentProperty, value); }
        }
        public static readonly DependencyProperty CheckBoxContentProperty =
            DependencyProperty.Register("CheckBoxContent", typeof(string), typeof(MessageWindow),
            new PropertyMetadata(string.Empty));

        public bool IsCheckBoxVisible
        {
            get { return (bool)GetValue(IsCheckBoxVisibleProperty); }
            set { SetValue(IsCheckBoxVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsCheckBoxVisibleProperty =
            DependencyProperty.Register("IsCheckBoxVisible", typeof(bool), typeof(MessageWindow),
            new PropertyMetadata(false));

        /// <summary>
        /// Alert maps to the system Warning icon. None, and any value outside the listed cases,
        /// returns null, which means no icon.
        /// </summary>
        static System.Drawing.Icon IconTypeToSystemIcon(IconTypes type)
        {
            switch (type)
            {
                case IconTypes.Information:
                    return System.Drawing.SystemIcons.Information;
                case IconTypes.Question:
                    return System.Drawing.SystemIcons.Question;
                case IconTypes.Alert:
                    return System.Drawing.SystemIcons.Warning;
                case IconTypes.Error:
                    return System.Drawing.SystemIcons.Error;
            }
            return null;
        }

        /// <summary>
        /// Uses the default captions for the chosen ButtonType and shows no checkbox.
        /// </summary>
        public static MessageWindow CreateWindow(
                        Window owner,
                        string message,
                        string title,
                        IconTypes iconType,
                        ButtonType buttonType)
        {
            return CreateWindow(owner, message, title, iconType, buttonType, null, null, null, false, null);
        }

        /// <summary>
        /// Each button text left null falls back to the localized resource caption. Example: YesNo
        /// with button1Text "Save" and button2Text null gives a default "Save" button that returns
        /// Yes and a resource No button that returns No. The first button is always the default;
        /// the Cancel button, when one exists, is the Escape button. YesNo has no Escape button.
        /// </summary>
        public static MessageWindow CreateWindow(
                        Window owner,
                        string message,
                        string title,
                        IconTypes iconType,
                        ButtonType buttonType,
                        string button1Text,
                        string button2Text,
                        string button3Text,
                        bool isChecked,
                        string checkBoxContent)
        {
            MessageWindow window;

            if (buttonType == ButtonType.OkCancel)
            {
                string b1 = (button1Text != null) ? button1Text
                                                  : CalroVik.Properties.Resources.IDS_OK;
                string b2 = (button2Text != null) ? button2Text
                                                  : CalroVik.Properties.Resources.IDS_Cancel;
                window = CreateWindow(owner, message, title, iconType, isChecked, checkBoxContent,
                                  new MessageWindowButton(Result.OK, b1, true),
                                  new MessageWindowButton(Result.Cancel, b2, false, true));
            }
            else if (buttonType == ButtonType.YesNo)
            {
                string b1 = (button1Text != null) ? button1Text 
                                                  : CalroVik.Properties.Resources.IDS_Yes;
                string b2 = (button2Text != null) ? button2Text 
                                                  : CalroVik.Properties.Resources.IDS_No;
                window = CreateWindow(owner, message, title, iconType, isChecked, checkBoxContent,
                                new MessageWindowButton(Result.Yes, b1, true),
                                new MessageWindowButton(Result.No, b2));
            }
            else if (buttonType == ButtonType.YesNoCancel)
            {
                string b1 = (button1Text != null) ? button1Text
                                                  : CalroVik.Properties.Resources.IDS_Yes;
                string b2 = (button2Text != null) ? button2Text
                                                  : CalroVik.Properties.Resources.IDS_No;
                string b3 = (button3Text != null) ? button3Text
                                                  : CalroVik.Properties.Resources.IDS_Cancel;
                window = CreateWindow(owner, message, title, iconType, isChecked, checkBoxContent,
                                new MessageWindowButton(Result.Yes, b1, true),
                                new MessageWindowButton(Result.No, b2),
                                new MessageWindowButton(Result.Cancel, b3, false, true));
            }
            else
            {
                // Covers ButtonType.OK and any undefined value. The single button is both default
                // and cancel, so Enter and Escape both return OK.
                string b1 = (button1Text != null) ? button1Text
                                                  : CalroVik.Properties.Resources.IDS_OK;
                window = CreateWindow(owner, message, title, iconType, isChecked, checkBoxContent,
                                new MessageWindowButton(Result.OK, b1, true, true));
            }

            // Override.
            if (window != null && !string.IsNullOrEmpty(checkBoxContent))
            {
                // window is null when the owner could not be assigned, so the checkbox is applied
                // only when a window exists and the content is non-empty.
                window.IsCheckBoxVisible = true;
                window.IsChecked = isChecked;
                window.CheckBoxContent = checkBoxContent;
            }

            return window;
        }

        /// <summary>
        /// Returns null when the owner cannot be set, so callers must check for null before showing
        /// the window.
        /// </summary>
        public static MessageWindow CreateWindow(
                        Window owner,
                        string message,
                        string title,
                        IconTypes iconType,
                        bool isChecked,
                        string checkBoxContent,
                        params MessageWindowButton[] buttons)
        {
            var window = new MessageWindow();

            try
            {
                // WPF rejects some owners, such as a window that has never been shown; any
                // exception here makes the method return null.
                window.Owner = owner;
            }
            catch { return null; }

            // With no owner, the window is centered on the screen instead of on the owner.
            window.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen
                                                         : WindowStartupLocation.CenterOwner;
            window.Title = title != null ? title : "";
            window.IconType = iconType;
            window.MessageTextBlock.Text = message != null ? message : "";

            var bs = new Button[] { window.Button1, window.Button2, window.Button3 };
            window.Buttons = buttons;
            {
                // Only the first min(3, buttons.Length) buttons are configured and made visible;
                // extra descriptors are ignored. Example: the OK type passes one descriptor, so
                // only Button1 is set.
                int n = Math.Min(bs.Length, buttons.Length);
                for (int i = 0; i < n; i++)
                {
                    bs[i].Content = buttons[i].Text;
                    bs[i].IsDefault = buttons[i].IsDefault;
                    bs[i].IsCancel = buttons[i].IsCancel;
                    bs[i].Visibility = Visibility.Visible;
                }
            }

            // An empty or null caption leaves the checkbox hidden and IsChecked at its default of
            // false.
            if (!string.IsNullOrEmpty(checkBoxContent))
            {
                window.IsCheckBoxVisible = true;
                window.IsChecked = isChecked;
                window.CheckBoxContent = checkBoxContent;
            }

            return window;

        }

        /// <summary>
        /// Stays None unless a button is clicked.
        /// </summary>
        public Result MessageWindowResult { get; private set; }

        public MessageWindow()
        {
            // The named elements from the XAML exist only after InitializeComponent, and
            // CreateWindow needs them.
            InitializeComponent();

            this.CloseCommand = new ReactiveCommand();
            this.CloseCommand.Subscribe(_ =>
            {
                this.Close();
            });
        }

        /// <summary>
        /// Runs once the window handle exists and focuses the first button marked IsDefault, in the
        /// order Button1 to Button3. With the standard overloads this is Button1.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Button[] bs = new Button[] { Button1, Button2, Button3 };
            foreach (var b in bs)
            {
                if (b.IsDefault)
                {
                    b.Focus();
                    break;
                }
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // A descriptor with a null Result reports OK.
            this.MessageWindowResult = Buttons[0].Result ?? Result.OK;
            Close();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            this.MessageWindowResult = Buttons[1].Result ?? Result.OK;
            Close();
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            this.MessageWindowResult = Buttons[2].Result ?? Result.OK;
            Close();
        }
    }
}
