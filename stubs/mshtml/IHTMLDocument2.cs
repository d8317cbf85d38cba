// Stand-in for the Microsoft HTML Object Library interop assembly, which NuGet does not serve and
// which only Internet Explorer backs. It declares the one member MainWindow calls, as a COM import of
// IHTMLDocument2's dispatch interface, so the cast of the browser's document works on Windows.
using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// Only execCommand is declared, unlike the full interop interface.
    /// </summary>
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        bool execCommand(string cmdID, bool showUI, object value);
    }
}
