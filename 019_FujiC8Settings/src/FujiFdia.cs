/*
 * Queries the FDIA_DB database over ODBC with the SQL Server driver, both for the devices in
 * service and for the size names of one device. Each query opens its own connection inside a using
 * block and fills a DataSet through an adapter. Devices flattens the device rows into a name
 * array, or returns null with a message in msg. SizeDict maps each size name to itself, and any
 * error there is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Windows;

namespace FujiC8Settings
{
    public class FujiFdia
    {
        public static string[] Devices(string server, out string msg)
        {
            var s = new List<string>();
            var devices = DeviceList(server, out msg);
            if (devices == null)
                return null;
            foreach (DataRowView row in devices)
            {
                // A DBNull DeviceName makes this cast throw; on the background path that exception
                // becomes e.Error.
                var device = (string)row["DeviceName"];
                s.Add(device);
            }
            return s.ToArray();
        }

        public static Dictionary<string, string> SizeDict(string server, string device)
        {
            var dict = new Dictionary<string, string>();
            try
            {
                // Errors from Sizes or from a duplicate SizeName are caught below. Rows added
                // before the error remain, so the result may be partial or empty.
                foreach (DataRow row in Sizes(server, device).Rows)
                {
                    string p = (string)row["SizeName"];
                    dict.Add(p, p);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return dict;
        }

        private static DataView DeviceList(string server, out string msg)
        {
            using (OdbcConnection odbcCon = new OdbcConnection(
                    "Driver={SQL Server};" +
                    "Server=" + server + ";" +
                    "UID=sa;" +
                    "PWD=<password>;" +
                    "Database=FDIA_DB;"))
            {
                DataSet d = new DataSet();

                // Fill opens and closes the connection itself.
                OdbcDataAdapter ad = new OdbcDataAdapter(new OdbcCommand("SELECT DeviceName FROM DeviceTable where Service=1", odbcCon));
                try
                {
                    ad.Fill(d);
                }
                catch (OdbcException)
                {
                    // ODBC errors, such as an unreachable server, get a fixed message; other
                    // exceptions keep their own message.
                    msg = "Server not found";
                    return null;
                }
                catch (Exception e)
                {
                    msg = e.Message;
                    return null;
                }
                if (d.Tables.Count > 0)
                {
                    msg = null;
                    return d.Tables[0].DefaultView;
                }
                else
                {
                    msg = "Error";
                    return null;
                }
            }

        }

        private static DataTable Sizes(string server, string device)
        {
            using (OdbcConnection odbcCon = new OdbcConnection(
                    "Driver={SQL Server};" +
                    "Server=" + server + ";" +
                    "UID=sa;" +
                    "PWD=<password>;" +
                    "Database=FDIA_DB;"))
            {
                DataSet d = new DataSet();

                // ODBC binds "?" placeholders by position, so the parameter name below has no
                // effect; a null device is sent as an empty string.
                OdbcCommand command = new OdbcCommand("SELECT SizeName FROM SizeTable where devicename=?", odbcCon);
                command.Parameters.AddWithValue("@devicename", (object)device ?? string.Empty);
                OdbcDataAdapter ad = new OdbcDataAdapter(command);
                try
                {
                    ad.Fill(d);
                    return d.Tables[0];
                }
                catch (Exception)
                {
                    throw;
                }
            }

        }
    }
}
