/*
 * File and folder helpers for print output work. The async wrappers run blocking checks on the
 * thread pool, and reads and folder creation retry after a pause when the file system reports an
 * error. Temporary work goes under an IPSTEMP folder in the user's temp path: GetTempPath returns
 * that root, GetTempFolder makes a new time-stamped subfolder in it, and CheckFreeSpace deletes
 * whatever subfolders it can. Callers must await the async methods to get their results or
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using OMInterfaces;

namespace OMPrintInterfaces {
    public static class FileHelper {
        /// <summary>
        /// The shared subfolder name under the system temp path, used by GetTempPath, GetTempFolder
        /// and CheckFreeSpace.
        /// </summary>
        const string Tempfolder = "IPSTEMP";

        public async static Task<bool> FileExists(string file) {
            // As with File.Exists itself, an invalid or inaccessible path gives false rather than
            // an exception.
            return await Task.Run(() => File.Exists(file));
        }

        public async static Task<bool> DirectoryExistsAsync(string folder, int retry = 4) {
            try {
                return await Task.Run(() => Directory.Exists(folder));
            }
            catch(Exception e) {
                // Retry counts down from 4 and gives up only below zero, so by default there are
                // up to six attempts, 500 ms apart, before false is returned.
                if(retry < 0) {
                    return false;
                }
                await Task.Delay(500);
                return await DirectoryExistsAsync(folder, --retry);
            }
        }

        /// <summary>
        /// Creates the folder (and its parents) if it is missing. An IO error is retried after a
        /// 500 ms pause until retry drops below zero, then thrown.
        /// </summary>
        public static DirectoryInfo DirectoryCreate(string folder, int retry = 0) {
            try {
                return Directory.CreateDirectory(folder);
            }
            catch(IOException) {
                if(retry <= 0) {
                    throw;
                }
                Thread.Sleep(500);
                return DirectoryCreate(folder, --retry);
            }
        }

        /// <summary>
        /// Creates the folder off the calling thread and returns its full path; errors are thrown.
        /// </summary>
        public async static Task<string> DirectoryCreateAsync(string folder) {
            // With a retry of 3, DirectoryCreate makes up to four attempts, sleeping on a pool
            // thread between IO errors. An existing folder is returned as it is.
            var directoryInfo = await Task.Run(() => DirectoryCreate(folder, 3));
            return directoryInfo.FullName;
        }

        /// <summary>
        /// Deletes the subfolders of folder (with their contents) that match the pattern.
        /// </summary>
        public static void ClearFolders(string folder, OrderStatusEnum orderStatus = OrderStatusEnum.Removed, string pattern = "*") {
            if(!Directory.Exists(folder)) {
                return;
            }
            foreach(var directory in Directory.GetDirectories(folder, pattern)) {
                // The recursive delete of one folder can throw, for example on a file in use, and
                // that ends the loop, so later matches stay.
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// Deletes the files of folder that match the pattern.
        /// </summary>
        public static void ClearFiles(string folder, OrderStatusEnum orderStatus, string pattern) {
            if(!Directory.Exists(folder)) {
                return;
            }
            foreach(var file in Directory.GetFiles(folder, pattern)) {
                // As in ClearFolders, the first failed delete ends the loop.
                File.Delete(file);
            }
        }

        /// <summary>
        /// The file name with the first free number added, e.g. "a.pdf" gives "a(1).pdf" when
        /// "a.pdf" exists.
        /// </summary>
        public static string GetUniqueFile(string file) {
            // GetDirectoryName gives null for a root path, and the ?? keeps Path.Combine from
            // getting null.
            var folder = Path.GetDirectoryName(file) ?? "";
            var name = Path.GetFileNameWithoutExtension(file);
            var extension = Path.GetExtension(file);
            var unique = file;
            // The original name is kept if it is free; otherwise numbers start at 1 and rise until
            // no file has the name. Only files are checked, not folders.
            for(var i = 1; File.Exists(unique); i++) {
                unique = Path.Combine(folder, $"{name}({i}){extension}");
            }
            return unique;
        }

        /// <summary>
        /// Frees the space taken by the work folders that earlier runs left in IPSTEMP; a folder
        /// still in use is left.
        /// </summary>
        public async static Task CheckFreeSpace() {
            await Task.Run(() => {
                var tempPath = Path.Combine(Path.GetTempPath(), Tempfolder);
                if(!Directory.Exists(tempPath)) {
                    return;
                }
                // Each folder is deleted on its own, and IO or access errors are ignored, so a
                // folder in use does not stop the others. A failed recursive delete can leave a
                // folder partly emptied.
                foreach(var directory in Directory.GetDirectories(tempPath)) {
                    try {
                        Directory.Delete(directory, true);
                    }
                    catch(IOException) {
                    }
                    catch(UnauthorizedAccessException) {
                    }
                }
            });
        }

        public static string GetTempPath() {
            var tempPath = Path.GetTempPath();
            tempPath = Path.Combine(tempPath, Tempfolder);
            if(!Directory.Exists(tempPath)) {
                // CreateDirectory also succeeds if the folder appears between the check and this
                // call.
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Errors reading the temp path come back in msg with a null result, but errors deleting or
        /// creating the folder are thrown.
        /// </summary>
        public static string GetTempFolder(out string msg) {
            string tempPath;
            try {
                tempPath = Path.GetTempPath();
            }
            catch(Exception e) {
                msg = e.Message;
                return null;
            }
            // The stamp is day of month, 12-hour hour, minutes, seconds and fraction with trailing
            // zeros dropped. For example, 14:05:09.123 on the 3rd gives 03020509123, the same name
            // as 02:05:09.123 that day.
            var dir = new DirectoryInfo(Path.Combine(new DirectoryInfo(tempPath).FullName, Tempfolder, DateTime.Now.ToString("ddhhmmssFFF")));
            // An earlier folder with the same stamp is wiped, so the returned folder starts empty.
            if(dir.Exists) {
                dir.Delete(true);
            }
            dir.Create();
            msg = null;
            return dir.FullName;
        }
        /// <summary>
        /// Reads file multiple attempts
        /// </summary>
        public async static Task<IList<String>> ReadLinesAsync(string path, int retry = 5) {
            // A new list on each attempt, so lines from a failed try are not kept.
            IList<string> lines = new List<string>();
            try {
                using(var sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read))) {
                    // Peek is negative at the end of the stream, so an empty file gives an empty
                    // list.
                    while(sr.Peek() >= 0) {
                        lines.Add(await sr.ReadLineAsync());
                    }
                    sr.Close();
                }
                return lines;
            }
            catch(Exception e) {
                // Any exception is retried. Starting at 5, there are up to seven attempts, one
                // second apart, before the last error is wrapped and thrown.
                if(retry < 0) {
                    throw new Exception("Cannot read order file", e);
                }
                await Task.Delay(1000);
                return await ReadLinesAsync(path, --retry);
            }
        }

        public async static Task<String> ReadFileAsync(String filename, int retry = 5) {
            try {
                using(var fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                    using(TextReader tr = new StreamReader(fs)) {
                        var response = await tr.ReadToEndAsync();
                        tr.Close();
                        return response;
                    }
                }
            }
            catch(IOException e) {
                // Only IO errors are retried, with the same seven attempts as ReadLinesAsync. A
                // missing file raises FileNotFoundException, an IOException, so it is retried too.
                if(retry < 0) {
                    throw new Exception("Cannot read order file io", e);
                }
                await Task.Delay(1000);
                return await ReadFileAsync(filename, --retry);
            }
            catch(Exception e) {
                // Errors that are not IO errors, such as UnauthorizedAccessException, are wrapped
                // and thrown without retrying.
                throw new Exception("Cannot read order file", e);
            }
        }
        /// <summary>
        /// Reads file multiple attempts
        /// </summary>
        public static String ReadFile(String filename, int retry = 5) {
            // The blocking form of ReadFileAsync, with the same retry counts and wrapping.
            try {
                using(var fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                    using(TextReader tr = new StreamReader(fs)) {
                        var response = (tr.ReadToEnd());
                        tr.Close();
                        return response;
                    }
                }
            }
            catch(IOException e) {
                if(retry < 0) {
                    throw new Exception("Cannot read order file io", e);
                }
                // Blocks the calling thread for one second between attempts.
                Thread.Sleep(1000);
                return ReadFile(filename, --retry);
            }
            catch(Exception e) {
                throw new Exception("Cannot read order file", e);
            }
        }
    }
}
