/*
 * Reads and writes wallet layout data held in an Entity Framework context, where each wallet is
 * found through the name of the minilab it belongs to and points to a second, attached minilab
 * through AttachedMinilabId. Each method opens its own OM2020Entities context and disposes it
 * before returning, so no tracked entity or shared state lasts between calls. Reads project rows
 * into WalletMinilab, WalletSettings, WalletViewData or WalletParams objects. Writes change the
 * tracked entities and commit them through MinilabData.SaveEntititiesAsync, whose boolean result
 * is passed back to the caller, sometimes inside a tuple.
 */
using OMInterfaces.MinilabInterfaces;
using OMInterfaces.Wallet;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class WalletData : IWalletData
    {
        /// <summary>
        /// Returns the names of the wallet's pages, or null when no wallet belongs to a minilab
        /// with this name, so callers can tell a missing wallet from one with no pages (an empty
        /// array).
        /// </summary>
        async Task<IList<string>> IWalletData.WalletChannelsAsync(string minilabname)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var wallet = await ent.Wallets.Where(p => p.Minilab.Name == minilabname).FirstOrDefaultAsync();
                if (wallet != null)
                {
                    // WalletPages is read and copied into an array while the context is still
                    // open, because the context is disposed as soon as the method returns.
                    return wallet.WalletPages.Select(var => var.Name).ToArray();
                }
                else
                {
                    return null;
                }
            }

        }
        IList<WalletMinilab> IWalletData.WalletMinilabs()
        {
            // Only minilabs whose MinilabType equals one of these codes are returned, and the
            // comparison is exact.
            List<string> minilabtypes = new List<string>() { "N", "D", "W", "H", "J", "P", "S", "7", "Z" };
            using (OM2020Entities ent = new OM2020Entities())
            {
                // AttachedMinilabId is filled with the minilab's own id here, not with the id of
                // another minilab.
                return ent.Minilabs.Where(p => minilabtypes.Any(l => p.MinilabType == l)).Select(t => new WalletMinilab()
                {
                    Name = t.Name,
                    Type = t.MinilabType,
                    AttachedMinilabId = t.MinilabId
                }).ToList();

            }
        }
        /// <summary>
        /// Returns null only when an exception is thrown. A wallet that cannot be found gives a
        /// WalletSettings with every field left at its default. A wallet whose attached minilab is
        /// missing gives a WalletSettings with isAttached set to false.
        /// </summary>
        async Task<WalletSettings> IWalletData.GetWalletDataAsync(string walletname)
        {
            WalletSettings walletSettings = new WalletSettings();
            try
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    // The parameter is compared with the name of the wallet's own minilab, the
                    // same lookup the other methods here use.
                    var wallet = await ent.Wallets.Where(p => p.Minilab.Name == walletname).FirstOrDefaultAsync();
                    if (wallet != null)
                    {
                        var attachedMinilabId = wallet.AttachedMinilabId;
                        // The attached minilab is fetched by id in a second query, and its output
                        // and ICC profile settings become the wallet's settings.
                        var minilab = await ent.Minilabs.Where(p => p.MinilabId == attachedMinilabId).FirstOrDefaultAsync();
                        if (minilab != null)
                        {
                            walletSettings.minilabName = minilab.Name;
                            walletSettings.minilabId = minilab.MinilabId;
                            walletSettings.minilabType = minilab.MinilabType;
                            walletSettings.outputFolder = minilab.OutputFolder;
                            walletSettings.iccProfile = minilab.IccProfile;
                            walletSettings.useIccProfile = minilab.UseIccProfile;
                            walletSettings.addProfile = minilab.AddProfile;
                            walletSettings.isAttached = true;
                        }
                        else
                        {
                            walletSettings.isAttached = false;
                        }

                    }
                }
                return walletSettings;
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Follows the same two steps as GetWalletDataAsync, but runs synchronously and returns
        /// null both when the wallet is missing and when its attached minilab is missing.
        /// </summary>
        WalletMinilab IWalletData.GetAttachedMinilab(string walletname)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var wallet = ent.Wallets.Where(p => p.Minilab.Name == walletname).FirstOrDefault();
                if (wallet != null)
                {
                    var minilab = ent.Minilabs.Where(p => p.MinilabId == wallet.AttachedMinilabId).FirstOrDefault();
                    if (minilab != null)
                    {
                        return new WalletMinilab()
                        {
                            Name = minilab.Name,
                            Type = minilab.MinilabType,
                            AttachedMinilabId = minilab.MinilabId
                        };
                    }

                }
                return null;
            }
        }
        async Task<(Guid? newId, Guid? oldid)> IWalletData.SetAttachedMinilabAsync(string walletname, string minilabName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                // This runs before the wallet lookup, so the resolved minilab id is in the result
                // even when no wallet is found.
                var minilabId = await ent.Minilabs.Where(p => p.Name == minilabName).Select(p => p.MinilabId).FirstOrDefaultAsync();
                // In the returned tuple, the second value is null only when no wallet matched;
                // when the save fails, the first value is null.
                var wqry = await ent.Wallets.Where(p => p.Minilab.Name == walletname).FirstOrDefaultAsync();
                if (wqry != null)
                {
                    var oldId = wqry.AttachedMinilabId;
                    wqry.AttachedMinilabId = minilabId;
                    if (await MinilabData.SaveEntititiesAsync(ent))
                    {
                        // newId is the id just attached, and oldid the previously attached id.
                        return (minilabId, oldId);
                    }
                    else
                    {
                        return (null, oldId);
                    }

                }
                // No wallet matched, so nothing was changed or saved.
                return (minilabId, null);
            }
        }
        /// <summary>
        /// Lists every page of the wallet, with MinilabName taken from the argument rather than
        /// read from the database; returns null when no wallet matches.
        /// </summary>
        List<WalletViewData> IWalletData.GetWalletPages(string minilabName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var walletDataQry = ent.Wallets.Where(p => p.Minilab.Name == minilabName).FirstOrDefault();
                if (walletDataQry != null)
                {
                    return walletDataQry.WalletPages.Select(t => new WalletViewData()
                    {
                        Id = t.Id,
                        Channel = t.Channel,
                        GapX = t.GapX,
                        GapY = t.GapY,
                        PageName = t.Name,
                        Columns = t.Columns,
                        Rows = t.Rows,
                        MinilabName = minilabName,
                        Margin = t.Margin,
                        OffsetX = t.OffsetX,
                        OffsetY = t.OffsetY,
                        ProdHeight = t.ProdHeight,
                        ProdWidth = t.ProdWidth

                    }).ToList();
                }
                return null;

            }
        }
        /// <summary>
        /// Unlike the other members, this is a public class member rather than an explicit
        /// interface implementation, so it can be called on a WalletData reference directly.
        /// </summary>
        public WalletParams GetWalletPage(string walletName, string walletPageName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                WalletParams walletParams = new WalletParams();
                var walletPageQry = ent.WalletPages.Where(p => p.Wallet.Minilab.Name == walletName && p.Name == walletPageName).FirstOrDefault();
                if (walletPageQry == null)
                {
                    return null;
                }
                else
                {
                    walletParams.Channel = walletPageQry.Channel;
                    walletParams.Columns = walletPageQry.Columns;
                    // Each nullable layout value that is not set in the database becomes 0.0; for
                    // example, a page with no stored GapX gives GapX = 0.0.
                    walletParams.GapX = walletPageQry.GapX.HasValue ? walletPageQry.GapX.Value : 0.0;
                    walletParams.GapY = walletPageQry.GapY.HasValue ? walletPageQry.GapY.Value : 0.0;
                    walletParams.Margin = walletPageQry.Margin.HasValue ? walletPageQry.Margin.Value : 0.0;
                    walletParams.ProdWidth = walletPageQry.ProdWidth.HasValue ? walletPageQry.ProdWidth.Value : 0.0;
                    walletParams.ProdHeight = walletPageQry.ProdHeight.HasValue ? walletPageQry.ProdHeight.Value : 0.0;
                    walletParams.OffsetX = walletPageQry.OffsetX.HasValue ? walletPageQry.OffsetX.Value : 0.0;
                    walletParams.OffsetY = walletPageQry.OffsetY.HasValue ? walletPageQry.OffsetY.Value : 0.0;
                    walletParams.Rows = walletPageQry.Rows;
                    return walletParams;
                }

            }
        }
        /// <summary>
        /// The projection runs inside the query, so the page, its wallet's minilab name and the
        /// layout values come back in one database round trip; null is returned when no page has
        /// this id.
        /// </summary>
        async Task<WalletViewData> IWalletData.GetWalletPageAsync(Guid id)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var obj = await ent.WalletPages.Where(p => p.Id == id).
                    Select(p => new WalletViewData()
                    {
                        Channel = p.Channel,
                        Columns = p.Columns,
                        GapX = p.GapX,
                        GapY = p.GapY,
                        IsPortrait = p.IsPortrait,
                        Margin = p.Margin,
                        OffsetX = p.OffsetX,
                        OffsetY = p.OffsetY,
                        ProdHeight = p.ProdHeight,
                        ProdWidth = p.ProdWidth,
                        Rows = p.Rows,
                        MinilabName = p.Wallet.Minilab.Name,
                        PageName = p.Name
                    }).FirstOrDefaultAsync();
                return obj;
            }
        }
        /// <summary>
        /// Returns false when the page does not exist, when its formats cannot be deleted, or when
        /// the save fails.
        /// </summary>
        async Task<bool> IWalletData.DeleteWalletPageAsync(Guid id)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var wsOld = await ent.WalletPages.Where(p => p.Id == id).FirstOrDefaultAsync();
                if (wsOld == null)
                {
                    return false;
                }
                // Formats are deleted first, using the owning minilab's id and the page name; if
                // that fails, the page row is left in place so it still matches its formats.
                var res = await MinilabChannelData.DeleteFormats(ent, wsOld.Wallet.Minilab.MinilabId, wsOld.Name);
                if (!res)
                {
                    return false;
                }
                // The removal only reaches the database through the save below, which also commits
                // any changes DeleteFormats made to this same context.
                ent.WalletPages.Remove(wsOld);
                return await MinilabData.SaveEntititiesAsync(ent);
            }
        }
        Guid? IWalletData.IsWalletPageDefined(string walletName, string walletPageName)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                // Id is projected as a nullable Guid, so when no page matches this returns null.
                return ent.WalletPages.Where(p => p.Wallet.Minilab.Name == walletName && p.Name == walletPageName).Select(p => (Guid?)p.Id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Inserts a page when no page has walletViewData.Id and otherwise updates the existing
        /// one, reporting whether an existing page got a new name.
        /// </summary>
        async Task<(bool success, bool isNameChanged)> IWalletData.SetWalletPageAsync(Guid minilabId, WalletViewData walletViewData)
        {
            bool isNameChanged = false;
            using (OM2020Entities ent = new OM2020Entities())
            {
                var ws = ent.WalletPages.Where(p => p.Id == walletViewData.Id).FirstOrDefault();
                if (ws == null)
                {
                    // A new page takes its id and name from the view data and is tied to
                    // minilabId. isNameChanged stays false because there was no earlier name to
                    // compare.
                    ws = new WalletPage();
                    ws.Id = walletViewData.Id;
                    ws.MinilabId = minilabId;
                    ws.Name = walletViewData.PageName;
                    ent.WalletPages.Add(ws);
                }
                else if (ws.Name != walletViewData.PageName)
                {
                    // For example, renaming page "A" to "B" sets the flag, and the method returns
                    // (true, true) once the save succeeds.
                    ws.Name = walletViewData.PageName;
                    isNameChanged = true;
                }
                // All layout values are copied over for both new and existing pages, so any value
                // left null in walletViewData clears the stored value.
                ws.Channel = walletViewData.Channel;
                ws.Columns = walletViewData.Columns;
                ws.GapX = walletViewData.GapX;
                ws.GapY = walletViewData.GapY;
                ws.IsPortrait = walletViewData.IsPortrait;
                ws.Margin = walletViewData.Margin;
                ws.OffsetX = walletViewData.OffsetX;
                ws.OffsetY = walletViewData.OffsetY;
                ws.ProdHeight = walletViewData.ProdHeight;
                ws.ProdWidth = walletViewData.ProdWidth;
                ws.Rows = walletViewData.Rows;

                if (await MinilabData.SaveEntititiesAsync(ent))
                {
                    return (true, isNameChanged);
                }
            }
            // A failed save reports (false, false), even if the name was changed in memory.
            return (false, false);
        }



    }
}
