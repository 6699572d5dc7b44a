// Stand-in for WPF.DazzleUI2, a skinning library for WPF that no registry serves: its window and button
// as plain WPF ones, so that the program's windows build. WPF itself is not rebuilt.
using System.Windows;
using System.Windows.Controls;

namespace WPF.DazzleUI2.Controls
{
    public class DazzleWindow : Window
    {
    }

    public class DazzleButton : Button
    {
    }
}
