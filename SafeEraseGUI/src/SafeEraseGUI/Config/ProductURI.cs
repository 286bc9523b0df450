/*
 * Exposes two URI strings, each fetched from Product.GetURI on every property read.
 */
using OOSoftware.Shared.Lib.Base.Config;

namespace SafeEraseGUI.Config;
public static class ProductURI
{
    public static string HomeURI => Product.GetURI(91579);
    public static string DorvaNorURI => Product.GetURI(91580);
}
