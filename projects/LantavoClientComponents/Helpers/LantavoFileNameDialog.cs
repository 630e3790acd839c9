/*
 * Shows standard open and save file dialogs, using default titles and an all-files filter when
 * none are given, and returns the chosen path or paths, or null when the dialog is not confirmed.
 */
using System.Windows;
using Microsoft.Win32;

namespace De.Lantavo.Client.Common.Helpers
{
    public static class LantavoFileNameDialog
    {
        private const string FILE_FILTER = "All Files (*.*)|*.*";

        public static string GetOpenFileName(string title, string filter, Window owner)
        {
            // Single selection returns the first entry of FileNames, or null when the dialog was
            // canceled.
            return GetOpenFileName(title, false, filter, owner)?[0];
        }

        public static string[] GetOpenFileNames(string title, string filter, Window owner)
        {
            return GetOpenFileName(title, true, filter, owner);
        }

        public static string GetSaveFileName(string title, string filter, Window owner)
        {
            var dlg = new SaveFileDialog();
            dlg.Title = string.IsNullOrWhiteSpace(title) ? "Save File" : title;
            dlg.Filter = string.IsNullOrWhiteSpace(filter) ? FILE_FILTER : filter;

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancel.
            return dlg.ShowDialog(owner) == true ? dlg.FileName : null;
        }

        private static string[] GetOpenFileName(string title, bool multiselect, string filter, Window owner)
        {
            var dlg = new OpenFileDialog();
            if (multiselect)
            {
                dlg.Title = string.IsNullOrWhiteSpace(title) ? "Open Files" : title;
            }
            else
            {
                dlg.Title = string.IsNullOrWhiteSpace(title) ? "Open File" : title;
            }

            dlg.Multiselect = multiselect;
            dlg.Filter = string.IsNullOrWhiteSpace(filter) ? FILE_FILTER : filter;

            return dlg.ShowDialog(owner) == true ? dlg.FileNames :  null;
        }
    }
}
