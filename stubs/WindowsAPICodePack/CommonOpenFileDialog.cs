// Stand-in for the NuGet package Microsoft.WindowsAPICodePack (not served here): the common
// open dialog. Hands on to WPF: Microsoft.Win32.OpenFolderDialog when IsFolderPicker is set,
// otherwise Microsoft.Win32.OpenFileDialog. NavigateToShortcut maps to DereferenceLinks.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog
    {
        private string[] _fileNames = Array.Empty<string>();

        /// <summary>Pick folders instead of files.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>Allow more than one item to be picked.</summary>
        public bool Multiselect { get; set; }

        /// <summary>When true, a picked shortcut gives its target; when false, the shortcut itself.</summary>
        public bool NavigateToShortcut { get; set; } = true;

        /// <summary>The full paths picked by the last ShowDialog that ended with Ok.</summary>
        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            bool? result;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog
                {
                    Multiselect = Multiselect,
                    DereferenceLinks = NavigateToShortcut
                };
                result = dialog.ShowDialog();
                _fileNames = result == true ? dialog.FolderNames : Array.Empty<string>();
            }
            else
            {
                var dialog = new OpenFileDialog
                {
                    Multiselect = Multiselect,
                    DereferenceLinks = NavigateToShortcut
                };
                result = dialog.ShowDialog();
                _fileNames = result == true ? dialog.FileNames : Array.Empty<string>();
            }

            if (result == true)
                return CommonFileDialogResult.Ok;
            if (result == false)
                return CommonFileDialogResult.Cancel;
            return CommonFileDialogResult.None;
        }
    }
}
