/*
 * View model for a progress panel with an optional cancel button. Each setter ignores an unchanged
 * value and otherwise raises PropertyChanged through ViewModelBase. The cancel command is enabled
 * only while ShowCancel is true, and executing it raises CancelClick for the owner to handle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using OMInterfaces;
using Prism.Commands;

namespace OMInterfaces.Progress {
    public class ProgressViewData : ViewModelBase
		{
        public event EventHandler CancelClick;

		public ICommand CancelCommand { get; set; }

        Visibility _updateGridVisibility = Visibility.Collapsed;
		string _upgradeDescription;
		string _upgradeMessage;
		int _upgradeProgress;

		bool _showCancel;

		public ProgressViewData()
			{
			// CanCancel is checked again when ShowCancel changes, because that setter calls
			// RaiseCanExecuteChanged on this command.
			CancelCommand = new DelegateCommand(OnCancel, CanCancel);
			}

		bool CanCancel()
			{
			return ShowCancel;
			}

		void OnCancel()
			{
			OnCancelClick();
			}

		public bool ShowCancel
			{
			get { return _showCancel; }
			set {
				if (value == _showCancel) return;

				_showCancel = value;
				OnPropertyChanged("ShowCancel");
				((DelegateCommand)CancelCommand).RaiseCanExecuteChanged();
				}
			}

		public Visibility UpdateGridVisibility
			{
			get { return _updateGridVisibility; }
			set {
				if (value == _updateGridVisibility) return;
				_updateGridVisibility = value;
				OnPropertyChanged("UpdateGridVisibility");
				}
			}

		public string UpgradeDescription
			{
			get { return _upgradeDescription; }
			set {
				if (value == _upgradeDescription) return;
				_upgradeDescription = value;
				OnPropertyChanged("UpgradeDescription");
				}
			}

		public string UpgradeMessage
			{
			get { return _upgradeMessage; }
			set {
				if (value == _upgradeMessage) return;
				_upgradeMessage = value;
				OnPropertyChanged("UpgradeMessage");
				}
			}

		public int UpgradeProgress
			{
			get { return _upgradeProgress; }
			set {
				if (value == _upgradeProgress) return;
				_upgradeProgress = value;
				OnPropertyChanged("UpgradeProgress");
				// UpgradeProgressString is computed from UpgradeProgress, so bindings to it are
				// notified here as well; a value of 42 shows as "42%".
				OnPropertyChanged("UpgradeProgressString");
				}
			}

		public string UpgradeProgressString => $"{UpgradeProgress}%";

		protected virtual void OnCancelClick()
			{
			CancelClick?.Invoke(this, EventArgs.Empty);
			}
		}
	}
