/*
 * Reads and updates Epson DPOF settings and the order counter stored in the OM2020Entities
 * database, opening and disposing a separate context for each call. EpsonDpofSettings projects one
 * minilab row into EpsonSettings. GetOrderNumberString reads the highest stored order number and
 * formats it. SetOrderNumber writes a number to the row linked to one minilab.
 */
using System;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using Notify;

namespace OMSqlite2020a
{
    public class EpsonDpofData : IEpsonDpof
    {
        async Task<EpsonSettings> IEpsonDpof.EpsonDpofSettings(Guid minilabId)
        {
            try
            {
                using (var db = new OM2020Entities())
                {
                    return await db.Minilabs
                        .Where(p => p.MinilabId == minilabId)
                        .Select(p => new EpsonSettings
                            {
                                Folder = p.OutputFolder,
                                ClearOutput = p.ClearOutput,
                                MaxFileSize = p.MaxFileSize,
                                Options = (OMInterfaces.Enums.MinilabOption?) p.Options
                            })
                        .FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                // Errors are logged and turned into null, which is the same result a caller gets
                // when no minilab matches the id.
                return null;
            }
        }

        string IEpsonDpof.GetOrderNumberString(out int ordno)
        {
            ordno = GetOrderNumber();
            // The number is padded to seven digits using the invariant culture, so 42 becomes
            // "0000042"; seven digits is also the ceiling SetOrderNumber allows.
            return ordno.ToString(CultureInfo.InvariantCulture).PadLeft(7, '0');
        }

        private int GetOrderNumber()
        {
            using (var db = new OM2020Entities())
            {
                // Max is taken over every EpsonDpof row, not just one minilab's; with no rows, or
                // only null numbers, it yields null and 1 is returned.
                var v = db.EpsonDpofs.Select(p => p.Order_number).Max();
                return v != null ? v.Value : 1;
            }
        }

        bool IEpsonDpof.SetOrderNumber(Guid minilabId, int? orderNumber)
        {
            // Numbers above seven digits wrap back to 1; null is passed through unchanged.
            if (orderNumber > 9999999)
                orderNumber = 1;
            lock (DbLocker.Locker)
            {
                using (var db = new OM2020Entities())
                {
                    var x = db.EpsonDpofs.Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefault();
                    if (x != null)
                    {
                        x.Order_number = orderNumber;
                        return MinilabData.SaveEntitities(db);
                    }
                    return false;
                }
            }
        }
    }
}
