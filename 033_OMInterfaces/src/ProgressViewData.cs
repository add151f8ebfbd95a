/*
 * Bindable progress state for an upgrade view: grid visibility, a description, a message and a
 * percentage. Each setter skips unchanged values and otherwise raises a notice through the base
 * class's OnPropertyChanged.
 */
using System.Windows;

namespace OMInterfaces
{
    public class ProgressViewData : ViewModelBase
    {
        private string _upgradeDescription;
        private string _upgradeMessage;
        private int _upgradeProgress;

        public Visibility UpdateGridVisibility
        {
            get { return _updateGridVisibility; }
            set
            {
                if (value == _updateGridVisibility) return;
                _updateGridVisibility = value;
                OnPropertyChanged("UpdateGridVisibility");
            }
        }

        public string UpgradeDescription
        {
            get => _upgradeDescription;
            set
            {
                if (value == _upgradeDescription) return;
                _upgradeDescription = value;
                OnPropertyChanged("UpgradeDescription");
            }
        }

        public string UpgradeMessage
        {
            get => _upgradeMessage;
            set
            {
                if (value == _upgradeMessage) return;
                _upgradeMessage = value;
                OnPropertyChanged("UpgradeMessage");
            }
        }

        public int UpgradeProgress
        {
            get => _upgradeProgress;
            set
            {
                if (value == _upgradeProgress) return;
                _upgradeProgress = value;
                OnPropertyChanged("UpgradeProgress");
                // UpgradeProgressString is derived from this value, so it is announced too; a
                // value of 45 shows as "45%".
                OnPropertyChanged("UpgradeProgressString");
            }
        }

        public string UpgradeProgressString => $"{UpgradeProgress}%";

        /// <summary>
        /// The progress grid starts collapsed until UpdateGridVisibility is set.
        /// </summary>
        private Visibility _updateGridVisibility = Visibility.Collapsed;
    }
}
