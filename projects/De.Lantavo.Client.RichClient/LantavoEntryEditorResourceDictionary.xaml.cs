using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using De.Lantavo.Client.XamlTools;

public partial class LantavoEntryEditorResourceDictionary : ResourceDictionary
{
}
