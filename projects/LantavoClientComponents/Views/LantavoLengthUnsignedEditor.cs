using System.Windows.Controls;
using System.Windows;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Edits a length that is not negative.
    /// </summary>
    public class LantavoLengthUnsignedEditor : LantavoNumericEditor
    {
    }
}
