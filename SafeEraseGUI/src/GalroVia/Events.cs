using Microsoft.Win32;
using QUALERIO;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalroVia
{
    /// <summary>
    /// Interaction logic for GalroVia.xaml
    /// </summary>
    public partial class Events : ResourceDictionary
    {
        #region Navigation buttons

        /// <summary>
        /// Handlers are wired by the button styles in GalroVia.xaml; each forwards to
        /// MainWindow.main, so a click does nothing while main is null.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.BackButton_Click(sender, e);
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.NextButton_Click(sender, e);
        }
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.AbortButton_Click(sender, e);
        }
        /// <summary>
        /// FinishButtonStyle and ExitButtonStyle both use this handler, so exit and finish behave
        /// the same.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.FinishButton_Click(sender, e);
        }
        #endregion

        #region Action buttons

        private void DelNowButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.DelNowButton_Click(sender, e);
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.SaveButton_Click(sender, e);
        }
        #endregion

    }
}
