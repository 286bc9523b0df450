// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): Product.
// GetURI gives a plain https link for a numeric id, built on a neutral placeholder base
// (no vendor address is known here).
using System.Globalization;

namespace OOSoftware.Shared.Lib.Base.Config
{
    public static class Product
    {
        private const string LinkBase = "https://www.example.com/go/?id=";

        public static string GetURI(int id)
        {
            return LinkBase + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
