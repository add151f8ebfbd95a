using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Prism.Commands;

namespace OMSettings
{
    /// <summary>
    /// View model for the outputs page. Almost every property is computed from SelectedOutput or
    /// SelectedOutputDetail, so those setters must raise change for each dependent name.
    /// </summary>
    public sealed class OutputsViewData : INotifyPropertyChanged
    {
        private bool _isSelected;
        private Output _selectedOutput;
        private OutputItem _selectedOutputDetail;
        private Window _parentWindow;
        private bool _quickServerChecked;
        private bool _optionsVisible;

        public ICommand HelpCommand { get; set; }

        // this is the list of the output types
        public ObservableCollection<Output> Outputses { get; set; } = new ObservableCollection<Output>();

        public OutputsViewData()
        {
            HelpCommand = new DelegateCommand<object>(OnHelp);
        }

        private void OnHelp(object obj)
        {
        }

        public Window ParentWindow
        {
            get => _parentWindow;
            set
            {
                if (Equals(value, _parentWindow)) return;
                _parentWindow = value;
                OnPropertyChanged("ParentWindow");
            }

        }

        public Output SelectedOutput
        {
            get => _selectedOutput;
            set
            {
                if (Equals(value, _selectedOutput)) return;
                _selectedOutput = value;
                // A null value also sets this to true, and nothing in this class sets it back to
                // false.
                IsSelected = true;
                OnPropertyChanged("SelectedOutput");
                // The detail is re-announced but not cleared, so it may still belong to the
                // previous Output.
                OnPropertyChanged("SelectedOutputDetail");
                OnPropertyChanged("Description");
                OnPropertyChanged("ShortDescription");
                OnPropertyChanged("IsFolder");
                OnPropertyChanged("ShowIcc");
            }
        }

        public OutputItem SelectedOutputDetail
        {
            get => _selectedOutputDetail;
            set
            {
                if (Equals(value, _selectedOutputDetail)) return;
                // Any new property that reads SelectedOutputDetail has to be added to this list,
                // or its binding keeps the old value.
                _selectedOutputDetail = value;
                IsSelected = true;
                OnPropertyChanged("SelectedOutputDetail");
                OnPropertyChanged("ShowIcc");
                OnPropertyChanged("IccEnabled");
                OnPropertyChanged("ShowIndexPrints");
                OnPropertyChanged("IndexEnabled");
                OnPropertyChanged("ShowQuickserver");
                OnPropertyChanged("QuickServerEnabled");
                // The binding re-reads QuickServerChecked, which queries the database on every
                // read.
                OnPropertyChanged("QuickServerChecked");
                OnPropertyChanged("OptionsVisible");
            }
        }

        // helper property indicates if anything is selected
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (Equals(value, _isSelected)) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        // helper property indicates if the selected is a folder
        public bool IsFolder
        {
            // Any type not listed below, including an unknown or empty one, counts as a folder.
            get
            {
                // if nothing is selected its not
                if (SelectedOutput == null) return false;

                // folder has to be a folder
                switch (SelectedOutput.Type)
                {
                    case "W": return false;
                    case "B": return false;
                    case "T": return false;
                    case "O": return false;
                    case "7": return false;
                    case "I": return false;
                }

                // it is a folder
                return true;
            }
        }

        // dynamic description for the files or folders shown on the outputs page
        public string Description
        {
            get
            {
                // Null means nothing is selected, while an empty string means the type has no
                // description. These are two distinct values.
                if (SelectedOutput == null) return null;
                switch (SelectedOutput.Type)
                {
                    case "N": return "Specify the shared folder where the Noritsu can pick up the orders";
                    case "H": return "Specify the folder where the Hot Folder software picks up the orders";
                    case "F": return "Specify the folder where the Fuji can pick up the orders";
                    case "J": return "Specify the location of the Fuji Jobmaker folder. This is usually D:\\jobmaker on the server. It must be shared on the network";
                    case "P": return "Specify the ADPCPrints folder where the IC can pick up the orders";
                    case "D": return "Specify the folder where the DWorkflow data will be stored. This should be an empty folder. Not a folder used by the DWorkflow server";
                    case "R": return "Specify the Fuji master server top folder (eg \\Labserver1)";
                    case "A": return "Specify the folder where the pdf file will be saved";
                    case "Z": return "Specify the folder where the image files will be saved";
                    case "C": return "Locate the parent folder where the Workstream hot folders are located";
                    case "L": return "Locate the parent folder where the Frontline hot folder is located";
                    case "S": return "Locate where the Epson Order Controller monitoring folder is located";
                    case "2": return "Locate where the DP2 monitoring folder is located";
                    default: return "";

                }
            }
        }

        // short descriptions for the main window
        public string ShortDescription
        {
            get
            {
                if (SelectedOutput == null) return null;
                switch (SelectedOutput.Type)
                {
                    case "N": return "Network terminal folder";
                    case "H": return "Noritsu Hot Folder location";
                    case "F": return "Fuji C8 folder";
                    case "J": return "Fuji Jobmaker folder.";
                    case "P": return "ADPCPrints folder ";
                    case "D": return "DWorkflow data folder";
                    case "R": return "Fuji master server  folder";
                    case "A": return "Folder where the pdf file will be saved";
                    case "Z": return "Folder where the image files will be saved";
                    case "C": return "Workstream hot folders";
                    case "L": return "Frontline hot folder";
                    case "S": return "Epson Order Controller monitoring folder";
                    case "2": return "DP2 monitoring folder";
                    default: return "";
                }
            }
        }

        // decide if the Icc check box is shown on the main panel
        public bool IccEnabled
        {
            // Every detail needs Parent set, because the checks below dereference it.
            get
            {
                // if there isn't an item selected
                if (SelectedOutputDetail == null) return false;

                // the output has to be a pro version
                if (!OutputData.AppSettings.IsPro) return false;

                // for dworkflow there are no icc settings allowed
                if (SelectedOutputDetail.Parent.Type == "T") return false;

                // for the epson output there are no icc settings either
                if (SelectedOutputDetail.Parent.Type == "S") return false;
                
                // all the ticks are ok
                return true;
            }
        }

        // the user has changed the Icc check box, note that it should be true if the icc ok 
        public bool ShowIcc
        {
            get
            {
                // The stored setting is kept but hidden while ICC does not apply to this output.
                if (!IccEnabled) return false;

                // return setting
                return OutputData.AppSettings.ShowIcc;
            }
            set
            {
                // without a change of settings the gui
                if (OutputData.AppSettings.ShowIcc == value) return;

                OutputData.AppSettings.ShowIcc = value;

                // update
                OnPropertyChanged("ShowIcc");
            }
        }

        // decide if the IndexPrints check box is shown on the main panel
        public bool IndexEnabled
        {
            get
            {
                // if there isn't an item selected
                if (SelectedOutputDetail == null) return false;

                // check if the parent is a network or adpcprints or jobmaker or epson output
                if (SelectedOutputDetail.Parent.Type == "N") return true;
                if (SelectedOutputDetail.Parent.Type == "P") return true;
                if (SelectedOutputDetail.Parent.Type == "J") return true;
                if (SelectedOutputDetail.Parent.Type == "S") return true;
                if (SelectedOutputDetail.Parent.Type == "7") return true;
                
                // nope
                return false;
            }
        }

        // the user has changed the IndexPrints check box, note that it should be true if index prints are ok 
        public bool ShowIndexPrints
        {
            get
            {
                // things we know about
                if (!OutputData.AppSettings.IndexprintsVisible) return false;

                // only shown if the output supports index prints
                return IndexEnabled;
            }
            set
            {
                // without a change of settings the gui
                if (value == OutputData.AppSettings.IndexprintsVisible) return;

                OutputData.AppSettings.IndexprintsVisible = value;

                // update
                OnPropertyChanged("ShowIndexPrints");
            }
        }

        // decide if the quickserver container is shown on the main panel
        public bool QuickServerEnabled
        {
            get
            {
                // if there isn't an item selected
                if (SelectedOutputDetail == null) return false;

                // check if the parent type supports it
                if (SelectedOutputDetail.Parent.Type == "N") return true;
                if (SelectedOutputDetail.Parent.Type == "H") return true;
                if (SelectedOutputDetail.Parent.Type == "Z") return true;

                // nope
                return false;
            }
        }

        // someone is changing the cb that indicates that the quickserver should be added to the xml
        public bool ShowQuickserver
        {
            get
            {
                // if in the users settings the quickserver container is not shown, don't show the check box 
                if (!OutputData.AppSettings.QuickServerVisible) return false;

                // only shown if the output supports it
                return QuickServerEnabled;
            }
            set
            {
                // continue
                if (value == OutputData.AppSettings.QuickServerVisible) return;

                // update
                OutputData.AppSettings.QuickServerVisible= value;

                // refresh the checked state when shown
                if (value) OnPropertyChanged("QuickServerChecked");
                OnPropertyChanged("ShowQuickserver");
            }
        }

        // get setting form database - potentially expensive
        private bool GetQuickServer()
        {
            // if there isn't an item selected
            if (SelectedOutputDetail == null) return false;

            // A new MinilabData is created per call, so each read of QuickServerChecked repeats
            // this lookup.
            IMinilab minilab = new MinilabData();

            // are there options
            if (minilab.HasOption(SelectedOutputDetail.Name,MinilabOption.QuickServer)) return true;

            // nothing works
            return false;
        }

        // someone has clicked the quickserver container check box
        public bool QuickServerChecked
        {
            get
            {
                // The cached field is overwritten on every read, so the setter compares against
                // whatever was last read.
                _quickServerChecked = GetQuickServer();
                return _quickServerChecked;
            }
            set
            {
                // based on what the caller wants
                if (value == _quickServerChecked) return;

                // get minilab connection
                IMinilab minilab = new MinilabData();
                // SelectedOutputDetail must be non-null here, because this path does not check it.
                if (value)
                {
                    // try to set
                    if (minilab.SetOption(SelectedOutputDetail.Name, MinilabOption.QuickServer))
                        _quickServerChecked = true;
                }
                else
                {
                    // try to set
                    if (minilab.RemoveOption(SelectedOutputDetail.Name, MinilabOption.QuickServer))
                        _quickServerChecked = false;
                }

                // no need to do events on all property since only this is changing
                OnPropertyChanged("QuickServerChecked");
            }
        }

        // provides a combination of output options
        public bool OptionsVisible => IccEnabled || IndexEnabled || QuickServerEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
