using Microsoft.Win32;
using QUALERIO;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GeneralDictionary
{
    /// <summary>
    /// Interaction logic for GeneralDictionary.xaml
    /// </summary>
    public partial class Events : ResourceDictionary
    {
        #region Event handlers

        /// <summary>
        /// Preview left mouse key down in data table cell
        /// (Vorschau Klick in Datenraster Zelle)
        /// </summary>
        private void DataGridRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a pressed left button toggles a row; every other button is swallowed so the
            // grid never handles it.
            if (e.LeftButton == MouseButtonState.Pressed) // If LMB: Select element or deselect element
            {
                // The click often lands on a cell's inner element, so walk up to the owning row;
                // clicks outside any row pass through.
                if (GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) is DataGridRow row)
                {
                    // select/deselect element (Element auswählen/abwählen)
                    row.IsSelected = !row.IsSelected;
                    // Handled stops the grid's own selection logic from undoing the toggle.
                    e.Handled = true;
                }
            }
            else // If not LMB: Cancel (Abbruch: zu keinem bestimmten Ereignishandler springen)
            {
                e.Handled = true;
            }

        }
        /// <summary>
        /// Returns startObject itself if it already matches, or null when no ancestor has the type.
        /// </summary>
        public static DependencyObject GetVisualParentByType(DependencyObject startObject, Type type)
        {
            var parent = startObject;
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }

            return parent;
        }

        private void ExclusiveModeButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("ExclusiveMode");
        }


        #endregion
    }
}
