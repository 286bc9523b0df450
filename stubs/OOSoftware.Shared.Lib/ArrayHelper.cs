// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): ArrayHelper.
// Hands on to System.Array.ForEach.
using System;

namespace OOSoftware.Shared.Lib
{
    public static class ArrayHelper
    {
        /// <summary>Runs the action on each element of the array, in order.</summary>
        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            Array.ForEach(array, action);
        }
    }
}
