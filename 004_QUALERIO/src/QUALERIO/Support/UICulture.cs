using System.Globalization;
using System.Threading;

namespace QUALERIO.Support;

public static class UICulture
{
    /// <summary>
    /// Sets the culture of this thread and of threads started later. An empty name stands for the
    /// language of Windows.
    /// </summary>
    public static void SetCurrentCulture(string languageString)
    {
        var culture = string.IsNullOrEmpty(languageString) ? CultureInfo.InstalledUICulture : new CultureInfo(languageString);
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
