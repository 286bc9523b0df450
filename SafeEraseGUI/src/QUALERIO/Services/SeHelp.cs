/*
 * Builds a help link from the base link, a fixed ID, the UI language, the file version, the help
 * topic and the trial state, then opens it in a way that depends on the environment the program
 * runs in.
 */
using System.Diagnostics;
using FunctionNano;
using SafeEraseResources;
using SafeEraseResources.Config;

namespace QUALERIO.Services;

public static class SeHelp
{
    public static void ShowHelp(int? helpId = 0)
    {
        // The value is padded to eight hex digits, so 255 becomes "0x000000FF"; a null helpId
        // formats as empty and yields just "0x".
        var helpIdStr = $"0x{helpId:X8}";
        var goID = getGoID();
        // Any language other than "de" maps to ENU.
        var myLink = Globals.BaseHelpLink + goID
                                          + '_' + (SettingClass.LanguageString == "de" ? "GER" : "ENU")
                                          + '_' + Constants.AssemblyFileVersion
                                          + '_' + helpIdStr
                                          + (Constants.RegistrationData.pbIsTrial ? "_TRIAL" : "");
        // blueCon
        if (FunctionNano.Helper.AmIBlueCon())
        {
            Process.Start("x:\\Program Files\\Mozilla Firefox\\firefox.exe", myLink);
        }
        else if (FunctionNano.Helper.AmIPE())
        {
            // In PE no link is opened; a dialog shows the help info instead.
            var errorForm = new ErrorForm(Strings.HelpInfo);
            errorForm.ShowDialog();
            return;
        }
        else
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = myLink,
                UseShellExecute = true
            });
        }
    }

    private static int getGoID()
    {
        return 91393;
    }
}
