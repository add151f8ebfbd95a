/*
 * Wraps database-copy classes so a database can be backed up, restored, or moved from the 2016a or
 * 2017a layout into the 2020a layout while progress is reported. Each public method stores the
 * caller's progress object in _progress, sets its description, subscribes the progress handler to
 * a new copier and then calls that copier's ConvertDb. The handler writes percent and message into
 * _progress and appends error messages to sbErrors. Most methods then copy sbErrors into msg after
 * the conversion returns.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using Notify;
using OMInterfaces.Progress;
using OMSqlite2016a;
using OMSqlite2017a;
using OMSqlite2020a;

namespace UpgradeData
{
    public class BackupRestoreSql
    {
        /// <summary>
        /// Every operation assigns this before subscribing the handler, because the handler
        /// dereferences it on each progress event.
        /// </summary>
        private OMInterfaces.Progress.ProgressViewData _progress;
        /// <summary>
        /// Holds the messages of progress events that have IsError set; these are read into msg
        /// once ConvertDb returns.
        /// </summary>
        StringBuilder sbErrors = new StringBuilder();

        public (bool success, string msg) Backup2020Sql(string sourceFile, string destFile, OMInterfaces.Progress.ProgressViewData progress, ref string msg)
        {
            _progress = progress;
            _progress.UpgradeDescription = "Backing up data to " + destFile;
            var efBackup = new Sql2SqlCopy();
            // All operations use this handler; GarvarenOm2SqlData_Progress is identical and
            // attached nowhere.
            efBackup.Progress += this.GarvarenOm2Sql2017Data_Progress;
            try
            {
               // Only the final flag differs from the call to the same ConvertDb in
               // Restore2020Sql.
               var ret = efBackup.ConvertDb(sourceFile, destFile, true);
                msg = sbErrors.ToString();
                return ret;
            }
            catch (Exception e)
            {
                MessageLog.MessageLogInstance.AddMessage(e, "Backup sql2020a");
                // On an exception, the ref msg and the returned tuple both carry this fixed text
                // instead of the collected errors.
                msg = "Backup error";
            }
            return (false, msg);
        }
        // backup and restore similar use ConvertDb

        /// <summary>
        /// restore  Sql 2020 database
        /// </summary>
        /// <param name="sourceFile">source path</param>
        /// <param name="destFile">destination path</param>
        /// <param name="progress">progress object</param>
        /// <returns>restore status and messages</returns>
        public (bool success, string msg ) Restore2020Sql(string sourceFile, string destFile, OMInterfaces.Progress.ProgressViewData progress)
        {
            _progress = progress;
            _progress.UpgradeDescription = "Restoring data from " + sourceFile;
            var efRestore = new Sql2SqlCopy();
            efRestore.Progress += this.GarvarenOm2Sql2017Data_Progress;
            // There is no try/catch here, so exceptions from ConvertDb reach the caller, and the
            // tuple is returned as it is, without sbErrors.
            return efRestore.ConvertDb(sourceFile, destFile, false);
        }

        public bool Restore2017To2020Sql(string sourceFile, string destFile, OMInterfaces.Progress.ProgressViewData progress, string fujiPicProTempFolder, ref string msg)
        {
            _progress = progress;
            _progress.UpgradeDescription = "Restoring data from " + sourceFile;
            var efRestore = new Sql2017a2Sql2020aCopy();
            efRestore.Progress += this.GarvarenOm2Sql2017Data_Progress;
            (bool success, string exceptions)ret = efRestore.ConvertDb(sourceFile, destFile, false, fujiPicProTempFolder);
            msg = sbErrors.ToString();
            if (!string.IsNullOrWhiteSpace(ret.exceptions))
            {
                // errors in the data after updating
                System.Windows.MessageBox.Show(ret.exceptions, "Errors", 
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
            // Data errors do not change the result; only the copier's success flag is returned.
            return ret.success;
        }

        public bool Restore2016To2020Sql(string sourceFile, string destFile, OMInterfaces.Progress.ProgressViewData progress, string fujiTempFolder,  string fujiPicProTempFolder, ref string msg)
        {
            _progress = progress;
            _progress.UpgradeDescription = "Restoring data from " + sourceFile;
            var efRestore = new Sql2016a2Sql2020aCopy();
            efRestore.Progress += this.GarvarenOm2Sql2017Data_Progress;
            // Both folder arguments are passed to the copier unchanged.
            var ret = efRestore.ConvertDb(sourceFile, destFile, false, fujiTempFolder, fujiPicProTempFolder);
            msg = sbErrors.ToString();
            return ret;
        }

        public bool Restore2015To2020Sql(string sourceFile, string destFile, OMInterfaces.Progress.ProgressViewData progress, ref string msg)
        {
            // Always throws; this class offers no 2015 conversion.
            throw new System.NotSupportedException();
        }

        private void GarvarenOm2SqlData_Progress(object sender, OMInterfaces.Progress.ProgressEventArgs progressEventArgs)
        {
            _progress.UpgradeProgress = progressEventArgs.Percent;
            _progress.UpgradeMessage = progressEventArgs.Message;
            if (progressEventArgs.IsError)
            {
                sbErrors.AppendLine(progressEventArgs.Message);
            }
        } 
        /// <summary>
        /// Runs once per progress event from the copier it is attached to. Percent and Message
        /// overwrite the previous values, while error messages accumulate.
        /// </summary>
        private void GarvarenOm2Sql2017Data_Progress(object sender, OMInterfaces.Progress.ProgressEventArgs progressEventArgs)
        {
            _progress.UpgradeProgress = progressEventArgs.Percent;
            _progress.UpgradeMessage = progressEventArgs.Message;
            if (progressEventArgs.IsError)
            {
                sbErrors.AppendLine(progressEventArgs.Message);
            }
        }


    }
}
