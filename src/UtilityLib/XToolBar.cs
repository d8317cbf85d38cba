/*
 * Adds nothing to ToolBar and differs from it only by type.
 */
using System.Windows.Controls;

namespace UtilityLib
{
    public class XToolBar : ToolBar
    {
    }
}
