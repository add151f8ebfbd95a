/*
 * Holds the colour profile settings of one output for binding. Setting MinilabName reads the three
 * values through IccProfileData, or resets them to defaults when the name is empty. Each setter
 * writes to the database before it updates its field, and it raises a notice whether or not the
 * write succeeded.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ImageInterfaces.IccProfiles;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace MainSettings.IccProfiles
{
    /// <summary>
    /// The colour profile settings of one output. Setting MinilabName loads them; each change is
    /// written to the database first and kept only when the write succeeds.
    /// </summary>
    public sealed class IccProfilesViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Each view data instance creates its own data access object and uses it for every read
        /// and write.
        /// </summary>
        private readonly IIccProfileData _iccProfileData = new IccProfileData();
        private string _minilabName;
        private ProfileOption _useProfile;
        private string _profileUri;
        private bool _addProfile;

        public string MinilabName
        {
            get => _minilabName;
            set
            {
                // Setting the same name again does not reload anything from the database.
                if (value == _minilabName) return;
                _minilabName = value;
                // A null or empty name clears the values without a database call.
                if (string.IsNullOrEmpty(value))
                {
                    _useProfile = ProfileOption.None;
                    _profileUri = null;
                    _addProfile = false;
                }
                else
                {
                    // The stored profile option is read back as a number and cast to
                    // ProfileOption; SetUseProfile stores it as a byte.
                    _useProfile = (ProfileOption)_iccProfileData.GetUseProfile(value);
                    _profileUri = _iccProfileData.GetProfileUri(value);
                    _addProfile = _iccProfileData.GetAddProfile(value);
                }
                // All properties are refreshed at once, including IsFile, which depends on
                // UseProfile.
                OnPropertyChanged(null);
            }
        }

        public ProfileOption UseProfile
        {
            get => _useProfile;
            set
            {
                if (value == _useProfile) return;
                // When the write fails, the old value is kept. The notice still fires so that a
                // bound control reads the getter again and returns to the stored value.
                if (_iccProfileData.SetUseProfile(MinilabName, (byte)value))
                    _useProfile = value;
                OnPropertyChanged();
                // IsFile is derived from UseProfile, so it needs its own notice.
                OnPropertyChanged(nameof(IsFile));
            }
        }

        /// <summary>
        /// The profile file, used when UseProfile is File.
        /// </summary>
        public string ProfileUri
        {
            get => _profileUri;
            set
            {
                if (value == _profileUri) return;
                // Uses the same write-first rule: the path is kept only when the database accepts
                // it.
                if (_iccProfileData.SetProfileUri(MinilabName, value))
                    _profileUri = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the profile is embedded in the images sent to the output.
        /// </summary>
        public bool AddProfile
        {
            get => _addProfile;
            set
            {
                if (value == _addProfile) return;
                if (_iccProfileData.SetAddProfile(MinilabName, value))
                    _addProfile = value;
                OnPropertyChanged();
            }
        }

        public bool IsFile => UseProfile == ProfileOption.File;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
