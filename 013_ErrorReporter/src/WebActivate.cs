/*
 * Sends activation, deactivation, reset and error reports to a web service as JSON POSTs, and
 * keeps local error state for the desktop app. Each ActivateOmApi call creates its own HttpClient,
 * adds the ApiKey header, posts to a path under the primary URL and turns failures into null or
 * false instead of throwing. Activation is the only call that retries, on the alternate URL.
 * Errors is a static hub: it holds the user, lab, version and Guid that every web error report
 * carries, and queues ErrorItems per Guid until ReportError(Guid) shows and removes them.
 * GetWinVer builds the OS version string sent with activation, and Logger is a separate static
 * holder for the same kind of identity values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ErrorReporter
{
    public class WebActivate
    {
        public WebActivate()
        {
        }


    }

    public class ActivateOmApi
    {
        private const string ApiKey = "YOUR_API_KEY";

        private string url = "https://register.activation.example/api/OrderMgr";
        private string urlAlt = "https://activation.example/OMRegister/api/OrderMgr" ;

        public ActivateOmApi()
        {
            // ServicePointManager.SecurityProtocol is process-wide, so constructing any instance
            // changes the protocols for every later HTTP connection in the process, including ones
            // made by other code.
            System.Net.ServicePointManager.SecurityProtocol =  SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns null when both endpoints fail, return a non-success status or return an empty
        /// body, so callers must null-check before reading the result. InstallLoc is filled from
        /// the version argument as it stands.
        /// </summary>
        public async Task<AlertEventArgs> Activate(string userName, string labName, string key, Guid guid, string version, byte option, DateTime expiry, string outputs, bool reset)
        {
            var path = version;
            // For example, major 10, minor 0, build 19045 and service pack 0 on a 64-bit OS give
            // "10.0.19045.0(64)".
            var winVer = GetWinVer.WinVer();

            var activationrequest = new ActivationRequestLabUserData()
            {
                UserName = userName,
                Key = key,
                Guid = guid,
                Version = version,
                Option = option,
                LabName = labName,
                Expiry = expiry,
                Outputs = outputs,
                InstallLoc = path,
                WinVer = winVer,
                Reset = reset
            };

            // Exceptions from the whole request chain become null, the same result as a failed
            // call.
            try
            {
                var alertEventArgs = await ActivateApi(activationrequest);

                return alertEventArgs;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Returns the server's bool only on a success status. A non-success status and an
        /// exception also give false, so false does not distinguish "server refused" from "server
        /// unreachable".
        /// </summary>
        public async Task<bool> DeActivate(string userName, Guid guid)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
                var pUrl = url + "/DeActivate/";
                using (var content = GetDeactivateParsContent(userName, guid))
                {
                    try
                    {
                        var response = await client.PostAsync(pUrl, content);

                        if (response.IsSuccessStatusCode)
                        {
                            // ReadAsAsync from System.Net.Http.Formatting deserializes the body as
                            // a JSON boolean.
                            var responseReturn = await response.Content.ReadAsAsync<bool>();
                            response.Dispose();
                            return responseReturn;
                        }
                    }
                    catch (Exception)
                    {
                        // want to be silent if it fails. This will be called during software removal. 
                        return false;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the "Version" value from a LocalMachine key chosen by OS bitness. Any exception
        /// gives an empty string, including a key that exists without a "Version" value, where
        /// GetValue returns null and ToString throws.
        /// </summary>
        public static string GetAppVersion()
        {
            try
            {
                if (!Environment.Is64BitOperatingSystem)
                    return GetRegistryAppVersion("SOFTWARE\\WOW6432Node\\velmeLor\\GARVAREN Order Manager");

                return GetRegistryAppVersion("SOFTWARE\\velmeLor\\GARVAREN Order Manager");
            }
            catch (Exception)
            {
                return "";
            }
        }
        private static string GetRegistryAppVersion(string regLocation)
        {
            var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regLocation);

            if (regKey != null)
                return regKey.GetValue("Version").ToString();

            // When the key is absent the file version of the executing assembly is used instead,
            // so a result is still returned without registry data.
            return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Falls back to the alternate URL only on a null result, which means an exception, a
        /// non-success status or a null body. A reply with Success false is not null and is
        /// returned without trying the alternate.
        /// </summary>
        private async Task<AlertEventArgs> ActivateApi(ActivationRequestLabUserData activationrequest)
        {
            var args = await ActivateApi(activationrequest, url);
            if (args == null) args = await ActivateApi(activationrequest, urlAlt);
            return args;
        }

        private async Task<AlertEventArgs> ActivateApi(ActivationRequestLabUserData activationrequest, string url1)
        {
            // The content is disposed after each attempt, so each endpoint gets a freshly
            // serialized body while the same request object is reused.
            using (HttpContent content = new ObjectContent<ActivationRequestLabUserData>(activationrequest, new System.Net.Http.Formatting.JsonMediaTypeFormatter()))
            {
                return await ActivateApi(url1 + "/PostActivate/", content);
            }
        }
        private async Task<AlertEventArgs> ActivateApi(string newUrl, HttpContent content)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
                try
                {
                    var response = await client.PostAsync(newUrl, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseReturn = await response.Content.ReadAsAsync<ActivationOptions>();
                        if (responseReturn == null) return null;

                        // Activated and Success both come from the server's Success flag. The
                        // response's Alert value is not carried over.
                        return new AlertEventArgs()
                        {
                            Activated = responseReturn.Success,
                            Expiry = responseReturn.Expiry,
                            Message = responseReturn.Msg,
                            Type = responseReturn.Option,
                            Success = responseReturn.Success,
                            LicensedUsed = responseReturn.LicensesUsed
                        };
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Reached when the status code is not a success.
            return null;
        }


        /////***************************************
        /////
        ///// Helper Methods
        /////
        /////***************************************

        private static HttpContent GetDeactivateParsContent(string userName, Guid guid)
        {
            // The lowercase property names are what the JSON formatter writes, so they must match
            // what the service expects.
            var pars = new DeactivatePars()
            {
                userName = userName,
                guid = guid
            };
            return new ObjectContent<DeactivatePars>(pars, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
        }


        /// <summary>
        /// Posts the same user/Guid body as DeActivate, but to the reset path. Only the primary URL
        /// is used, and every failure gives false.
        /// </summary>
        public async Task<bool> ResetAll(string userName, Guid guid)
        {
            var content = GetDeactivateParsContent(userName, guid);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
                var pUrl = url + "/PostReset/";
                try
                {
                    var response = await client.PostAsync(pUrl, content);

                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<bool>();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return false;
            }
        }


        /// <summary>
        /// Fire-and-forget report: the result is awaited but discarded, and nothing is thrown back,
        /// so callers cannot tell whether it arrived.
        /// </summary>
        public async Task ReportError2WebAsync(string userName, string labName, string version, Guid guid, string errorType, string error)
        {
            var errorPars = new ErrorPar()
            {
                userName = userName,
                labName = labName,
                version = version,
                guid = guid,
                errorType = errorType,
                error = error
            };

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("ApiKey", ApiKey);
                using (HttpContent content = new ObjectContent<ErrorPar>(errorPars, new System.Net.Http.Formatting.JsonMediaTypeFormatter()))
                {
                    var pUrl = url + "/PostError/";
                    try
                    {
                        var response = await client.PostAsync(pUrl, content);

                        if (response.IsSuccessStatusCode)
                        {
                            // Reads the body only to drain it. The returned bool is ignored.
                            await response.Content.ReadAsAsync<bool>();
                        }

                        return;
                    }
                    catch (Exception)
                    {
                        // want to be silent if it fails. If an error occurs we will try to record that error as well. Don't want a loop...
                        return;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Wire shape for PostError. The lowercase property names become the JSON field names.
    /// </summary>
    public class ErrorPar
    {
        public string userName { get; set; }
        public string labName { get; set; }
        public Guid guid { get; set; }
        public string version { get; set; }
        public string errorType { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Transfer object for Activation Information to Web
    /// </summary>
    public class ActivationRequestLabUserData
    {
        public string WinVer { get; set; }
        public string UserName { get; set; }
        public string LabName { get; set;  }
        public string Key { get; set; }
        public Guid Guid { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Activate puts the version string here, not a file path.
        /// </summary>
        public string InstallLoc { get; set; }
        public byte Option { get; set; }
        public DateTime Expiry { get; set; }
        public string Outputs { get; set; }
        public bool Reset { get; set; }
    }

    /// <summary>
    /// Reply shape read by ActivateApi. Option is deserialized into the Option enum, where 0 is
    /// Standard and 1 is Pro.
    /// </summary>
    public class ActivationOptions
    {
        public string Alert { get; set; }
        public bool Success { get; set; }
        public Option Option { get; set; }
        /// <summary>
        /// Nullable, so a reply without an expiry passes through to AlertEventArgs as null.
        /// </summary>
        public DateTime? Expiry { get; set; }
        public bool LicensesUsed { get; set; }
        public string Msg { get; set; }
    }

    public class DeactivatePars
    {
        public string userName { get; set; }
        public Guid guid { get; set; }
    }
    
    /// <summary>
    /// Result handed back from Activate. When built by ActivateApi, Success and Activated always
    /// hold the same value.
    /// </summary>
    public class AlertEventArgs : EventArgs
    {
        public bool Success;
        public bool Activated;
        public Option Type;
        public DateTime? Expiry;
        public string Message;
        public bool LicensedUsed;
    }
    #region Error Reporting

    /// <summary>
    /// One queued error, grouped by Id so every error for one operation can be shown together.
    /// </summary>
    public class ErrorItem
    {
        public Guid Id;
        public string Errortype;
        public string Message;
    }

    /// <summary>
    /// The static identity properties are read inside the background task of ReportError2Web, so
    /// they use the values current when that task runs, not when the report was requested.
    /// </summary>
    public static class Errors
    {
        public static Guid MyGuid { get; set; }

        public static string UserName { get; set; } = String.Empty;
        public static string LabName { get; set; } = string.Empty;
        public static string FileVersion { get; set; } = string.Empty;

        /// <summary>
        /// Shared by every caller. Entries are added by ReportError(type, message, id) and removed
        /// only by ReportError(Guid).
        /// </summary>
        private static readonly List<ErrorItem> ErrorItems = new List<ErrorItem>();
        /// <summary>
        /// Gates only the FileError overloads. Direct ReportError2Web calls ignore it.
        /// </summary>
        public static bool ReportErrors = true;

        public static void ReportError(string errortype, string message)
        {
        }

        public static void ReportError(string errortype, string message, Guid id)
        {
            ErrorItems.Add(new ErrorItem()
            {
                Id = id,
                Errortype = errortype,
                Message = message
            });
        }

        /// <summary>
        /// ToList copies the matches first, so removing from ErrorItems inside the loop does not
        /// alter the sequence being iterated. For example, two items with Id A produce one box with
        /// two "type: message" lines, both are removed, and false is returned; a second call for A
        /// then returns true.
        /// </summary>
        public static bool ReportError(Guid id)
        {
            var result = ErrorItems.Where(p => p.Id == id).ToList();

            if (result.Any())
            {
                var messages = new StringBuilder();
                foreach (var errorItem in result)
                {
                    messages.AppendLine($"{errorItem.Errortype}: {errorItem.Message}");
                    ErrorItems.Remove(errorItem);
                }

                MessageBox.Show(messages.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends "message: error", so message "Save failed" with error "disk full" is sent as "Save
        /// failed: disk full". Unlike the two-argument overload, a null error is not checked here.
        /// </summary>
        public static void FileError(string errortype, string error, string message, bool report2Web = true)
        {
            if (ReportErrors && report2Web)
            {
                ReportError2Web(errortype, message + ": " + error);
            }
        }

        /// <summary>
        /// A null error is skipped and nothing is sent.
        /// </summary>
        public static void FileError(string errortype, string error)
        {
            if (ReportErrors && error != null)
            {
                ReportError2Web(errortype, error);
            }
        }

        /// <summary>
        /// Formatting with "{0}" calls the exception's ToString, so the report includes its type,
        /// message and stack trace.
        /// </summary>
        public static void ReportError2Web(string errortype, Exception e)
        {
            ReportError2Web(errortype, String.Format("{0}", e));
        }

        /// <summary>
        /// Not awaited: the report runs on the thread pool and the caller continues at once. Any
        /// failure is absorbed inside ReportError2WebAsync.
        /// </summary>
        public static void ReportError2Web(string errortype, string message)
        {
            Task.Run(async () =>
            {
                var cust = new ActivateOmApi();
                await cust.ReportError2WebAsync(UserName, LabName, FileVersion, MyGuid, errortype, message);
            });
        }
    }
    #endregion


    #region Get Windows version
    public class GetWinVer
    {
        #region Activate Version Info

        /// <summary>
        /// The field order and sizes must follow the native OS version structure. With the Unicode
        /// CharSet on the import, CSDVersion is marshalled as 128 wide characters.
        /// </summary>
        internal struct OSVERSIONINFOEX
        {
            // The OSVersionInfoSize field must be set to Marshal.SizeOf(typeof(OSVERSIONINFOEX))
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;
            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal short SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        /// <summary>
        /// RtlGetVersion reports the actual OS version, whereas Environment.OSVersion can be
        /// affected by the application's compatibility manifest.
        /// </summary>
        [System.Security.SecurityCritical]
        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);
        #endregion

        public static string WinVer()
        {
            var is64Bit = "(32)";
            if (Environment.Is64BitOperatingSystem)
                is64Bit = "(64)";

            string result;

            var oSVersionInfo = new OSVERSIONINFOEX();

            oSVersionInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // A return of 0 is STATUS_SUCCESS. Any other status falls through to the
            // Environment.OSVersion fallback.
            if (RtlGetVersion(ref oSVersionInfo) == 0)
            {
                result = $"{oSVersionInfo.MajorVersion}.{oSVersionInfo.MinorVersion}.{oSVersionInfo.BuildNumber}.{oSVersionInfo.ServicePackMajor}{is64Bit}";
                return result;
            }

            // In the fallback the fourth part is Revision rather than the service-pack major, so
            // the two paths can give different fourth numbers on the same machine.
            result = $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}.{Environment.OSVersion.Version.Build}.{Environment.OSVersion.Version.Revision}{is64Bit}" ;
            return result;
        }
    }
    #endregion

    #region Logger
    /// <summary>
    /// Static holder for identity values. SetValues assigns all five at once, so partial updates go
    /// through the individual setters.
    /// </summary>
    public class Logger
    {
        public static Guid Id { get; set; }
        public static string UserName { get; set; }
        public static string LabName { get; set; }
        public static string FileVersion { get; set; }
        public static string WinVersion { get; set; }

        public static void SetValues(Guid id, string userName, string labName, string fileVersion, string winVersion)
        {
            Id = id; 
            UserName = userName;
            LabName = labName;
            FileVersion = fileVersion;
            WinVersion = winVersion;
        }
    }

    #endregion

    #region Activation Options
    /// <summary>
    /// Backed by int with Standard = 0 and Pro = 1. These numbers are what the activation reply
    /// carries, so reordering the members changes the meaning of existing replies.
    /// </summary>
    public enum Option : int
    {
        Standard,
        Pro
    }
    #endregion

}
