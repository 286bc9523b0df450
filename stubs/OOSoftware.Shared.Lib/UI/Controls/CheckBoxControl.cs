// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): CheckBoxControl.
// A UserControl (code only) around a WPF CheckBox with a text. IsChecked (bool?) is two-way
// with the inner box; CheckBoxChanged (bubbling, RoutedEventHandler) is raised whenever the
// box becomes checked or unchecked, by the user or by code. IsEnabled and Visibility are
// the ones from UIElement.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace OOSoftware.Shared.Lib.UI.Controls
{
    public class CheckBoxControl : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                nameof(IsChecked), typeof(bool?), typeof(CheckBoxControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                nameof(Text), typeof(string), typeof(CheckBoxControl),
                new PropertyMetadata(string.Empty));

        public static readonly RoutedEvent CheckBoxChangedEvent =
            EventManager.RegisterRoutedEvent(
                nameof(CheckBoxChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckBoxControl));

        private readonly CheckBox _checkBox;

        public CheckBoxControl()
        {
            _checkBox = new CheckBox { VerticalContentAlignment = VerticalAlignment.Center };
            _checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
            _checkBox.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Text)) { Source = this });
            _checkBox.Checked += OnBoxChanged;
            _checkBox.Unchecked += OnBoxChanged;
            Content = _checkBox;
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>The text beside the box.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public event RoutedEventHandler CheckBoxChanged
        {
            add => AddHandler(CheckBoxChangedEvent, value);
            remove => RemoveHandler(CheckBoxChangedEvent, value);
        }

        private void OnBoxChanged(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CheckBoxChangedEvent, this));
        }
    }
}
