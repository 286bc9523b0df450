using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using FunctionNano;
using FunctionNative;

using SafeEraseGUI.UI.Controls.Main;

using SafeEraseResources;

namespace QUALERIO
{
    /// <summary>
    /// The step after each erase page: the erase method and analyse-only. LastPage reads the
    /// choice from MethodChooser and runs the queued tasks.
    /// </summary>
    public partial class MethodChooserPage : Page
    {
        private static MethodChooserPage? methodChooser;

        /// <summary>
        /// The page constructed last. In PE, where LastPage is reached without this page, a page
        /// with the standard method is made on first use.
        /// </summary>
        public static MethodChooserPage MethodChooser => methodChooser ??= new MethodChooserPage();

        /// <summary>
        /// The help id of the erase methods (Constants.TMethod.HelpId).
        /// </summary>
        public static int HelpTopicId => 11;

        public MethodChooserPage()
        {
            InitializeComponent();
            methodChooser = this;

            // Every method the engine knows; the standard method from the settings is chosen.
            foreach (var method in Enum.GetValues<NativeMethods.ESafeEraseMethode>())
            {
                SetCurrentMethod.Items.Add(new Constants.TMethod(method));
            }
            SetCurrentMethod.SelectedItem = SetCurrentMethod.Items.Cast<Constants.TMethod>().First(m => m.Method == SettingClass.StdMethod);
        }

        public NativeMethods.ESafeEraseMethode SelectedMethod => ((Constants.TMethod)SetCurrentMethod.SelectedItem).Method;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ToolbarControl.SetTitle(Strings.ChooseMethod_Title);
            ToolbarControl.SetExplanation(Strings.ChooseMethod_Explanation);
            ToolbarControl.ShowControls(false);

            // A silent start begins on this page and has nothing to go back to.
            BackButton.Visibility = NavigationService.CanGoBack ? Visibility.Visible : Visibility.Collapsed;

            // With solid erase switched on in the settings, the SSDs among the drives to erase are
            // erased by the drive itself.
            SolidEraseTB.Visibility = SettingClass.UseSolid && TasksToExecute.MarkedForExecution.OfType<DiskEraseTask>()
                .Any(task => task.UserSelectedFileSystemObjects.Any(o => o.DiskType == XmlDiskType.SSD))
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public void Next_clicked()
        {
            MainWindow.main?._mainFrame.Navigate(new LastPage());
        }

        public void DelNowButton_Click()
        {
            MainWindow.main?._mainFrame.Navigate(new LastPage());
        }
    }
}
