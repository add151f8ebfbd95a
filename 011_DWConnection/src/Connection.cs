/*
 * Process-wide static settings for the DWorkflow connection and client identity. They are public
 * mutable fields, so a change made by one caller is seen by all.
 */
using System;


namespace DWConnection
{
    public static class Connection
    {
        /// <summary>
        /// Stays null until DwOutput.Connect copies its IP address here.
        /// </summary>
        public static string IpAddress = null;
        public static string PortNumber = "5001";

        public static Int32 BatchNumber = 5;
        public static Int32 ImageNumber = 500;
    }

    public static class Client
    {
        public static int MachineNumber = 200;
        public static int MachineType = 122;

        public static string SwVersion = "1";
        public static Int32 OpNumber = 0;// 0: none 1: Supervisor
        public static string OpName = null;
        public static string DlrNumber = "2012";
        public static string DlrName = "Ralreno";
        public static bool TrashMode = true;
    }
}
