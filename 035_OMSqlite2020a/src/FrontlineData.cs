/*
 * Reads and changes a minilab's Frontline row, found by minilab name; backprint changes are
 * delegated to BackPrintData.
 */
using System;
using System.Linq;
using OMInterfaces.MinilabInterfaces;
using Notify;

namespace OMSqlite2020a
{
    public class FrontlineData : IFrontlineData
    {
        public bool FrontlineAllSettings(string minilabname, out Guid? backprintid, out bool? remove, out string device, out decimal? maxImageSize)
        {
            using (var db = new OM2020Entities())
            {
                try
                {
                    var v = db.Minilabs.Where(p => p.Name == minilabname).Select(p => p.MaxFileSize).FirstOrDefault();
                    // MaxFileSize comes from the minilab itself and is read before the Frontline
                    // row, but it is cleared again below if that row is missing or a query fails.
                    maxImageSize = v == null ? (decimal?) null : (decimal)v;
                    var x = db.Frontlines.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                    if (x != null)
                    {
                        backprintid = x.Minilab.Backprint_id;
                        remove = x.Remove_order;
                        device = x.Device;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
                // Reached when no Frontline row matches or an exception was logged; every out
                // value is reset, with remove set to false rather than null.
                backprintid = null;
                remove = false;
                device = null;
                maxImageSize = null;
                return false;
            }
        }

        public bool SetRemoveOrder(string minilabname, bool? remove)
        {
            using (var db = new OM2020Entities())
            {
                var x = db.Frontlines.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (x != null)
                {
                    x.Remove_order = remove;
                    // The save result is passed back, and a missing row gives false without
                    // saving; unlike FrontlineAllSettings, errors here are not caught.
                    return MinilabData.SaveEntitities(db);
                }
                return false;
            }
        }

        public bool SetBackprintId(Guid minilabname, Guid? id)
        {
            return BackPrintData.SetBackprint(minilabname, id);
        }
    }
}
