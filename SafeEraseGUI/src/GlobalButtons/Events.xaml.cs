/*
 * Routes each click handler of a shared button resource dictionary to the handler of the same name
 * on QUALERIO.MainWindow.main, passing the sender and event arguments through unchanged. Every
 * call uses a null-conditional, so a click made while that static field is null does nothing
 * instead of throwing.
 */
using System.Windows;

namespace GlobalButtons;

/// <summary>
///     Interaktionslogik für Buttons.xaml
/// </summary>
public partial class Events : ResourceDictionary
{
    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.BackButton_Click(sender, e);
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.NextButton_Click(sender, e);
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.FinishButton_Click(sender, e);
    }

    private void DelNowButton_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.DelNowButton_Click(sender, e);
    }

    private void AbortButton_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.AbortButton_Click(sender, e);
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.SaveButton_Click(sender, e);
    }
}
