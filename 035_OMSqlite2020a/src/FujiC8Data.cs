/*
 * Reads and writes the Fuji C8 settings of each minilab, held in the FujiC8 entity set and found
 * by the Name of the related Minilab. Every method opens its own OM2020Entities context inside a
 * using block, so calls share no state and each change is saved at once through
 * MinilabData.SaveEntitities. When no row matches, the getters return false or null and set every
 * out parameter to null, zero or an empty array. The setters return false without saving in that
 * case. The device list is stored as one '|'-separated string, built by FujiC8SaveDeviceSettings
 * and split again by ParseDevices.
 */
using System;
using System.Linq;
using OMInterfaces.MinilabInterfaces;
using Notify;
using OMSqlite2020a;
using OMInterfaces;

namespace OMSqlite2020a
{
    public class FujiC8Data : IFujiC8
    {
        /// <summary>
        /// Returns every C8 setting for the named minilab. MaxFileSize is read from Minilabs before
        /// the FujiC8 lookup, so maxSize is filled even when the minilab has no C8 row and the
        /// method returns false. The byte fields fall back to 0 when their column is null.
        /// </summary>
        public bool FujiC8AllSettings(string minilabname, out System.Nullable<Guid> backprintid, out string device, out string devicefileloc, out string[] devices, out System.Nullable<bool> dscchk, out byte c8backprint, out byte fitfill, out string server, out System.Nullable<double> maxSize)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                maxSize = pitem.Minilabs.Where(p => p.Name == minilabname).Select(p => p.MaxFileSize).FirstOrDefault();
                FujiC8 ml = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (ml != null)
                {
                    backprintid = ml.Minilab.Backprint_id;

                    device = ml.Device;
                    dscchk = ml.Dsc_chk;
                    devicefileloc = ml.Devicefileloc;
                    // ParseDevices gives null, not an empty array, when the stored list is null or
                    // empty, while the no-row branch below gives an empty array. Callers can
                    // therefore receive either.
                    devices = ParseDevices(ml.Devicelist);
                    c8backprint = ml.Backprint.GetValueOrDefault();
                    fitfill = ml.Fitfill.GetValueOrDefault();
                    server = ml.Server;
                    return true;
                }
                else
                {
                    backprintid = null;
                    device = null;
                    dscchk = null;
                    devicefileloc = null;
                    devices = new string[0];
                    server = null;
                    fitfill = 0;
                    c8backprint = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same lookup as the overload above but leaves out the device file location and
        /// the device list. Here maxSize is queried only after the C8 row is found, converted to
        /// decimal?, and set to null when there is no row.
        /// </summary>
        public bool FujiC8AllSettings(string minilabname, out System.Nullable<Guid> backprintid, out string device, out System.Nullable<bool> dscchk, out byte c8backprint, out byte fitfill, out string server, out System.Nullable<decimal> maxSize)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 ml = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (ml != null)
                {
                    maxSize = (decimal?)pitem.Minilabs.Where(p => p.Name == minilabname).Select(p => p.MaxFileSize).FirstOrDefault();
                    backprintid = ml.Minilab.Backprint_id;
                    device = ml.Device;
                    dscchk = ml.Dsc_chk;
                    c8backprint = ml.Backprint.GetValueOrDefault();
                    fitfill = ml.Fitfill.GetValueOrDefault();
                    server = ml.Server;
                    return true;
                }
                else
                {
                    backprintid = null;
                    device = null;
                    dscchk = null;
                    server = null;
                    maxSize = null;
                    c8backprint = 0;
                    fitfill = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads only the device-related columns; when no row matches, the defaults are the same as
        /// in the full getter.
        /// </summary>
        public bool FujiC8DeviceSettings(string minilabname, out string device, out string devicefileloc, out string[] devices, out string server)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    device = c8.Device;
                    devicefileloc = c8.Devicefileloc;
                    devices = ParseDevices(c8.Devicelist);
                    server = c8.Server;
                    return true;
                }
                else
                {
                    device = null;
                    devicefileloc = null;
                    devices = new string[0];
                    server = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the stored list with the chosen device first, then the other entries except
        /// copies of it, each followed by '|'. For example, device "A" with devices {"B","A","C"}
        /// gives "A|B|C|". The string is built before the row lookup, so it is composed even when
        /// nothing is saved.
        /// </summary>
        public bool FujiC8SaveDeviceSettings(string minilabname, string device, string devicefileloc, string[] devices, string server)
        {
            string devicestring = "";
            devicestring += device + "|";
            foreach (string s in devices)
            {
                if (s == device) continue;
                devicestring += s + "|";
            }
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Device = device;
                    c8.Devicefileloc = devicefileloc;
                    // The column keeps at most 300 characters, so a longer list is cut at that
                    // point. Its last entry may then come back shortened after parsing.
                    if (devicestring.Length > 300) devicestring = devicestring.Substring(0, 300);
                    c8.Devicelist = devicestring;
                    c8.Server = server;

                    // Saves only when the row exists; otherwise the method falls through and
                    // returns false.
                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null both when no row matches and when the stored list is null or an empty
        /// string.
        /// </summary>
        public string[] GetDevices(string minilabname)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                var data = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).Select(p => p.Devicelist).FirstOrDefault();
                if (data != null)
                {
                    return ParseDevices(data);
                }
            }
            return null;
        }
        /// <summary>
        /// Splits on '|' and drops empty pieces, so neither the trailing separator nor the lone
        /// leading '|' written for a null device produces a blank entry. For example, "A|B|C|"
        /// gives {"A","B","C"}.
        /// </summary>
        private string[] ParseDevices(string devicestring)
        {
            if (string.IsNullOrEmpty(devicestring)) return null;
            char[] charSeparators = new char[] { '|' };
            return devicestring.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// write the backprint attribute
        /// </summary>
        /// <param name="minilabname">name of minilab</param>
        /// <param name="guid">guid to identify backprint record</param>
        /// <returns>Success</returns>
        public bool SetBackprint(Guid minilabname, Guid? guid)
        {
            // Unlike the other members, this one takes Guid arguments and forwards both unchanged
            // to BackPrintData.SetBackprint.
            return BackPrintData.SetBackprint(minilabname, guid);
        }

        /// <summary>
        /// Returns the stored device, or null when no row matches or the column is null.
        /// </summary>
        public string GetDevice(string minilabname)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    return c8.Device;
                }
            }
            return null;
        }
        /// <summary>
        /// Each single-field setter from here on works the same way: it loads the row by minilab
        /// name, assigns one column and returns the result of MinilabData.SaveEntitities, or
        /// returns false when no row matches.
        /// </summary>
        public bool SetDevice(string minilabname, string device)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Device = device;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        public bool SetDSCChk(string minilabname, bool DSCChk)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Dsc_chk = DSCChk;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        public bool SetC8Backprint(string minilabname, C8Backprint c8backprint)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    // The enum is stored as its underlying value cast to byte, and
                    // FujiC8AllSettings returns that byte as c8backprint.
                    c8.Backprint = (byte)c8backprint;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        public bool SetC8FitFill(string minilabname, PageFill c8fitfill)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    // The PageFill value is stored as a byte in the same way and read back as
                    // fitfill.
                    c8.Fitfill = (byte)c8fitfill;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }
        public bool SetServer(string minilabname, string server)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Server = server;

                    // Unlike the other setters in this class, SetServer catches exceptions from
                    // the save. It logs them through the shared MessageLog instance as a database
                    // error and then returns false.
                    try
                    {
                        return MinilabData.SaveEntitities(pitem);
                    }
                    catch(Exception ex)
                    {
                        Notify.MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                    }
                }
            }
            return false;
        }
        public bool SetDeviceFileLoc(string minilabname, string deviceFileLoc)
        {
            using (OM2020Entities pitem = new OM2020Entities())
            {
                FujiC8 c8 = pitem.FujiC8.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (c8 != null)
                {
                    c8.Devicefileloc = deviceFileLoc;

                    return MinilabData.SaveEntitities(pitem);
                }
            }
            return false;
        }


    }
}
