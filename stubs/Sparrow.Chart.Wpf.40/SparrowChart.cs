// Stand-in for the Sparrow chart renderer (not served by any package registry here): a plain
// control that lets the main window load; it draws nothing.
using System.Windows.Controls;

namespace Sparrow.Chart
{
    public class SparrowChart : Control
    {
    }
}
