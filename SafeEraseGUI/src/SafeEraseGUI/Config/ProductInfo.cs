using FunctionNano;

namespace SafeEraseGUI.Config;

/// <summary>
/// Version and copyright lines of the About dialog.
/// </summary>
public static class ProductInfo
{
    public static string VersionString => Constants.AssemblyFileVersion;

    public static string Copyright => "© " + SafeEraseResources.Config.Globals.ProductName;
}
