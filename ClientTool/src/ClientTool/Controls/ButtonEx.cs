/*
 * A Button subclass that adds no members or behaviour of its own.
 */
using System.Windows.Controls;

namespace ClientTool.Controls
{
    public class ButtonEx : Button
    {
    }
}
