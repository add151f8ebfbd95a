/// <summary>
/// Interaction logic for OutputNameSettings.xaml
/// </summary>
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OMSettings
{
    public enum ChangeValue { Add, Delete, Rename, Folder }
    
    public sealed partial class OutputNameSettings : UserControl
    {
        public delegate void ChangeFolder(string minilabName, string minilabType, string folder);
        public delegate void NameChange(object sender, NameEventArgs eventArgs);
        public event ChangeFolder changeFolder;
        public event NameChange NameEvent;
        public class NameEventArgs : EventArgs
        {
            public ChangeValue Change;
            public string Item;
        }

        /// <summary>
        /// Minilabname binds two-way by default. Its callback forwards each new value to the CLR
        /// setter below. When the setter itself calls SetValue with a different value, this
        /// callback re-enters the setter once; the second SetValue finds the value unchanged, so no
        /// further callback follows.
        /// </summary>
        public static readonly DependencyProperty MinilabnameProperty =
            DependencyProperty.Register("Minilabname", typeof(string), typeof(OutputNameSettings),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnNamePropertyChanged)));
        /// <summary>
        /// MinilabType, Description and ShortDescription bind one-way by default, and each callback
        /// only copies the new value into the matching CLR setter.
        /// </summary>
        public static readonly DependencyProperty MinilabTypeProperty =
            DependencyProperty.Register("MinilabType", typeof(string), typeof(OutputNameSettings),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback(OnTypePropertyChanged)));
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(OutputNameSettings),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback(OnDescriptionPropertyChanged)));
        public static readonly DependencyProperty ShortDescriptionProperty =
            DependencyProperty.Register("ShortDescription", typeof(string), typeof(OutputNameSettings),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback(OnShortDescriptionPropertyChanged)));
        /// <summary>
        /// IsFolder defaults to false, so its callback and setter run only once a binding or caller
        /// supplies a different value.
        /// </summary>
        public static readonly DependencyProperty IsFolderProperty =
            DependencyProperty.Register("IsFolder", typeof(bool), typeof(OutputNameSettings),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnIsFolderPropertyChanged)));

        private static void OnNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputNameSettings me = d as OutputNameSettings;
            if (me != null)
                me.Minilabname = (string)e.NewValue;}
        private static void OnTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputNameSettings me = d as OutputNameSettings;
            if (me != null)
                me.MinilabType = (string)e.NewValue;
        }
        private static void OnDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputNameSettings me = d as OutputNameSettings;
            if (me != null)
                me.Description = (string)e.NewValue;
        }
        private static void OnShortDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputNameSettings me = d as OutputNameSettings;
            if (me != null)
                me.ShortDescription = (string)e.NewValue;
        }
        private static void OnIsFolderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutputNameSettings me = d as OutputNameSettings;
            if (me != null)
                me.IsFolder = (bool)e.NewValue;
        }

        /// <summary>
        /// Each control instance creates its own MinilabData, and every read and write of outputs,
        /// folders and wallets goes through it.
        /// </summary>
        IMinilab _minilabDb = new MinilabData();
        /// <summary>
        /// The view-data object taken from the control's resources. The property setters and click
        /// handlers write all display state (name, folder, button text, visibilities, read-only
        /// flag) to it.
        /// </summary>
        OutputViewData outputViewData;
        bool _isFolder;
        string _minilabType;

        public OutputNameSettings()
        {
            InitializeComponent();
            // The lookup comes after InitializeComponent because the control's resources are
            // loaded by that call.
            outputViewData = Resources["outputViewData"] as OutputViewData;
        }
        /// <summary>
        /// outputViewData is first assigned in the constructor, once the resources exist, and again
        /// here. Setters that use it before then would dereference null, except IsFolder.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            outputViewData = Resources["outputViewData"] as OutputViewData;
        }

        public string MinilabType
        {
            private get { return _minilabType; }
            set
            {
                // Setting the same type again returns early and leaves Visibility and the type
                // description as they are.
                if (_minilabType == value)
                    return;
                _minilabType = value;
                // Type code "I" hides the whole control, and any other code, null included, shows
                // it. The Minilabname setter sets Visibility back to Visible in both its branches,
                // so whichever of the two setters runs last decides.
                if (_minilabType == "I")
                    Visibility = Visibility.Collapsed;
                else
                    Visibility = Visibility.Visible;
                // Stores the description that MinilabInterfaces.MinilabDescription gives for the
                // type code, not the code itself.
                outputViewData.MinilabType = MinilabInterfaces.MinilabDescription(_minilabType);
            }
        }
        public bool IsFolder
        { private get {return _isFolder;}
            set
            {
                _isFolder = value;
                // True only records the flag. The folder row is shown later by the Minilabname
                // setter, so IsFolder must be set before Minilabname for a folder output to show
                // its folder.
                if (_isFolder)
                    return;
                if (outputViewData != null)
                    outputViewData.FolderVisible = Visibility.Collapsed;
            }
        }
        public string Minilabname
        {
            private get { return outputViewData.Name; }
            set
            {
                outputViewData.Name = value;
                // An empty or null name puts the control in add mode: the name box is editable,
                // the folder is cleared, the button reads "Click to add", and delete is hidden.
                if (String.IsNullOrEmpty(value))
                {
                    outputViewData.IsReadOnly = false;
                    outputViewData.Folder = null;
                    Visibility = Visibility.Visible;
                    outputViewData.ButtonText = "Click to add";
                    outputViewData.FolderVisible = Visibility.Collapsed;
                    outputViewData.FolderButtonVisible = Visibility.Visible;
                    outputViewData.DeleteButtonVisible = Visibility.Collapsed;
                }
                else
                {
                    outputViewData.ButtonText = "Locate folder";
                    outputViewData.DeleteButtonVisible = Visibility.Visible;
                    // For an existing output, the folder row and its button are shown only for
                    // folder outputs. For example, name "Lab1" with IsFolder true shows both,
                    // while with IsFolder false it hides both.
                    if (IsFolder)
                    {
                        outputViewData.FolderVisible = Visibility.Visible;
                        outputViewData.FolderButtonVisible = Visibility.Visible;
                    }
                    else
                    {
                        outputViewData.FolderVisible = Visibility.Collapsed;
                        outputViewData.FolderButtonVisible = Visibility.Collapsed;
                    }
                    // The folder comes from the database by name, so a rename that reassigns this
                    // property reloads the folder under the new name.
                    outputViewData.IsReadOnly = true;
                    outputViewData.Folder = _minilabDb.GetFolder(value);
                    Visibility = Visibility.Visible;
                }
                SetValue(MinilabnameProperty, value);
                outputViewData.Notify("Name");
            }
        }
        /// <summary>
        /// Description is also the caption of the folder browser. ShortDescription has no getter
        /// and only writes to the view data.
        /// </summary>
        public string Description
        {private get { return outputViewData.Description; }set { outputViewData.Description = value;}}
        public string ShortDescription{set { outputViewData.ShortDescription = value;}}

        bool CanEditFolder(bool isNewOutput)
        {
            // Only existing outputs of type "D" or "E" are refused, with a message. New outputs
            // and all other types may have their folder changed.
            if (!isNewOutput)
            {
                if (MinilabType == "D" || MinilabType == "E")
                {
                    MessageBox.Show("Sorry, you cannot alter the folder." + Environment.NewLine + "You need to delete this definition and make a new one to specify a new folder.", "Folder", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            return true;
        }
        private void buttonLocateFolder_Click(object sender, RoutedEventArgs e)
        {
            // An output counts as new only when a name has been typed and the box is still
            // editable. An empty name in add mode is ignored until a name is typed.
            if (String.IsNullOrEmpty(outputViewData.Name) && !outputViewData.IsReadOnly)
                return;
            // A name that is set with the box read-only means an existing output, so isNewOutput
            // stays false. For example, Name "Lab1" with IsReadOnly true is existing, and with
            // IsReadOnly false it is new.
            bool isNewOutput = false;
            if (!String.IsNullOrEmpty(outputViewData.Name) && !outputViewData.IsReadOnly)
            {
                isNewOutput = true;
                // A duplicate new name stops here before any dialog, and the box stays editable.
                if (_minilabDb.IsDuplicateName(outputViewData.Name))
                {
                    MessageBox.Show("This name is already in use: " + outputViewData.Name, "Duplicate", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Folder outputs go through the folder browser. Non-folder outputs skip it and are
            // added at once.
            if (IsFolder)
            {
                if (!CanEditFolder(isNewOutput))
                    return;
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = Description;
                dialog.ShowNewFolderButton = true;
                // The dialog opens on the output's current folder, which is null in add mode.
                dialog.SelectedPath = outputViewData.Folder;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // Paths of more than 260 characters are refused, so a path of exactly 260 is
                // accepted.
                if (dialog.SelectedPath.Length > 260)
                {
                    MessageBox.Show("Sorry, the path is too long. Try remapping the folder to a letter to shorten the path.", "Long path", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                outputViewData.Folder = dialog.SelectedPath;
                // A new output is added to the database with its name, type and folder, and then
                // an Add event is raised. An existing output only has its folder updated, and
                // changeFolder is raised.
                if (isNewOutput)
                {
                    _minilabDb.AddMinilab(outputViewData.Name, MinilabType, outputViewData.Folder);
                    RefreshMinilabs(outputViewData.Name);
                }
                else
                {
                    _minilabDb.SetFolder(Minilabname, outputViewData.Folder);
                    //inform the output providers that we have a new folder
                    if(changeFolder != null)
                        changeFolder(Minilabname, MinilabType, outputViewData.Folder);
                }
            }
            else
            {
                // Outputs without a folder are saved straight away with a null folder. An empty
                // name has already been turned away above.
                _minilabDb.AddMinilab(outputViewData.Name, MinilabType, null);
                RefreshMinilabs(outputViewData.Name);
            }
            // Reached only after a successful add or folder change. Every early return leaves the
            // read-only flag as it was.
            outputViewData.IsReadOnly = true;
        }
        /// <summary>
        /// This is the typed-path route for an existing output. Like the browse route, it raises
        /// changeFolder, and it does not check for an empty path.
        /// </summary>
        void EditFolder(string folder)
        {
            // The same 260-character limit as the browse route applies.
            if (folder.Length > 260)
            {
                MessageBox.Show("Sorry, the path is too long. Try remapping the folder to a letter to shorten the path.", "Long path");
                return;
            }
            // The view data is updated before the database and the event, so the display shows the
            // new folder even if a later step throws.
            outputViewData.Folder = folder;
            _minilabDb.SetFolder(Minilabname, folder);
            //inform the output providers that we have a new folder
            if (changeFolder != null)
                changeFolder(Minilabname, MinilabType, folder);
        }
        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
            InputBoxWpf.InputBox inputBox = new InputBoxWpf.InputBox("Rename", "Enter a new name for " + outputViewData.Name, 100);
            inputBox.Input = outputViewData.Name;
            if (inputBox.ShowDialog() != true)
                return;
            // RenameMinilab reports success as a bool. On failure only a message is shown, and the
            // displayed name stays unchanged.
            if (_minilabDb.RenameMinilab(outputViewData.Name, inputBox.Input))
            {
                // Assigning Minilabname reruns the setter, which resets the buttons and reloads
                // the folder under the new name before the Rename event carries that new name.
                Minilabname = inputBox.Input; //also refreshes
                OnNameEvent(ChangeValue.Rename, Minilabname);
            }
            else
                MessageBox.Show("Could not rename to " + inputBox.Input, "Rename", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // No is the default button. Wallets are deleted before the output itself, and the
            // Delete event then reports the name. This handler does not clear the displayed name.
            if (MessageBox.Show("Are you sure you wish to delete " + outputViewData.Name + "?", "Delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                _minilabDb.DeleteWallets(outputViewData.Name);
                _minilabDb.DeleteMinilab(outputViewData.Name);
                OnNameEvent(ChangeValue.Delete, outputViewData.Name);
            }
        }
        private void RefreshMinilabs(string selection)
        {
            // Refreshing consists only of raising an Add event for the given name.
            OnNameEvent(ChangeValue.Add, selection);
        }
        private void textBlockFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passing false treats the output as existing, so clicking the folder text is refused
            // for types "D" and "E". IsFolder is not checked here.
            if (!CanEditFolder(false))
                return;
            InputBoxWpf.InputBox inputBox = new InputBoxWpf.InputBox("Edit folder", "Edit the folder specification");
            inputBox.Input = outputViewData.Folder;
            inputBox.ShowDialog();
            // Only an OK result reaches EditFolder. A cancelled box changes nothing.
            if (inputBox.DialogResult == true)
            {
                EditFolder(inputBox.Input);
            }
        }

        /// <summary>
        /// Builds the event arguments and raises NameEvent only when there are subscribers.
        /// </summary>
        void OnNameEvent(ChangeValue change, string item)
        {
            NameEventArgs nameEventArgs = new NameEventArgs();
            nameEventArgs.Change = change;
            nameEventArgs.Item = item;
            if (NameEvent != null)
                NameEvent(this, nameEventArgs);
        }
    }
}
