/*
 * Lets the user pick which output types are enabled, each stored as one character of a minilab
 * type string. The current string comes from the MinilabSetupViewData in the window's resources,
 * which is fetched on Loaded. On close, each check box is taken in a fixed order and adds its code
 * to a new string, while messages are built for the codes added and removed. The ignore option
 * instead writes to the store at once. The new string replaces the old one, and DialogResult
 * becomes true, only when the two strings hold different sets of codes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MainSettings.DataContextData;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace MainSettings.MinilabType
{

    /// <summary>
    /// Interaction logic for WindowMinilabType.xaml
    /// </summary>
    public partial class WindowMinilabType
    {

        private MinilabSetupViewData _minilabSetupViewData;

        public WindowMinilabType()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads through to the view data, so it throws if used before Window_Loaded has run.
        /// </summary>
        public string MiniLabType
        {
            get { return _minilabSetupViewData.MiniLabType; }
        }

        public bool OutputsChanged;


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _minilabSetupViewData = Resources["outputs"] as MinilabSetupViewData;
        }

        /// <summary>
        /// Example: with a current type of "FZ", passing "N" appends "N" to newMinilabType and
        /// returns "+" followed by its description and a line break. Passing "F" returns null,
        /// which StringBuilder.Append ignores.
        /// </summary>
        private string AddMinilab(string ml, ref string newMinilabType)
        {
            if (!MiniLabType.Contains(ml))
            {
                newMinilabType += ml;
                return "+" + MinilabInterfaces.MinilabDescription(Convert.ToChar(ml)) + Environment.NewLine;
            }
            return null;
        }

        /// <summary>
        /// The mirror of AddMinilab: reports, with a "-" prefix, a code that is in the current type
        /// but is no longer checked.
        /// </summary>
        private string RemoveMinilab(string ml, ref string oldMinilabType)
        {
            if (MiniLabType.Contains(ml))
            {
                oldMinilabType += ml;
                return "-" + MinilabInterfaces.MinilabDescription(Convert.ToChar(ml)) + Environment.NewLine;
            }
            return null;
        }



        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // newMinilabString collects the code of every checked box, while the two builders
            // collect only differences from the current type.
            var newMinilabType = "";
            string newMinilabString = "";
            var addMinilab = new StringBuilder();
            var removeMinilab = new StringBuilder();

            // PdfPress is handled before Hot Folder, so forcing HotFolderChecked on when "B" is
            // newly added makes the "Z" check below add Hot Folder as well. If "B" was already
            // present, Hot Folder is left as the user set it.
            if (_minilabSetupViewData.PdfPressChecked)
            {
                newMinilabString += "B";
                string s = AddMinilab("B", ref newMinilabType);
                if (!String.IsNullOrEmpty(s))
                {
                    addMinilab.Append(s);
                    addMinilab.AppendLine(" PdfPress is dependent on Hot Folder which must be enabled");
                    _minilabSetupViewData.HotFolderChecked = true;
                }
            }
            else
                removeMinilab.Append(RemoveMinilab("B", ref newMinilabType));

            if (_minilabSetupViewData.FujiC8Checked)
            {
                newMinilabString += "F";
                addMinilab.Append(AddMinilab("F", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("F", ref newMinilabType));

            if (_minilabSetupViewData.FujiPicChecked)
            {
                newMinilabString += "P";
                addMinilab.Append(AddMinilab("P", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("P", ref newMinilabType));

            if (_minilabSetupViewData.FujiPicProChecked)
            {
                newMinilabString += "R";
                addMinilab.Append(AddMinilab("R", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("R", ref newMinilabType));

            if (_minilabSetupViewData.FujiJobChecked)
            {
                newMinilabString += "J";
                addMinilab.Append(AddMinilab("J", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("J", ref newMinilabType));

            if (_minilabSetupViewData.NoritsuChecked)
            {
                newMinilabString += "N";
                addMinilab.Append(AddMinilab("N", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("N", ref newMinilabType));



            if (_minilabSetupViewData.HotFolderChecked)
            {
                newMinilabString += "Z";
                addMinilab.Append(AddMinilab("Z", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("Z", ref newMinilabType));

            if (_minilabSetupViewData.PdfChecked)
            {
                newMinilabString += "A";
                addMinilab.Append(AddMinilab("A", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("A", ref newMinilabType));

            if (_minilabSetupViewData.AgfaChecked)
            {
                newMinilabString += "D";
                addMinilab.Append(AddMinilab("D", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("D", ref newMinilabType));


            if (_minilabSetupViewData.WinPrinterChecked)
            {
                newMinilabString += "W";
                addMinilab.Append(AddMinilab("W", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("W", ref newMinilabType));

            if (_minilabSetupViewData.ZbeChecked)
            {
                newMinilabString += "C";
                addMinilab.Append(AddMinilab("C", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("C", ref newMinilabType));

            if (_minilabSetupViewData.FrontlineChecked)
            {
                newMinilabString += "L";
                addMinilab.Append(AddMinilab("L", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("L", ref newMinilabType));

            if (_minilabSetupViewData.WalletChecked)
            {
                newMinilabString += "T";
                addMinilab.Append(AddMinilab("T", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("T", ref newMinilabType));

            if (_minilabSetupViewData.NoritsuHfChecked)
            {
                newMinilabString += "H";
                addMinilab.Append(AddMinilab("H", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("H", ref newMinilabType));

            if (_minilabSetupViewData.Dp2Checked)
            {
                newMinilabString += "2";
                addMinilab.Append(AddMinilab("2", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("2", ref newMinilabType));

            if (_minilabSetupViewData.EpsonDpofChecked)
            {
                newMinilabString += "S";
                addMinilab.Append(AddMinilab("S", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("S", ref newMinilabType));

            if (_minilabSetupViewData.ImageflowChecked)
            {
                newMinilabString += "M";
                addMinilab.Append(AddMinilab("M", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("M", ref newMinilabType));

            if (_minilabSetupViewData.RoesChecked)
            {
                newMinilabString += "O";
                addMinilab.Append(AddMinilab("O", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("O", ref newMinilabType));

            if (_minilabSetupViewData.DarkroomProChecked)
            {
                newMinilabString += "1";
                addMinilab.Append(AddMinilab("1", ref newMinilabType));
            }
            else
                removeMinilab.Append(RemoveMinilab("1", ref newMinilabType));

            //ignore

            IMinilab md = new MinilabData();
            // The ignore option is not compared with the current type. An "IGNORE" minilab with
            // type "I" is added when none exists, or minilabs of type "I" are deleted, straight
            // away and even when the dialog result ends up false.
            if (_minilabSetupViewData.IgnoreChecked)
            {
                newMinilabString += "I";
                if (md.CountMinilabType("I") == 0)
                {
                    md.AddMinilab("IGNORE", "I", "");
                }
            }
            else
            {
                md.DeleteMinilabType("I");
            }


            addMinilab.AppendLine("This can be changed later.");

            if (addMinilab.Length > 0)
            {
                addMinilab.AppendLine(" Will be added");
                addMinilab.AppendLine(" If you are adding an output you will then need to select the settings tab to add the device name and output settings.");
                addMinilab.AppendLine();
            }
            if (removeMinilab.Length > 0)
            {
                removeMinilab.AppendLine(" Will be removed");
                removeMinilab.AppendLine();
            }
            // Example: a current "FZ" and a new "ZF" hold the same codes, so nothing is stored and
            // DialogResult is false. A new "ZFN" differs and is stored.
            if ( SelectType(newMinilabString))
            {
                
                _minilabSetupViewData.MiniLabType = newMinilabString;
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
            Close();
        }

        

        /// <summary>
        /// Returns true when either string holds a code the other lacks; order and repeats make no
        /// difference.
        /// </summary>
        private bool SelectType(string type)
        {
            foreach(char ml in type)
            {
                if (!MiniLabType.Contains(ml.ToString()))
                {
                    return true;
                }
            }
            foreach (char ml in MiniLabType)
            {
                if (!type.Contains(ml.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Closes with a false result and leaves the view data's type as it was.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
