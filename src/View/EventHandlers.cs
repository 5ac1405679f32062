/*
 * Declares a delegate for settings window change events that carry WPF RoutedEventArgs.
 */
using System.Windows;

namespace ImmerseLib.View
{
    public delegate void SettingsWindowChangeEventHandler(object sender, RoutedEventArgs e);
}
