/*
 * A settings panel whose state lives in a MainSettingsViewData held as the "pdef" resource. On
 * load it caches that resource and fills an empty folder from the registry. The buttons edit the
 * view data or the minilab types, open help or pick a logo image. Subscribers learn of changes
 * through settingsChanged, which carries the setting group and whether it is now changed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using OutputData;
using OutputData.RegistryData;

namespace MainSettings
{
    /// <summary>
    /// Interaction logic for UCMainSettings.xaml
    /// </summary>
    public partial class RalrenoSettings
    {
        /// <summary>
        /// Set in UserControl_Loaded from the "pdef" resource. The click handlers use it without a
        /// null check, so they rely on Loaded having run and on the resource being a
        /// MainSettingsViewData.
        /// </summary>
        private MainSettingsViewData _mainSettingsViewData;

        public delegate void SettingsChanged(object sender, SettingsChangedArgs e);

        /// <summary>
        /// Raised with item "minilabs" after the minilab type dialog is accepted. It is also raised
        /// with item "inputs" when the inputs check box toggles, with changed following the check
        /// state.
        /// </summary>
        public event SettingsChanged settingsChanged;

        public RalrenoSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks up "pdef" afresh instead of using the cached field, so it also works before
        /// Loaded. It returns false when the resource is missing or of another type.
        /// </summary>
        public bool RefreshSettings()
        {
            var pdef = Resources["pdef"] as MainSettingsViewData;
            if (pdef != null)
            {
                pdef.TriggerUpdate();
                return true;
            }

            return false;
        }

        private void buttonRalrenoFolder_Click(object sender, RoutedEventArgs e)
        {
            _mainSettingsViewData.SetRalrenoFolder();
        }

        private void buttonMinilabType_Click(object sender, RoutedEventArgs e)
        {
            var wdIn = new MinilabType.WindowMinilabType();
            // ShowDialog returns a nullable bool; only an explicit true stores the chosen types
            // and raises the event.
            if (wdIn.ShowDialog() == true)
            {
                OutDataMvm.MinilabTypes = wdIn.MiniLabType;
                settingsChanged?.Invoke(this, new SettingsChangedArgs
                {
                    changed = true
                    , item = "minilabs"
                });
            }
        }

        private void checkBoxInputsChanged_Checked(object sender, RoutedEventArgs e)
        {
            settingsChanged?.Invoke(this, new SettingsChangedArgs
            {
                changed = true
                ,
                item = "inputs"
            });
        }

        private void checkBoxInputsChanged_Unchecked(object sender, RoutedEventArgs e)
        {
            settingsChanged?.Invoke(this, new SettingsChangedArgs
            {
                changed = false
                ,
                item = "inputs"
            });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _mainSettingsViewData = Resources["pdef"] as MainSettingsViewData;
            var ralrenoFolder = RalrenoRegistry.GetRalrenoFolder();
            // Fills the folder only when the view data has none yet and the registry gives a
            // non-blank value, so an existing folder is never overwritten.
            if (_mainSettingsViewData != null && string.IsNullOrWhiteSpace(_mainSettingsViewData.RalrenoFolder) && !string.IsNullOrWhiteSpace(ralrenoFolder))
            {
                try
                {
                    // Any exception from the setter is swallowed, and the folder then stays empty.
                    _mainSettingsViewData.RalrenoFolder = ralrenoFolder;
                }
                catch (Exception)
                {
                }
            }
        }
        
        /// <summary>
        /// item names the setting group, here "minilabs" or "inputs"; changed says whether that
        /// group now counts as changed.
        /// </summary>
        public class SettingsChangedArgs : EventArgs
        {
            public string item;
            public bool changed;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://docs.example/help/mainsettings");
            }
            catch (Win32Exception exception)
            {
                // A Win32Exception with any other error code is dropped without a message, while
                // every other exception type is shown.
                if (exception.ErrorCode == -2147467259)
                {
                    MessageBox.Show(exception.Message);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void ButtonLogoUrl_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            // Only .jpg, .jpeg and .png files are offered, and the chosen full path, not the image
            // itself, goes to LogoUrl.
            openFileDialog.Filter = "image files|*.jpg;*.jpeg;*.png";
            if (openFileDialog.ShowDialog() == true)
            {
                _mainSettingsViewData.LogoUrl = openFileDialog.FileName;
            }
        }

        private void ButtonCopyright_OnClick(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
