/*
 * Declares delegate types for settings change and application closing events, both carrying plain
 * EventArgs.
 */
using System;

namespace ImmerseLib
{
    public delegate void SettingsChangeEventHandler(object sender, EventArgs e);
    public delegate void AppClosingEventHandler(object sender, EventArgs e);
}
