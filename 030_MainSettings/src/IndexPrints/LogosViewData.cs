/*
 * A WPF view model that lists logo images held by the index-print store, adds a logo from a JPEG
 * or PNG file and removes the selected one. The constructor starts the first load, and
 * GetLogosDisplay refills the shared Logos collection from the store and selects its first entry.
 * Adding decodes the chosen file at 100 pixels high, copies its raw pixels into a byte array,
 * hands them to the store and then reloads and selects the returned id. Deleting asks for
 * confirmation, removes the logo from the store and the collection, and clears the selection so
 * the delete command is re-evaluated.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MainSettings.Properties;
using Microsoft.Win32;
using OMInterfaces;
using OMInterfaces.IndexPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Prism.Commands;

namespace MainSettings.IndexPrints
{
    public sealed class LogosViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance binds to the same collection and each reload clears and
        /// refills it for all of them.
        /// </summary>
        public static ObservableCollection<LogoSetting> Logos { get; set; } =
            new ObservableCollection<LogoSetting>();

        private LogoSetting _selectedLogo;

        public ICommand AddLogoCommand { get; set; }
        public ICommand DeleteLogoCommand { get; set; }


        public LogosViewData()
        {
            // The load starts before the commands are assigned, so the SelectedLogo setter can run
            // while DeleteLogoCommand is still null; its null-conditional call covers that case.
            GetLogos = new NotifyTaskCompletion<bool>(GetLogosDisplay());
            AddLogoCommand = new DelegateCommand(OnAdd, CanAdd);
            DeleteLogoCommand = new DelegateCommand(OnDelete, CanDelete);
        }

        private bool CanDelete()
        {
            return SelectedLogo != null;
        }

        private void OnDelete()
        {
            if (SelectedLogo == null) return;
            var msg = @"Remove " + SelectedLogo.Name;
            var title = @"Remove";
            // No is the default button, and any answer other than Yes cancels the removal.
            if (MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) !=
                MessageBoxResult.Yes) return;

            IIndexPrint indexPrintData = new IndexPrintData();
            // The store removes by name, while the collection removes this exact object, so the
            // store is updated first and the on-screen list follows.
            indexPrintData.DeleteLogo(SelectedLogo.Name);
            Logos.Remove(SelectedLogo);
            // Clearing the selection raises CanExecuteChanged, which disables the delete command
            // until another logo is chosen.
            SelectedLogo = null;
        }

        private bool CanAdd()
        {
            return true;
        }

        private async void OnAdd()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"image files|*.jpg;*.jpeg;*.png"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                IIndexPrint indexPrintData = new IndexPrintData();
                byte[] logoBytes;
                try
                {
                    // A missing or undecodable file makes GetBitmapImage return null, and
                    // GetPixels then throws on it, so both cases end in this catch.
                    logoBytes = GetLogoBytes(openFileDialog.FileName);
                }
                catch (Exception)
                {
                    MessageBox.Show(@"There is an error with " + openFileDialog.FileName,
                        @"Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // The store keeps one entry under the fixed name "logo", which a new file replaces,
                // so the list is read again from the store and that entry selected.
                var newId = await indexPrintData.AddLogo(@"logo", openFileDialog.FileName, logoBytes);
                // A null id means the store added nothing, so the list and the selection stay
                // unchanged.
                if (newId != null)
                {
                    await GetLogosDisplay();
                    SelectedLogo = Logos.FirstOrDefault(p => p.Id == newId.Value);
                }
            }
        }

        private static byte[] GetLogoBytes(string imageFileName)
        {
            // Only the height is fixed, so the decoder scales the width to keep the aspect ratio.
            var image = GetBitmapImage(imageFileName, 100);
            var data = GetPixels(image, out var stride);
            return data;
        }

        private static byte[] GetPixels(BitmapSource image, out int stride)
        {
            // Example: a 24-bit format gives (24+7)/8 = 3 bytes per pixel, so a 150-pixel-wide row
            // has a stride of 450 and a 100-pixel-high image needs a 45000-byte buffer.
            var byteStride = (image.Format.BitsPerPixel + 7) / 8;
            stride = image.PixelWidth * byteStride;
            var bytesPerPixel = image.Format.BitsPerPixel / 8;
            var bytes = new byte[image.PixelHeight * image.PixelWidth * bytesPerPixel];
            image.CopyPixels(bytes, stride, 0);
            return bytes;
        }


        private static BitmapSource GetBitmapImage(string imageFileName, int decodeHeight)
        {
            // Returns null instead of throwing, so callers must handle a missing image.
            if (string.IsNullOrWhiteSpace(imageFileName)) return null;
            if (!File.Exists(imageFileName)) return null;

            try
            {
                var bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                // Decode settings must be set between BeginInit and EndInit to take effect.
                bmpImage.DecodePixelHeight = decodeHeight;
                bmpImage.UriSource = new Uri(imageFileName);
                bmpImage.EndInit();
                return bmpImage;
            }
            catch (Exception)
            {
                return null;
            }
        }


        private bool _isChanged;

        private bool IsChanged
        {
            get => _isChanged;
            set
            {
                _isChanged = value;
                ((DelegateCommand)AddLogoCommand).RaiseCanExecuteChanged();
            }
        }

        private NotifyTaskCompletion<bool> GetLogos { get; set; }

        private async Task<bool> GetLogosDisplay()
        {
            IIndexPrint indexPrintData = new IndexPrintData();
            var logoSettingsList = await indexPrintData.GetLogos();
            // When the store returns nothing, the list ends up empty and the earlier selection is
            // left as it was.
            Logos.Clear();
            if (!logoSettingsList.Any()) return true;
            foreach (var item in logoSettingsList)
            {
                Logos.Add(item);
            }

            // Selecting the first entry also raises the change notification and updates the delete
            // command.
            SelectedLogo = logoSettingsList.First();

            return true;
        }

        private void AddNew()
        {
            Logos.Add(new LogoSetting
            {
                FileName = @"",
                Id = Guid.Empty,
                Name = @"add new..."
            });
        }


        public LogoSetting SelectedLogo
        {
            get => _selectedLogo;
            set
            {
                // Reassigning an equal value returns early, so no notification or command refresh
                // fires.
                if (Equals(value, _selectedLogo)) return;
                _selectedLogo = value;
                OnPropertyChanged();
                ((DelegateCommand)DeleteLogoCommand)?.RaiseCanExecuteChanged();
            }
        }

        public BitmapSource Image { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
