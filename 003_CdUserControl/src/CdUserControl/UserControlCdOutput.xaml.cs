/*
 * A WPF control that collects image files, lets the view data split them into CD or DVD volumes,
 * and writes each volume to an ISO file through a CdWorker, optionally handing each ISO to
 * ImgBurn. btnWrite_Click calls StartFirstWrite, which prepares ImgBurn, subscribes to the
 * worker's events, picks the volume list and resets CurrentVolume. StartNextWrite then writes one
 * volume, and cdWorker_completed advances CurrentVolume and calls StartNextWrite again until the
 * list is used up. Finished ends a run on success, error or a declined prompt: it re-enables
 * input, unsubscribes the worker events and raises progress. Host settings arrive through two-way
 * dependency properties, while the other properties read and write the CdWriteViewData resource.
 */
using CdOutput;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Notify;
using Application = System.Windows.Application;

namespace CdUserControl
{
    /// <summary>
    /// Interaction logic for UserControlCdOutput.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// This is passed to hosts through the progress event. IsBusy is true when a volume starts
        /// writing and false when the run finishes.
        /// </summary>
        public class ProgressArgs : EventArgs
        {
            public bool IsBusy;
            public string Message;
        }
        public delegate void Progress(object sender, ProgressArgs progressArgs);
        public event Progress progress;

        /// <summary>
        /// The view data comes from the control's XAML resources, and most of the UI state lives in
        /// it.
        /// </summary>
        private CdWriteViewData cdWriteViewData;
        /// <summary>
        /// The field is replaced with a new instance at the start of each write that uses ImgBurn.
        /// </summary>
        private ImgBurnSettings imgBurnSettings = null!;
        private CdWorker cdWorker;
        /// <summary>
        /// Each inner list holds the files of one volume. It is taken from the view data's CD or
        /// DVD volumes when a write starts.
        /// </summary>
        private List<List<FileSystemInfo>> VolumesList = null!;
        /// <summary>
        /// This is the zero-based index of the volume being written. It is advanced only by a
        /// successful completion.
        /// </summary>
        private int CurrentVolume;
        /// <summary>
        /// The value is "cd" or "dvd" and is used in the ISO file name and the ImgBurn prompts.
        /// </summary>
        private string mediaString = null!;

        public bool Working() =>  cdWorker.Working;

        // Cancel pending write
        public async Task Cancel() => await cdWorker.Cancel();

        /// <summary>
        /// BindsTwoWayByDefault lets a host binding receive changes made inside the control, such
        /// as UseImgBurn being switched off when the ImgBurn dialog is cancelled.
        /// </summary>
        public static readonly DependencyProperty UseImgBurnProperty =
            DependencyProperty.Register("UseImgBurn", typeof(bool), typeof(UserControl1),
            new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUseImgBurnPropertyChanged));

        private static void OnUseImgBurnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This assigns the value that was just stored, so SetValue sees no change and the
            // callback does not run again.
            var self = d as UserControl1; if (self is null) return;
            self.UseImgBurn = (bool)e.NewValue;
        }
        public bool UseImgBurn
        {
            get { return (bool)this.GetValue(UseImgBurnProperty); }
            set { this.SetValue(UseImgBurnProperty, value); }
        }

        /// <summary>
        /// The path to ImgBurn.exe. It is written back to the host binding when the user locates
        /// the program in StartFirstWrite.
        /// </summary>
        public static readonly DependencyProperty ImgBurnPathProperty =
            DependencyProperty.Register("ImgBurnPath", typeof(string), typeof(UserControl1),
            new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnImgBurnPathPropertyChanged));

        private static void OnImgBurnPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as UserControl1; if (self is null) return;
            self.ImgBurnPath = (string)e.NewValue;
        }
        public string ImgBurnPath
        {
            get { return (string)this.GetValue(ImgBurnPathProperty); }
            set { this.SetValue(ImgBurnPathProperty, value); }
        }
        public string ImagesFolder
        {
            get { return cdWriteViewData.ImagesFolder; }
            set { cdWriteViewData.ImagesFolder = value; }
        }
        public string OutputCdFolder
        {
            get { return (string)this.GetValue(OutputCdFolderProperty); }
            // The setter keeps the dependency property and the view data in step. When called from
            // the change callback, SetValue receives the value already stored, so only the view
            // data is updated.
            set
            {
                if (cdWriteViewData.OutputCdFolder == value) return;

                this.SetValue(OutputCdFolderProperty, value);
                cdWriteViewData.OutputCdFolder = value;
            }
        }
        
        public static readonly DependencyProperty OutputCdFolderProperty =
            DependencyProperty.Register("OutputCdFolder", typeof(string), typeof(UserControl1),
            new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnOutputCdFolderPropertyChanged));

        private static void OnOutputCdFolderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as UserControl1; if (self is null) return;
            self.OutputCdFolder = (string)e.NewValue;
        }

        public string VolumeName
        {
            get { return cdWriteViewData.VolumeName; }
            set { cdWriteViewData.VolumeName = value; }
        }
        public string IsoFileName
        {
            get { return cdWriteViewData.IsoFileName; }
            set { cdWriteViewData.IsoFileName = value; }
        }

        /// <summary>
        /// Every path that ends a run calls this method. The unsubscribes pair with the
        /// subscriptions in StartFirstWrite, so a later run does not attach the handlers twice.
        /// </summary>
        private void Finished(bool success, string message)
        {
            cdWriteViewData.IsInputEnabled = true;
            cdWriteViewData.ProgressVisibility = Visibility.Hidden;
            cdWriteViewData.VolumeText = message;
            cdWorker.progress -= cdWorker_progress;
            cdWorker.completed -= cdWorker_completed;
            OnProgress(false, message);
        }

        private void cdWorker_completed(object sender, CdWorker.ProgressArgs progressArgs)
        {
            // A Percent of 100 means the volume's ISO was written. Any other value ends the whole
            // run as an error.
            if (progressArgs.Percent == 100)
            {
                if (UseImgBurn && File.Exists(imgBurnSettings.ImgBurnFolderExe))
                {
                    //run imgburn
                    if (imgBurnSettings is not null)
                    {
                        try
                        {
                            // The settings receive the new ISO path before their Arguments are
                            // read, so the ImgBurn command line refers to this volume's file.
                            imgBurnSettings.IsoPath = progressArgs.IsoFileName;
                            if (imgBurnSettings.Arguments is not null)

                                Process.Start(imgBurnSettings.ImgBurnFolderExe, imgBurnSettings.Arguments);
                        }
                        catch (InvalidOperationException)
                        {
                            MessageBox.Show("ImgBurn: Invalid operation", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        }
                        catch(Exception)
                        {
                            MessageBox.Show("An error was encountered calling ImgBurn", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        }
                    }
                }

                // Moving to the next volume here is what drives the loop: each completion starts
                // the following write until StartNextWrite finds no volumes left.
                CurrentVolume++;
                StartNextWrite();
            }
            else
            {
                MessageLog.MessageLogInstance.AddMessage("cd fail", progressArgs.Message, true);
                Finished(false, "ERROR " + progressArgs.Message);
            }
        }

        private void cdWorker_progress(object sender, CdWorker.ProgressArgs progressArgs)
        {
            // The UI update is posted to the control's dispatcher, so the view data is changed on
            // the UI thread whichever thread raises the event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                cdWriteViewData.ProgressText = progressArgs.Message;
                var progressValue = progressArgs.Volume * progressArgs.Percent / VolumesList.Count + progressArgs.Percent / VolumesList.Count;
                cdWriteViewData.ProgressValue = progressValue;
            }));

        }

        public UserControl1()
        {
            // The resource lookup must come after InitializeComponent, because the XAML resources
            // are created there.
            InitializeComponent();
            cdWorker = new CdWorker();
            cdWriteViewData = this.Resources["CdWriteViewData"] as CdWriteViewData;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, files are preloaded and the output-folder link is shown only when a host
            // has already supplied an images folder.
            if (!string.IsNullOrEmpty(ImagesFolder))
            {
                LoadFiles(ImagesFolder);
                Link();
            }
        }

        /// <summary>
        /// The method is async void, so btnWrite_Click gets control back as soon as this method
        /// first awaits or returns.
        /// </summary>
        private async void StartFirstWrite()
        {
            //cancel pending write
            if (cdWorker.Working)
            {
                await cdWorker.Cancel();
                return;
            }

            if (UseImgBurn)
            {
                //use imgburn
                imgBurnSettings = new ImgBurnSettings();
                // When the stored path does not point to an existing file, the user is asked to
                // find ImgBurn.exe. Declining turns ImgBurn off for this run and in the bound host
                // value.
                if (!File.Exists(ImgBurnPath))
                {
                    // ask where imgburn is installed
                    var openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Title = "Locate ImgBurn.exe application";
                    var result = openFileDialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        imgBurnSettings.ImgBurnFolderExe = openFileDialog.FileName;
                        ImgBurnPath = imgBurnSettings.ImgBurnFolderExe;
                    }
                    else
                    {
                        UseImgBurn = false; 
                    }
                }
                // ImgBurnPath is copied into the settings here, whether or not the dialog was
                // shown.
                imgBurnSettings.ImgBurnFolderExe = ImgBurnPath;
            }


            // The media type must be passed to the worker before the first CdOutput call.
            cdWorker.SelectedMediaPhysicalType = cdWriteViewData.MediaPhysicalType;
            
            cdWorker.progress += cdWorker_progress;
            cdWorker.completed += cdWorker_completed;

            if (cdWriteViewData.IsDvd)
            {
                VolumesList = cdWriteViewData.DvdVolumes;
            }
            else
            {
                VolumesList = cdWriteViewData.CdVolumes;
            }

            //write cd - pause between volumes
            CurrentVolume = 0;
            // In this control, ToUpper turns this value into "CD" or "DVD" for the prompts.
            mediaString = cdWriteViewData.IsCd ? "cd" : "dvd";

            StartNextWrite();

       
        }

        private void OnProgress(bool isBusy, string message)
        {
            progress?.Invoke(this, new ProgressArgs() { IsBusy = isBusy, Message = message });
        }
       
        private void StartNextWrite()
        {      
            // Input stays disabled across all volumes and is enabled again only in Finished.
            cdWriteViewData.IsInputEnabled = false; //disable write button until done or cancel


            // When CurrentVolume reaches Count, every volume has been written and the run finishes
            // successfully. A null list, or an empty one, finishes at once.
            if (VolumesList is not null && VolumesList.Count > CurrentVolume)
            {

                if (UseImgBurn)
                {
                    // The first prompt asks for a blank disc. Later prompts also ask the user to
                    // wait until ImgBurn has finished with the previous volume.
                    var message = CurrentVolume == 0 ? $"Load a blank {mediaString.ToUpper()} in the CD/DVD drive tray then click OK to continue with write." : $"Please wait for ImgBurn to finish writing. Load a new blank {mediaString.ToUpper()} then click OK to continue with next volume."; 
                    if (System.Windows.MessageBox.Show(message, "Wait", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
                    {
                        Finished(false, "Canceled");          
                        return;
                    }
                }

                OnProgress(true, "Writing");
                cdWriteViewData.VolumeText = $"Processing volume {CurrentVolume + 1}/{VolumesList.Count}";

                // For example, folder C:\out, IsoFileName "photos", DVD media, volume index 0 of 3
                // gives C:\out\photos_dvd1_3.iso.
                var isoFileName = $"{Path.Combine(OutputCdFolder, cdWriteViewData.IsoFileName)}_{mediaString}{(CurrentVolume + 1)}_{VolumesList.Count}.iso";
                var cdVolume = VolumesList[CurrentVolume];

                cdWriteViewData.ProgressVisibility = Visibility.Visible;

               
                    try
                    {
                        // The worker's completed event, not this call, leads to the next volume
                        // through cdWorker_completed.
                        cdWorker.CdOutput(cdVolume, isoFileName, cdWriteViewData.VolumeName, CurrentVolume);
                    }
                    catch(Exception ex)
                    {
                        // An exception here ends the run so input is enabled again and the worker
                        // events are unsubscribed.
                        System.Windows.MessageBox.Show(ex.Message);                        
                        Finished(false, "ERROR " + ex.Message);
                    }           

            }
            else
            {
                Finished(true, "Finished");                
            }

        }

        public bool CheckMapi() => cdWorker.CheckMapi();

        /// <summary>
        /// The panel is cleared and rebuilt, so repeated calls leave only one link. Nothing is
        /// shown until an output folder is set.
        /// </summary>
        private void Link()
        {
            if(string.IsNullOrEmpty(OutputCdFolder))return;
            //  clear controls
            stackPanelMain.Children.Clear();
            
                //  create link to the output folder
            TextBlock tb = new TextBlock() { TextWrapping = TextWrapping.WrapWithOverflow };
            tb.Inlines.Clear();

            var hlink = new Hyperlink(new Run(OutputCdFolder));
            hlink.Click += hlink_Click;
            // The folder is stored on the hyperlink so that hlink_Click can read it back from the
            // event source.
            hlink.CommandParameter = OutputCdFolder;

            tb.Inlines.Add("Click ");
            tb.Inlines.Add(hlink);

            tb.Visibility = Visibility.Visible;
            stackPanelMain.Children.Add(tb);
        }

        private void hlink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e.Source is Hyperlink hyperlink)
            {
                var path = hyperlink.CommandParameter as string;
                // A missing folder and a failure to open it lead to different messages.
                if (Directory.Exists(path))
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(path)) Process.Start(path);
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("This folder cannot be found", "Folder", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("This folder does not exist", "Folder", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void LoadFiles(string path)
        {
            var directoryInfo = new DirectoryInfo(path);
            // Only the top level of the folder is scanned. Hidden, system and directory entries
            // are skipped, so the cast to FileInfo below applies only to files.
            foreach (var file in directoryInfo.GetFileSystemInfos("*.*",SearchOption.TopDirectoryOnly))
            {
                if (file.Attributes.HasFlag(FileAttributes.Hidden) || file.Attributes.HasFlag(FileAttributes.System) || file.Attributes.HasFlag(FileAttributes.Directory)) continue;
                // The extension test ignores case, so ".JPG" and ".Png" are accepted.
                if (file.Extension.ToLower() == ".jpg" || file.Extension.ToLower() == ".jpeg" || file.Extension.ToLower() == ".png")
                {
                    // A name that is already in the list, compared without case, is not added
                    // again, so loading the same folder twice adds no duplicates.
                    if (!cdWriteViewData.Files.Where(p=>p.Name.ToLower()==file.Name.ToLower()).Any())
                        cdWriteViewData.Files!.Add((System.IO.FileInfo)file);
                }
            }

            // UpdateVolumes regroups the files into volumes. A non-empty string it returns is
            // shown as a warning.
            var result = cdWriteViewData.UpdateVolumes();

            if (!string.IsNullOrEmpty(result))
            {

                MessageBox.Show(result, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Existing code")]
        private void btnWrite_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // The button is disabled while StartFirstWrite sets up the run and enabled again once
            // that call returns.
            btnWrite.IsEnabled = false;

            try
            {
                StartFirstWrite();
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "Write error");

            }
            btnWrite.IsEnabled = true;

        }



        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = ImagesFolder;
            var result = fbd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {

                var sPath = fbd.SelectedPath;
                // The folder is saved to the view data before loading, and the files are added to
                // those already listed.
                ImagesFolder = sPath;
                // add files to view.Files
                // reset volume

                LoadFiles(sPath);

            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, so removing files does not change SelectedItems while
            // it is being enumerated.
            var selectedFiles = new List<System.IO.FileInfo>();

            foreach (System.IO.FileInfo item in listBoxFiles.SelectedItems)
            {
                selectedFiles.Add(item);
            }

            foreach (var selectedFile in selectedFiles)
            {
                cdWriteViewData.Files.Remove(selectedFile);
            }


            // The volumes are rebuilt so they match the remaining files.
            cdWriteViewData.UpdateVolumes();



        }

        private void listBoxFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (listBoxFiles.SelectedItems.Count > 0)
                cdWriteViewData.LoadVisibility = Visibility.Visible;
        }

        private void ButtonFolder_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(OutputCdFolder)) fbd.SelectedPath = OutputCdFolder;

            fbd.Description = "Select the folder where the iso files will be placed.";

            var result = fbd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Setting the property also updates the view data and the bound host value, and
                // Link then shows the new folder.
                OutputCdFolder = fbd.SelectedPath;
                  Link();
            }
        }
    }
}
