/*
 * Turns a string of output type letters into twenty bound ticks and back into change notices. The
 * constructor seeds the string from OutDataMvm.MinilabTypes, and the MiniLabType setter decodes it
 * into every tick at once. Each tick setter changes only its own field and raises a notice for
 * that one property, so the letter string is not rebuilt from the ticks here.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OutputData;

namespace MainSettings.DataContextData
{
    /// <summary>
    /// View data of the output type window: one tick per output type. The ticks start from the
    /// letters in MiniLabType (the program's chosen types) and change only the ticks; the window
    /// compares them with MiniLabType on OK and then sets MiniLabType to the new letters.
    /// </summary>
    public sealed class MinilabSetupViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Never null after the constructor, because the setter turns null into an empty string, so
        /// Has can call IndexOf without a check.
        /// </summary>
        private string _miniLabType;
        private bool _pdfPressChecked, _fujiC8Checked, _fujiPicChecked, _fujiPicProChecked, _fujiJobChecked;
        private bool _noritsuChecked, _hotFolderChecked, _pdfChecked, _agfaChecked, _winPrinterChecked;
        private bool _zbeChecked, _frontlineChecked, _walletChecked, _noritsuHfChecked, _dp2Checked;
        private bool _epsonDpofChecked, _imageflowChecked, _roesChecked, _darkroomProChecked, _ignoreChecked;

        public MinilabSetupViewData()
        {
            MiniLabType = OutDataMvm.MinilabTypes;
        }

        /// <summary>
        /// One letter per chosen output type. Setting it sets every tick from the letters.
        /// </summary>
        public string MiniLabType
        {
            get => _miniLabType;
            set
            {
                // With an empty string, every Has call is false and all twenty ticks end up
                // cleared.
                _miniLabType = value ?? string.Empty;
                // The fields are written directly rather than through the tick setters, so no
                // per-tick notices fire; the single null-named notice below covers all of them.
                // For example, "2S" sets Dp2Checked and EpsonDpofChecked and clears the other
                // eighteen.
                _pdfPressChecked = Has('B');
                _fujiC8Checked = Has('F');
                _fujiPicChecked = Has('P');
                _fujiPicProChecked = Has('R');
                _fujiJobChecked = Has('J');
                _noritsuChecked = Has('N');
                _hotFolderChecked = Has('Z');
                _pdfChecked = Has('A');
                _agfaChecked = Has('D');
                _winPrinterChecked = Has('W');
                _zbeChecked = Has('C');
                _frontlineChecked = Has('L');
                _walletChecked = Has('T');
                _noritsuHfChecked = Has('H');
                _dp2Checked = Has('2');
                _epsonDpofChecked = Has('S');
                _imageflowChecked = Has('M');
                _roesChecked = Has('O');
                _darkroomProChecked = Has('1');
                _ignoreChecked = Has('I');
                // Every tick may have changed.
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// The match is case-sensitive and position does not matter: 'n' does not tick
        /// NoritsuChecked, and a letter that appears twice counts the same as once.
        /// </summary>
        private bool Has(char letter)
        {
            return _miniLabType.IndexOf(letter) >= 0;
        }

        public bool PdfPressChecked { get => _pdfPressChecked; set => Set(ref _pdfPressChecked, value); }
        public bool FujiC8Checked { get => _fujiC8Checked; set => Set(ref _fujiC8Checked, value); }
        public bool FujiPicChecked { get => _fujiPicChecked; set => Set(ref _fujiPicChecked, value); }
        public bool FujiPicProChecked { get => _fujiPicProChecked; set => Set(ref _fujiPicProChecked, value); }
        public bool FujiJobChecked { get => _fujiJobChecked; set => Set(ref _fujiJobChecked, value); }
        public bool NoritsuChecked { get => _noritsuChecked; set => Set(ref _noritsuChecked, value); }
        public bool HotFolderChecked { get => _hotFolderChecked; set => Set(ref _hotFolderChecked, value); }
        public bool PdfChecked { get => _pdfChecked; set => Set(ref _pdfChecked, value); }
        public bool AgfaChecked { get => _agfaChecked; set => Set(ref _agfaChecked, value); }
        public bool WinPrinterChecked { get => _winPrinterChecked; set => Set(ref _winPrinterChecked, value); }
        public bool ZbeChecked { get => _zbeChecked; set => Set(ref _zbeChecked, value); }
        public bool FrontlineChecked { get => _frontlineChecked; set => Set(ref _frontlineChecked, value); }
        public bool WalletChecked { get => _walletChecked; set => Set(ref _walletChecked, value); }
        public bool NoritsuHfChecked { get => _noritsuHfChecked; set => Set(ref _noritsuHfChecked, value); }
        public bool Dp2Checked { get => _dp2Checked; set => Set(ref _dp2Checked, value); }
        public bool EpsonDpofChecked { get => _epsonDpofChecked; set => Set(ref _epsonDpofChecked, value); }
        public bool ImageflowChecked { get => _imageflowChecked; set => Set(ref _imageflowChecked, value); }
        public bool RoesChecked { get => _roesChecked; set => Set(ref _roesChecked, value); }
        public bool DarkroomProChecked { get => _darkroomProChecked; set => Set(ref _darkroomProChecked, value); }
        public bool IgnoreChecked { get => _ignoreChecked; set => Set(ref _ignoreChecked, value); }

        /// <summary>
        /// Writing the value a tick already has raises no notice. CallerMemberName fills in the
        /// tick property's name, so every property above notifies under its own name.
        /// </summary>
        private void Set(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null name tells bindings that every property may have changed, which is what the
        /// MiniLabType setter relies on.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
