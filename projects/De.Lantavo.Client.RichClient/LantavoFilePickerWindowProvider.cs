using System.Collections.Generic;
using De.Lantavo.Client.Common.Views;
using Microsoft.Win32;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Lets the user pick the files of a print job in the system's open-file dialog.
    /// </summary>
    public class LantavoFilePickerWindowProvider : ILantavoFilePickerWindowProvider
    {
        /// <summary>
        /// Shows the open-file dialog; returns the picked paths, or none when the user cancels.
        /// </summary>
        public IEnumerable<string> PickFiles()
        {
            var dialog = new OpenFileDialog { Multiselect = true, CheckFileExists = true };
            return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
        }
    }
}
