/*
 * Word-count side panel whose only logic keeps the config string handed in and returns it,
 * reporting "wc_config" until setConfigString replaces it.
 */
using System.Windows.Controls;
using ImmerseLib.ViewModel;

namespace ImmerseLib
{

    /// <summary>
    /// Interaction logic for WordCountInfoBox.xaml
    /// </summary>
    public partial class WordCountInfoBox : ImmerseLib.View.Info.BaseInfoPanel
    {
        private string _configString = "wc_config";

        public WordCountInfoBox()
        {
            this.InitializeComponent();
        }

        public override void setConfigString(string configString)
        {
            _configString = configString;
        }

        public override string getConfigString()
        {
            return _configString;
        }
    }
}
