/*
 * Mirrors the user-scoped connection settings read by SeleniumClient in an editable panel. The
 * constructor fills the text boxes and checkbox from Properties.Settings.Default, and
 * SaveSettings, which the engine's SettingsPanel setter calls, writes the edited values back,
 * persists them and refreshes the controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// Interaction logic for SeleniumSettings.xaml
    /// </summary>
    public partial class SeleniumSettings : UserControl
    {
        public SeleniumSettings()
        {
            InitializeComponent();
            // LoadSettings must run after InitializeComponent, because it writes into the controls
            // that call creates.
            LoadSettings();
        }

        /// <summary>
        /// Loads the settings from the stored .config file
        /// </summary>
        private void LoadSettings()
        {
            this.txtServerHost.Text = Properties.Settings.Default.ServerHost;
            this.txtServerPort.Text = Properties.Settings.Default.ServerPort.ToString();
            this.txtBrowserString.Text = Properties.Settings.Default.BrowserString;
            this.txtBrowserURL.Text = Properties.Settings.Default.BrowserURL;
            this.chkUserExtensions.IsChecked = Properties.Settings.Default.EnableUserExtensions;
        }

        /// <summary>
        /// Save custom settings
        /// </summary>
        public void SaveSettings()
        {
            Properties.Settings.Default.ServerHost = this.txtServerHost.Text.Trim();
            int serverPort = 0;
            // If the port text isn't a whole number, for example "44x4" or empty, the stored port
            // stays unchanged, and the reload below shows the old value again.
            if (int.TryParse(this.txtServerPort.Text, out serverPort))
            {
                Properties.Settings.Default.ServerPort = serverPort;
            }
            Properties.Settings.Default.BrowserString = this.txtBrowserString.Text.Trim();
            Properties.Settings.Default.BrowserURL = this.txtBrowserURL.Text.Trim();
            // IsChecked is a nullable bool, so a null state leaves the stored flag as it was.
            if (this.chkUserExtensions.IsChecked.HasValue)
            {
                Properties.Settings.Default.EnableUserExtensions = this.chkUserExtensions.IsChecked.Value;
            }
            Properties.Settings.Default.Save();

            //Reload the settings to make sure we keep the empty strings
            LoadSettings();
        }
    }
}
