/*
 * Supplies device and channel lists from two sources: a database, reached through FujiFdia, and an
 * FdiaDevice.ini file, read through INIAccess. For the server, GetDevicesServer runs
 * FujiFdia.Devices on a BackgroundWorker, and the completion handler raises serverResult with a
 * ServerSettingsArgs. For the file, the expected layout is a [DeviceList] DeviceCnt=n entry plus
 * sections "1".."n", each holding OutDeviceName, PSizeCnt and numbered channel keys. Only the
 * server path keeps state, namely the current worker.
 */
using iniMgr.INI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Linq;
using System.Windows;

namespace FujiC8Settings
{
    class FujiChannelData
    {
        public delegate void ServerResult(object sender, ServerSettingsArgs serverSettingsArgs);
        public event ServerResult serverResult;

        /// <summary>
        /// Replaced on every GetDevicesServer call, so CancelBw acts only on the latest worker.
        /// </summary>
        BackgroundWorker bw;
        public void CancelBw()
        {
            // CancelAsync only sets a flag; bw_DoWork checks it after the query returns, so a
            // running query is not interrupted.
            if (bw.IsBusy)
                bw.CancelAsync();
        }
        internal void GetDevicesServer(string serverName)
        {

            bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            bw.WorkerSupportsCancellation = true;

            ServerSettingsArgs arg = new ServerSettingsArgs();
            arg.ServerName = serverName;
            bw.RunWorkerAsync(arg);
        }
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in bw_DoWork arrives here as e.Error and is reported as a failed
            // result carrying its message.
            if (e.Error != null)
            {
                if (serverResult != null)
                {
                    var failed = new ServerSettingsArgs();
                    failed.IsOk = false;
                    failed.msg = e.Error.Message;
                    serverResult(this, failed);
                }
                return;
            }
            // A null result means the work was cancelled; no event is raised in that case.
            if (e.Result == null)
            {
                return;
            }
            var result = (ServerSettingsArgs)e.Result;
            if (serverResult != null)
            {
                serverResult(this, result);
            }

        }
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            string msg;
            // The argument object passed to RunWorkerAsync is filled in and returned as the
            // result.
            var serverResult = (ServerSettingsArgs)e.Argument;
            serverResult.devices = FujiFdia.Devices(serverResult.ServerName, out msg);
            if (bw.CancellationPending)
            {
                e.Result = null;
                return;
            }
            // A reachable server that returns no rows gives IsOk false with msg null.
            serverResult.IsOk = serverResult.devices != null && serverResult.devices.Length != 0;
            serverResult.msg = msg;
            e.Result = serverResult;
        }

        internal class ServerSettingsArgs
        {
            internal bool IsOk;
            internal string ServerName;
            internal string msg;
            internal string[] devices;
        }


        internal static Dictionary<string, string> GetChannelsServer(string serverName, string deviceName)
        {
            return FujiFdia.SizeDict(serverName, deviceName);
        }

        internal static string[] GetDevicesFile(string filename)
        {

            // Returns null if DeviceCnt is missing; a non-numeric value makes int.Parse throw.
            string gdc = INIAccess.INIRead(filename, "DeviceList", "DeviceCnt");
            if (gdc == "")
            {
                return null;
            }
            int count = int.Parse(gdc);
            List<string> devices = new List<string>();
            // The loop is inclusive of count: DeviceCnt=2 reads sections "1" and "2".
            for (int i = 1; i < count + 1; i++)
            {
                try
                {
                    string p = INIAccess.INIRead(filename, i.ToString(), "OutDeviceName");
                    devices.Add(p);
                }
                catch (Exception)
                {
                    return null;
                }

            }
            return devices.ToArray();
        }

        /// <summary>
        /// Returns the section name of the first section whose OutDeviceName equals deviceName, or
        /// null. A read that fails skips that section.
        /// </summary>
        static string GetDeviceNumber(string filename, string deviceName)
        {

            string gdc = INIAccess.INIRead(filename, "DeviceList", "DeviceCnt");
            if (gdc == "")
            {
                return null;
            }
            int count = int.Parse(gdc);
            for (int i = 1; i < count + 1; i++)
            {
                try
                {

                    if (INIAccess.INIRead(filename, i.ToString(), "OutDeviceName") == deviceName)
                        return i.ToString();
                }
                catch (Exception)
                {
                    continue;

                }
            }
            return null;
        }
        /// <summary>
        /// Example: if deviceName is found in section "2" with PSizeCnt=2 and keys 1=A and 2=B, the
        /// result maps A to A and B to B. The method returns null when the device or PSizeCnt is
        /// missing.
        /// </summary>
        internal static Dictionary<string, string> GetChannelsFile(string filename, string deviceName)
        {

            var deviceNumber = GetDeviceNumber(filename, deviceName);
            if (string.IsNullOrEmpty(deviceNumber))
            {
                return null;
            }
            string read = INIAccess.INIRead(filename, deviceNumber, "PSizeCnt");
            if (read == "")
            {
                return null;
            }
            int count = int.Parse(read);
            Dictionary<string,string> products=new Dictionary<string,string>();
            for (int i = 1; i < count + 1; i++)
            {
                string p = INIAccess.INIRead(filename, deviceNumber, i.ToString());
                if (p != "")
                {
                    // A repeated channel name makes Add throw ArgumentException.
                    products.Add(p,p);
                }
            }
            return products;

        }
    }
}
