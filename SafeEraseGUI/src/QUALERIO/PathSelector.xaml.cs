/*
 * Lets the user pick a report file path. A text box shows the path, a Browse button opens a save
 * dialog for XML files, and a two-way bindable SelectedPath property pushes each new value into
 * the text box. On load, the text box gets the standard total-erase report name if a
 * TotalEraseDialog window is open, and the reports folder otherwise.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using FunctionNano;
using Microsoft.Win32;
using SafeEraseResources;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace QUALERIO
{
    /// <summary>
    ///     Interaction logic for PathSelector.xaml
    /// </summary>
    public partial class PathSelector : UserControl
    {


        public PathSelector()
        {
            InitializeComponent();
            pathselector = this;
        }

        /// <summary>
        /// Static handle to the most recently constructed instance, assigned in the constructor.
        /// </summary>
        public static PathSelector? pathselector;
        
        
        /// <summary>
        /// Binds two-way by default and updates its source on every change, so a binding writes
        /// back without declaring a TwoWay mode.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty =
            DependencyProperty.Register(nameof(SelectedPath),
                typeof(string), typeof(PathSelector),
                new FrameworkPropertyMetadata(SelectedPathChanged)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });


        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                RestoreDirectory = true,
                InitialDirectory = SettingClass.ReportsFolder,
                Filter = "XML (*.xml)|*.xml"
            };
            // Cancelling the dialog leaves the text box unchanged.
            if (dialog.ShowDialog() == true)
            {
                this.SelectedPathTxtBox.Text = dialog.FileName;
            }
        } 
        

        public string SelectedPath
        {
            get => (string)GetValue(SelectedPathProperty);
            set => SetValue(SelectedPathProperty, value);
        }        
        
        
        private static void SelectedPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pathSelector = (PathSelector)d;
            pathSelector.SelectedPathTxtBox.Text =e.NewValue.ToString();
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any open TotalEraseDialog window switches the default text to the report name
            // instead of the folder.
            if (Application.Current.Windows.OfType<TotalEraseDialog>().Any())
            {
                SelectedPathTxtBox.Text = Strings.StdTotalEraseReportName;
                return;
            }

            SelectedPathTxtBox.Text = SettingClass.ReportsFolder;
        }
    }
}
