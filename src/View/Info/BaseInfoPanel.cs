using System.Windows.Controls;

namespace ImmerseLib.View.Info
{
    /// <summary>
    /// A base class for info panel extensions.
    /// Provides an interface for getter/setter methods that allows storing some
    /// config strings within the program Options files, so panel configurations aren't lost
    /// when the program shuts down.
    /// </summary>
    public class BaseInfoPanel : UserControl, IInfoPanel
    {
        /// <summary>
        /// Null until setPanelOptionsGenerator is called; while null, no panel options are added.
        /// </summary>
        AddContextOptionsDelegate _addOptionsDelegate;

        /// <summary>
        /// Set the config string that holds this specific panel's configuration
        /// between uses of the program. These configurations are set via context menus
        /// originating in each panel.
        /// </summary>
        public virtual void setConfigString(string configString) { }

        /// <summary>
        /// Get the config string corresponding to the configuration the user has set in this panel.
        /// </summary>
        public virtual string getConfigString() { return string.Empty; }

        /// <summary>
        /// Sets the delegate function that should be called within context menu generators
        /// to add options for this info panel itself.
        /// </summary>
        public void setPanelOptionsGenerator(AddContextOptionsDelegate addOptionsDelegate)
        {
            _addOptionsDelegate = addOptionsDelegate;
        }

        /// <summary>
        /// Protected method for adding the panel options to the given context menu.
        /// </summary>
        protected void addStatusPanelOption(ContextMenu menu)
        {
            // Without a generator, the menu gets no empty "Side Panel Options" entry.
            if(_addOptionsDelegate != null) {
                MenuItem parentItem = new MenuItem();
                parentItem.Header = "Side Panel Options";
                // The generator fills the submenu before it is attached to the menu.
                _addOptionsDelegate.Invoke(parentItem.Items);
                menu.Items.Add(parentItem);
            }
        }

    }
}
