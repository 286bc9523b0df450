/*
 * Code-behind for a resource dictionary whose navigation buttons forward their clicks to the
 * matching handlers on the static main window instance, so templated buttons behave like the main
 * window's own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelnoDor
{

    /// <summary>
    /// Interaction logic for Events.xaml
    /// </summary>
    public partial class Events : ResourceDictionary
    {

        #region Navigation
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call does nothing when no main window instance has been set.
            QUALERIO.MainWindow.main?.HelpButton_Click(sender, e);
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            QUALERIO.MainWindow.main?.UpdateButton_Click(sender, e);
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            QUALERIO.MainWindow.main?.InfoButton_Click(sender, e);
        }

        #endregion
    }
}
