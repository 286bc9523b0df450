/*
 * Joins an explanation with extra text pieces, putting one space after a non-empty base that lacks
 * a trailing space.
 */
using FunctionNano;

using System;

using static OOSoftware.Shared.Lib.ArrayHelper;

namespace SafeEraseGUI.UI.Controls.Support;
public static class StringHelper
{
    public static string CreateExplanation(string explanation, params string[] additionalExplanations)
    {
        if (explanation == null)
            explanation = string.Empty;

        // The piece count includes nulls, so "Done." with a single null piece still becomes "Done.
        // ".
        if (explanation.Length > 0 && !explanation.EndsWith(' ') && additionalExplanations.Length > 0)
            explanation += " ";

        // Pieces are appended without separators; for example, "Done." with "A" and "B" gives
        // "Done. AB".
        additionalExplanations.ForEach(text =>
        {
            if (text != null)
            {
                explanation += text;
            }
        });

        return explanation;
    }
}
