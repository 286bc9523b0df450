// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): TextBlockHelper.
// Hands on to WPF's TextBlock.Inlines: the text becomes Runs with a LineBreak at each line
// end ("\r\n", "\n" or "\r"). The callers pass plain resource texts joined with
// Environment.NewLine and no other markup, so no other markup is read.
using System;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public static class TextBlockHelper
    {
        public static void SetFormattedText(this TextBlock textBlock, string text)
        {
            ArgumentNullException.ThrowIfNull(textBlock);
            textBlock.Inlines.Clear();
            if (string.IsNullOrEmpty(text))
                return;

            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    textBlock.Inlines.Add(new LineBreak());
                if (lines[i].Length > 0)
                    textBlock.Inlines.Add(new Run(lines[i]));
            }
        }
    }
}
