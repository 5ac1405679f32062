/*
 * Defines info panels that save and restore their state as a config string and accept a delegate
 * that adds options to an ItemCollection; resizable panels also state which edges allow resizing.
 */
using System.Windows.Controls;

namespace ImmerseLib.View.Info
{
    public delegate void AddContextOptionsDelegate(ItemCollection collection);

    internal interface IInfoPanel
    {
        void setConfigString(string configString);
        string getConfigString();
        void setPanelOptionsGenerator(AddContextOptionsDelegate addOptionsDelegate);
    }

    public enum AllowableResizing
    {
        None,
        FromTop,
        FromBottom,
        TopOrBottom,
    }

    internal interface IResizableInfoPanel : IInfoPanel
    {
        AllowableResizing AllowableResizing { get; set; }
    }

}
