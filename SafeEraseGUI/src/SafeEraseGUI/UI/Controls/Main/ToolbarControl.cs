/*
 * Toolbar for the main window, with static helpers that reach the toolbar through
 * QUALERIO.MainWindow.main and do nothing while that is null. They set the title and the
 * explanation text and switch the buttons' visibility. Settings and Reports clicks run callbacks
 * that the owner assigns. Help and Info clicks forward to the main window's handlers.
 */
using FunctionNano;

using OOSoftware.Shared.Lib.UI.Support;


using SafeEraseResources;

using System;
using System.Windows;
using System.Windows.Controls;

namespace SafeEraseGUI.UI.Controls.Main;

/// <summary>
/// Interaction logic for ToolbarControl.xaml
/// </summary>
public partial class ToolbarControl : UserControl
{
    public Action? OpenAboutDialogCallback { get; set; }
    public Action? OpenSettingsDialogCallback { get; set; }
    public Action? OpenReportsCallback { get; set; }

    public ToolbarControl()
    {
        InitializeComponent();

        // Starts with the explanation collapsed until a heading is explicitly shown.
        ShowHeading(false);
    }

    /// <summary>
    /// Static, so it writes to the toolbar held by QUALERIO.MainWindow.main rather than to any
    /// particular instance.
    /// </summary>
    public static void SetTitle(string text)
    {
        if (QUALERIO.MainWindow.main != null)
        {
            QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Title.Text = text;
        }
    }
    public static void SetExplanation(string? explanation)
    {
        if (QUALERIO.MainWindow.main != null)
        {
            // A null explanation only collapses the text block; the earlier text stays in it and
            // reappears on the next non-null call.
            if (explanation != null)
            {
                TextBlockHelper.SetFormattedText(QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Explanation, explanation);

                QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Explanation.Visibility = Visibility.Visible;
            }
            else
            {
                QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Explanation.Visibility = Visibility.Collapsed;
            }
        }
    }

    public void ShowHeading(bool show)
    {
        if (show)
        {
            HeadingPanel.Visibility = Visibility.Visible;
            // These static calls update the main window's toolbar, so during startup, before
            // QUALERIO.MainWindow.main is set, they have no effect.
            SetTitle(Strings.Start_Title);
            SetExplanation(Strings.Start_Explanation);
        }
        else
        {
            HeadingPanel.Visibility = Visibility.Visible;
            Toolbar_Explanation.Visibility = Visibility.Collapsed;
        }
    }

    public static void ShowControls(bool show)
    {
        if (QUALERIO.MainWindow.main != null)
        {
            QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Reports.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Settings.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Info.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // When Helper.AmIBlueCon() returns true, Help is collapsed whatever show is; otherwise
            // Help keeps its current visibility.
            if (Helper.AmIBlueCon())
                QUALERIO.MainWindow.main.ToolbarControl.Toolbar_Help.Visibility = Visibility.Collapsed;
        }
    }

    private void Toolbar_Help_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.HelpButton_Click(sender, e);
    }

    private void Toolbar_Info_Click(object sender, RoutedEventArgs e)
    {
        QUALERIO.MainWindow.main?.UpdateButton_Click(sender, e);
    }

    private void Toolbar_Settings_Click(object sender, RoutedEventArgs e)
    {
        // With no callback assigned, the click does nothing.
        OpenSettingsDialogCallback?.Invoke();
    }

    private void Toolbar_Reports_Click(object sender, RoutedEventArgs e)
    {
        OpenReportsCallback?.Invoke();
    }
}
