using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Edits a length that may be negative.
    /// </summary>
    public class LantavoLengthSignedEditor : LantavoNumericEditor
    {
    }
}
