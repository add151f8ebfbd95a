/*
 * Stores and retrieves per-page printer data for a minilab: the raw DEVMODE bytes, a schema number
 * and an optional page mode, keyed by minilab, printer name and page name. Each method opens its
 * own OM2020Entities context, so nothing is shared between calls. SaveDevMode inserts or updates a
 * page and also sets the minilab printer's current name, while SaveOptionMode changes only the
 * mode. DeletePage removes the page's channel formats before the page row itself.
 */
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class WinPrinterPagesData : IWinPrinterPagesData
    {
        /// <summary>
        /// All three keys must match; a page stored under another printer name is not found even if
        /// its page name is the same.
        /// </summary>
        byte[] IWinPrinterPagesData.GetDevMode(Guid minilabname, string printerName, string name, out int schema, out WinPrinterMode winPrinterMode)
        {
            using (var ent = new OM2020Entities())
            {
                var winpage = ent.WinPrinterPages.Where(p => p.WinPrinter.Minilab.MinilabId == minilabname && p.Printer_name == printerName && p.Name == name).FirstOrDefault();

                if (winpage != null)
                {
                    try
                    {
                        schema = winpage.SchemaNumber;
                        // A null Page_mode is reported as mode 0; any other value is cast directly
                        // to WinPrinterMode.
                        winPrinterMode = winpage.Page_mode == null ? 0 : (WinPrinterMode)winpage.Page_mode.Value;
                        return winpage.Devmode;
                    }
                    catch (Exception ex)
                    {
                        Notify.MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                    }
                }
            }
            // Reached when no page matches or reading it threw, so callers see schema 0, mode 0
            // and a null byte array, and must treat null as no stored settings.
            schema = 0;
            winPrinterMode = 0;
            return null;

        }

        async Task<IList<string>> IWinPrinterPagesData.GetPages(Guid minilabId)
        {

            using (var ent = new OM2020Entities())
            {
                // Not filtered by printer name, so the list holds pages for every printer name
                // saved under this minilab.
                return await ent.WinPrinterPages.Where(p => p.WinPrinter.Minilab.MinilabId == minilabId).Select(p => p.Name).ToListAsync();
            }
        }

        async Task<bool> IWinPrinterPagesData.DeletePage(Guid minilabname, string printername, string name)
        {
            using (var ent = new OM2020Entities())
            {
                // Formats are removed first; if that step reports failure, the page lookup and
                // removal never run.
                if (await MinilabChannelData.DeleteFormats(ent, minilabname, name) == false)
                {
                    return false;
                }

                var page = await ent.WinPrinterPages.Where(p => p.WinPrinter.Minilab.MinilabId == minilabname && p.Printer_name == printername && p.Name == name).FirstOrDefaultAsync();
                if (page == null)
                {
                    return false;
                }
                ent.WinPrinterPages.Remove(page);
                return await MinilabData.SaveEntititiesAsync(ent);
            }
        }

        bool IWinPrinterPagesData.SaveDevMode(Guid minilabId, Guid pageId, string name, byte[] devmode, int schemaNumber, string printerName)
        {
            using (var ent = new OM2020Entities())
            {
                // Matches on the printer row's own MinilabId column, while the other queries here
                // go through navigation properties.
                var win = ent.WinPrinters.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                if (win == null)
                {
                    return false;
                }

                // Saving any page also makes printerName the printer's current name, which decides
                // which pages WinPrinterPagesAllSettingsAsync returns.
                win.Printer_name = printerName;

                // Upsert by page id and minilab: an existing row is updated in place, otherwise a
                // new row is created with the caller's pageId.
                var winp = ent.WinPrinterPages.Where(p => p.Id == pageId && p.MinilabId == minilabId).FirstOrDefault();
                if (winp == null)
                {
                    winp = new WinPrinterPage();
                    ent.WinPrinterPages.Add(winp);
                    winp.Id = pageId;
                }

                winp.MinilabId = minilabId;
                winp.Name = name;
                winp.Devmode = devmode;
                winp.SchemaNumber = schemaNumber;
                // Page_mode is not touched here, so an existing page keeps its mode and a new one
                // keeps the entity default until SaveOptionMode sets it.
                winp.Printer_name = printerName;

                // One save commits both the printer name change and the page insert or update.
                return MinilabData.SaveEntitities(ent);
            }
        }

        bool IWinPrinterPagesData.SaveOptionMode(Guid minilabId, string name, WinPrinterMode winPrinterMode)
        {
            using (var ent = new OM2020Entities())
            {
                // Matches on minilab and page name only, so with the same page name under several
                // printer names only the first row found gets the new mode.
                var winpage = ent.WinPrinterPages.Where(p => p.WinPrinter.Minilab.MinilabId == minilabId && p.Name == name).FirstOrDefault();
                if (winpage == null)
                {
                    return false;
                }

                winpage.Page_mode = (int)winPrinterMode;
                return MinilabData.SaveEntitities(ent);

            }
        }
    }
}
