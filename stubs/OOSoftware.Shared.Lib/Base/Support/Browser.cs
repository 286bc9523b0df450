// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): Browser.
// Hands on to the shell: Process.Start with UseShellExecute, so the default browser opens
// the address. When no program can open it, that is written to the trace and nothing else
// happens.
using System.ComponentModel;
using System.Diagnostics;

namespace OOSoftware.Shared.Lib.Base.Support
{
    public static class Browser
    {
        public static void OpenBrowser(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return;
            try
            {
                using (Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }))
                {
                }
            }
            catch (Win32Exception e)
            {
                Trace.WriteLine("OpenBrowser: " + uri + ": " + e.Message);
            }
        }
    }
}
