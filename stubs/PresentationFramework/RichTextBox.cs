// Stand-in for WPF's rich text box, named by the installer UI's file service (LoadEula). The tests
// never show or fill one; Mono only needs the type to exist to load the service's interface.
namespace System.Windows.Controls
{
    /// <summary>
    /// A rich text box; nothing here draws or holds text.
    /// </summary>
    public class RichTextBox
    {
    }
}
