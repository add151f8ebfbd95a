/*
 * Holds the display state of one output for binding: strings for the name, folder, button text and
 * descriptions, a read-only flag and three Visibility values. Each setter compares the new value
 * with its field and returns early when they are equal, so only a real change raises
 * PropertyChanged through Notify. No value depends on another, so the order in which they are set
 * does not matter.
 */
using System.ComponentModel;
using System.Windows;

namespace OMSettings
{
	/// <summary>
	/// View data of 034's OutputNameSettings (name, folder and buttons of one output). The control
	/// sets every value from its code-behind; the setters only store and notify.
	/// </summary>
	public class OutputViewData : INotifyPropertyChanged
	{
		private string _name;
		private string _folder;
		private string _buttonText;
		private string _minilabType;
		private string _description;
		private string _shortDescription;
		private bool _isReadOnly;
		/// <summary>
		/// The three Visibility fields start Collapsed, so the folder box and both buttons stay
		/// hidden until they are set Visible; the other fields start as null or false.
		/// </summary>
		private Visibility _folderVisible = Visibility.Collapsed;
		private Visibility _folderButtonVisible = Visibility.Collapsed;
		private Visibility _deleteButtonVisible = Visibility.Collapsed;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public, so a caller can raise a change for any name; a null or empty name makes WPF
		/// reread every binding.
		/// </summary>
		public void Notify(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public string Name
		{
			get => _name;
			// String == compares contents, so assigning an equal string raises no event; null and
			// the empty string still count as different.
			set { if (value == _name) return; _name = value; Notify(nameof(Name)); }
		}

		public string Folder
		{
			get => _folder;
			set { if (value == _folder) return; _folder = value; Notify(nameof(Folder)); }
		}

		public string ButtonText
		{
			get => _buttonText;
			set { if (value == _buttonText) return; _buttonText = value; Notify(nameof(ButtonText)); }
		}

		/// <summary>
		/// The description of the output type (for example "Noritsu"), not its letter.
		/// </summary>
		public string MinilabType
		{
			get => _minilabType;
			set { if (value == _minilabType) return; _minilabType = value; Notify(nameof(MinilabType)); }
		}

		public string Description
		{
			get => _description;
			set { if (value == _description) return; _description = value; Notify(nameof(Description)); }
		}

		public string ShortDescription
		{
			get => _shortDescription;
			set { if (value == _shortDescription) return; _shortDescription = value; Notify(nameof(ShortDescription)); }
		}

		public bool IsReadOnly
		{
			get => _isReadOnly;
			set { if (value == _isReadOnly) return; _isReadOnly = value; Notify(nameof(IsReadOnly)); }
		}

		public Visibility FolderVisible
		{
			get => _folderVisible;
			set { if (value == _folderVisible) return; _folderVisible = value; Notify(nameof(FolderVisible)); }
		}

		public Visibility FolderButtonVisible
		{
			get => _folderButtonVisible;
			set { if (value == _folderButtonVisible) return; _folderButtonVisible = value; Notify(nameof(FolderButtonVisible)); }
		}

		public Visibility DeleteButtonVisible
		{
			get => _deleteButtonVisible;
			set { if (value == _deleteButtonVisible) return; _deleteButtonVisible = value; Notify(nameof(DeleteButtonVisible)); }
		}
	}
}
