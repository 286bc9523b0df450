// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): IconReader.
// Only its nested IconSize, which the callers pass to IconHelper (shell32's large or small
// icon).
namespace OOSoftware.Shared.Lib.UI.Support.Icons
{
    public static class IconReader
    {
        public enum IconSize
        {
            Large = 0,
            Small = 1
        }
    }
}
