/*
 * Reads and updates a minilab's Windows printer configuration through a short-lived OM2020Entities
 * context per call. The async settings method gathers the printer's print mode, its current
 * printer name, the page settings stored under that printer name and the minilab's index setting
 * into one WinPrinterSettings object. Page rows are exposed to callers only through the private
 * IWinPrinterPageSetting implementation. SetPrint changes only the stored print mode.
 */
using Notify;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class WinPrinterData : IWinPrinter
    {
        /// <summary>
        /// Read-only carrier for one stored page row, so callers get the interface and never the
        /// entity object.
        /// </summary>
        private class WinPrinterPageSetting : IWinPrinterPageSetting
        {
            public WinPrinterPageSetting(Guid id, string name, int schemaNumber, int? mode)
            {
                Id = id;
                Name = name;
                SchemaNumber = schemaNumber;
                Mode = mode;

            }
            public Guid Id { get; set; }
            public string Name { get; set; }
            public int SchemaNumber { get; set; }
            public int? Mode { get; set; }
        }

        async Task<WinPrinterSettings> IWinPrinter.WinPrinterPagesAllSettingsAsync(Guid minilabId)
        {
            WinPrinterSettings resultPrintermode = new WinPrinterSettings();
            using (var ent = new OM2020Entities())
            {
                WinPrinter winPrinter;
                try
                {
                    // Only this lookup is guarded; if it fails the error is logged and the caller
                    // gets null, the same result as a minilab with no printer row.
                    winPrinter = await ent.WinPrinters.Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefaultAsync();
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                    return null;
                }

                if (winPrinter == null)
                {
                    return null;
                }
                resultPrintermode.Printmode = winPrinter.Printmode;
                resultPrintermode.PrinterName = winPrinter.Printer_name;
                // Pages are filtered by the printer's current name, so pages saved under a
                // different printer name are left out; with no name at all, Pagenames is null
                // rather than an empty list.
                if (!string.IsNullOrEmpty(resultPrintermode.PrinterName))
                {
                    var name = resultPrintermode.PrinterName;
                    // This query runs synchronously with ToList, unlike the awaited queries around
                    // it.
                    var winData = ent.WinPrinterPages.
                        Where(p => p.WinPrinter.Minilab.MinilabId == minilabId && p.Printer_name == name).
                        ToList();

                    var pagenames = new List<IWinPrinterPageSetting>();
                    foreach (var wpp in winData)
                    {
                        pagenames.Add(new WinPrinterPageSetting(wpp.Id, wpp.Name, wpp.SchemaNumber, wpp.Page_mode));
                    }
                    resultPrintermode.Pagenames = pagenames;
                }
                else
                {
                    resultPrintermode.Pagenames = null;
                }

                // Read in a separate query from the printer row; if no minilab matches,
                // FirstOrDefaultAsync yields the default value of IndexEnum.
                resultPrintermode.IndexPrintEnum = await ent.Minilabs.Where(p => p.MinilabId == minilabId).Select(p => p.IndexEnum).FirstOrDefaultAsync();
            }
            return resultPrintermode;
        }

        bool IWinPrinter.SetPrint(Guid minilabId, PrintOptions printmode)
        {
            using (var ent = new OM2020Entities())
            {
                // Returns false when the minilab has no printer row; no row is created here.
                var winPrinter = ent.WinPrinters.Where(p => p.Minilab.MinilabId == minilabId).FirstOrDefault();
                if (winPrinter == null)
                {
                    return false;
                }

                // The enum is stored as its integer value, and the call returns whatever
                // MinilabData.SaveEntitities reports for the save.
                winPrinter.Printmode = (int)printmode;
                return MinilabData.SaveEntitities(ent);
            }
        }
    }
}
