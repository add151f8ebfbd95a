/*
 * Stores and reads PDF page definitions through Entity Framework and links them to minilabs. Each
 * method opens its own OM2020Entities context, runs its query or change, and for writes returns
 * the result of MinilabData.SaveEntitities, so calls share no state apart from the static page
 * list. A page's Channel string serves as both its display name and its duplicate key: the
 * SavePage overloads build it from a channel or size, a margin and units, and refuse to add a page
 * whose name already exists. PdfPageLookup rows mark which pages a minilab uses; SetPage adds or
 * removes them, and GetChannels and GetPages read through them.
 */
using OMInterfaces.Channels;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class PdfPagesData : IPdfPagesData
    {
        /// <summary>
        /// Static, so the list behind AvailablePages is shared by every instance and every caller.
        /// </summary>
        static List<CheckedListItem> _availablePages;
        /// <summary>
        /// Lists the channels of every page that at least one PdfPageLookup links to the named
        /// minilab.
        /// </summary>
        Task<List<ChData>> IPdfPagesData.GetChannels(string minilabname)
        {
            if (string.IsNullOrEmpty(minilabname)) return null;
            return GetChannelsAsync(minilabname);
        }

        /// <summary>
        /// Description is set to the channel string as well, so both fields of each ChData carry
        /// the same text.
        /// </summary>
        private static async Task<List<ChData>> GetChannelsAsync(string minilabname)
        {
            using (OM2020Entities context = new OM2020Entities())
            {
                // The query is awaited before the context is disposed. Callers get null, not an
                // empty list, when the minilab name is null or empty.
                return await context.PdfPages.Where(n => n.PdfPageLookups.Any(c => c.Pdf.Minilab.Name == minilabname)).Select(r => new ChData() { Channel = r.Channel, Description = r.Channel }).ToListAsync();
            }
        }

        /// <summary>
        /// Removes every page whose Channel matches exactly; with no match nothing is removed and
        /// the save result is still returned.
        /// </summary>
        bool IPdfPagesData.DeletePage(string channel)
        {
            using (OM2020Entities context = new OM2020Entities())
            {
                IQueryable<PdfPage> pages = context.PdfPages.Where(p => p.Channel == channel);
                foreach (PdfPage s in pages)
                {
                    context.PdfPages.Remove(s);
                }
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// Removes pages by id, running one query per id; an id with no matching page is passed
        /// over without error.
        /// </summary>
        bool IPdfPagesData.DeletePage(List<Guid> ids)
        {
            using (OM2020Entities context = new OM2020Entities())
            {
                foreach (Guid id in ids)
                {
                    IQueryable<PdfPage> pages = context.PdfPages.Where(p => p.Id == id);
                    foreach (PdfPage s in pages)
                    {
                        context.PdfPages.Remove(s);
                    }
                }
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// With a margin the stored name is channel, colon, margin, space, units, e.g. "A4", 5m and
        /// "mm" give "A4:5 mm"; decimal keeps its scale, so 5.0m gives the different name "A4:5.0
        /// mm". Without a margin the name is the channel alone and the units live only in the Units
        /// column.
        /// </summary>
        bool IPdfPagesData.SavePage(string channel, decimal? margin, string units)
        {
            string ch;
            if (margin.HasValue)
            {
                ch = string.Concat(channel, ":", margin.ToString(), " ", units);
            }
            else
            {
                ch = channel;
            }
            using (OM2020Entities context = new OM2020Entities())
            {
                // If any page already has the built name, this returns false without writing
                // anything.
                if (context.PdfPages.Where(p => p.Channel == ch).Count() > 0)
                    return false;
                // The single margin value fills all four sides; Width and Height stay null for a
                // page named by channel.
                PdfPage newPage = new PdfPage()
                {
                    Id = Guid.NewGuid(),
                    MarginLeft = (double?)margin,
                    MarginBottom = (double?)margin,
                    MarginRight = (double?)margin,
                    MarginTop = (double?)margin,
                    Width = null,
                    Height = null,
                    Units = units,
                    Channel = ch
                };
                context.PdfPages.Add(newPage);
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// Same naming and duplicate check as the decimal overload, but margin.ToString() formats a
        /// double, so 5.0 yields "5" and the name is "A4:5 mm".
        /// </summary>
        bool IPdfPagesData.SavePage(string channel, double? margin, string units)
        {
            string ch;
            if (margin.HasValue)
            {
                ch = string.Concat(channel, ":", margin.ToString(), " ", units);
            }
            else
            {
                ch = channel;
            }
            using (OM2020Entities context = new OM2020Entities())
            {
                if (context.PdfPages.Where(p => p.Channel == ch).Count() > 0)
                    return false;
                PdfPage newPage = new PdfPage()
                {
                    Id = Guid.NewGuid(),
                    MarginLeft = margin,
                    MarginBottom = margin,
                    MarginRight = margin,
                    MarginTop = margin,
                    Width = null,
                    Height = null,
                    Units = units,
                    Channel = ch
                };
                context.PdfPages.Add(newPage);
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// Names a page by size: 210, 297, 5 and "mm" give "210x297:5 mm", and with no margin
        /// "210x297 mm". Unlike the channel overloads, the units are part of the name in both
        /// cases.
        /// </summary>
        bool IPdfPagesData.SavePage(decimal width, decimal height, decimal? margin, string units)
        {
            string ch;
            if (margin.HasValue)
            {
                ch = string.Concat(width, "x", height, ":", margin.ToString(), " ", units);
            }
            else
            {
                ch = width.ToString() + "x" + height.ToString() + " " + units;
            }
            using (OM2020Entities context = new OM2020Entities())
            {
                if (context.PdfPages.Where(p => p.Channel == ch).Count() > 0)
                    return false;
                // Width and Height are stored as doubles converted from the decimal arguments.
                PdfPage newPage = new PdfPage()
                {
                    Id = Guid.NewGuid(),
                    MarginLeft = (double?)margin,
                    MarginBottom = (double?)margin,
                    MarginRight = (double?)margin,
                    MarginTop = (double?)margin,
                    Width = (double?)width,
                    Height = (double?)height,
                    Units = units,
                    Channel = ch
                };
                context.PdfPages.Add(newPage);
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// Double version of the size overload; string.Concat and ToString format the numbers with
        /// the current culture, so fractional sizes can produce different names under different
        /// decimal separators.
        /// </summary>
        bool IPdfPagesData.SavePage(double width, double height, double? margin, string units)
        {
            string ch;
            if (margin.HasValue)
            {
                ch = string.Concat(width, "x", height, ":", margin.ToString(), " ", units);
            }
            else
            {
                ch = width.ToString() + "x" + height.ToString() + " " + units;
            }
            using (OM2020Entities context = new OM2020Entities())
            {
                if (context.PdfPages.Where(p => p.Channel == ch).Count() > 0)
                    return false;
                PdfPage newPage = new PdfPage()
                {
                    Id = Guid.NewGuid(),
                    MarginLeft = (double?)margin,
                    MarginBottom = (double?)margin,
                    MarginRight = (double?)margin,
                    MarginTop = (double?)margin,
                    Width = width,
                    Height = height,
                    Units = units,
                    Channel = ch
                };
                context.PdfPages.Add(newPage);
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// Turns the link between a page and the named minilab on or off, finding the minilab id by
        /// name first. A true setting adds a lookup only when none exists, and a false setting
        /// removes an existing one. Repeating a call with the same setting changes nothing but
        /// still calls SaveEntitities.
        /// </summary>
        bool IPdfPagesData.SetPage(string minilabname, Guid pageid, bool setting)
        {
            using (OM2020Entities context = new OM2020Entities())
            {
                Guid minilabId = context.Minilabs.Where(p => p.Name == minilabname).Select(p => p.MinilabId).FirstOrDefault();
                PdfPageLookup lookup = context.PdfPageLookups.Where(p => p.Page_id == pageid && p.Pdf_minilabId == minilabId).FirstOrDefault();
                if (lookup == null & setting == true)
                {
                    PdfPageLookup newLookup = new PdfPageLookup() { Page_id = pageid, Id = Guid.NewGuid(), Pdf_minilabId = minilabId };
                    context.PdfPageLookups.Add(newLookup);
                }
                else if (setting == false && lookup != null)
                {
                    context.PdfPageLookups.Remove(lookup);
                }
                return MinilabData.SaveEntitities(context);
            }
        }

        /// <summary>
        /// Lists every page for display. Margin comes from MarginLeft alone, which works because
        /// SavePage writes the same value to all four sides; it stays unset when the page has no
        /// margin.
        /// </summary>
        List<PdfRecord> IPdfPagesData.GetPages()
        {
            List<PdfRecord> pageNames = new List<PdfRecord>();
            using (OM2020Entities context = new OM2020Entities())
            {
                IQueryable<PdfPage> allpages = context.PdfPages.Select(p => p);
                foreach (PdfPage page in allpages)
                {
                    PdfRecord rec = new PdfRecord();
                    {
                        rec.Id = page.Id;
                        rec.Name = page.Channel;
                        rec.Units = page.Units;
                        if (page.MarginLeft.HasValue)
                        {
                            rec.Margin = page.MarginLeft.ToString();
                        }
                    };
                    pageNames.Add(rec);
                }
            }
            return pageNames;
        }

        /// <summary>
        /// Lists every page with a checked flag that is true when the named minilab has a
        /// PdfPageLookup for that page. The minilab's lookups are loaded into memory once, so the
        /// per-page test is an in-memory search rather than a database query.
        /// </summary>
        internal static List<CheckedListItem> GetPages(string minilabName)
        {
            List<CheckedListItem> pageNames = new List<CheckedListItem>();
            using (OM2020Entities context = new OM2020Entities())
            {
                IQueryable<PdfPage> allpages = context.PdfPages.Select(p => p);
                List<PdfPageLookup> checkedPages = context.PdfPageLookups.Where(p => p.Pdf.Minilab.Name == minilabName).ToList();
                foreach (PdfPage pdfPage in allpages)
                {
                    bool @checked = false;
                    if (checkedPages.Where(p => p.Page_id == pdfPage.Id).FirstOrDefault() != null)
                    {
                        @checked = true;
                    }
                    CheckedListItem li = new CheckedListItem(pdfPage.Id, pdfPage.Channel, @checked);
                    pageNames.Add(li);
                }
            }
            return pageNames;
        }
        /// <summary>
        /// The argument is used by GetPages as the minilab name.
        /// </summary>
        public static List<CheckedListItem> AvailablePagesByName(string mlid)
        {
            return GetPages(mlid);
        }

        internal static List<CheckedListItem> AvailablePages
        {
            get
            {
                if (_availablePages == null)
                {
                    _availablePages = new List<CheckedListItem>();
                }
                _availablePages.Add(new CheckedListItem(Guid.NewGuid(), "name", true));
                _availablePages.Add(new CheckedListItem(Guid.NewGuid(), "name2", false));
                return _availablePages;
            }
            set => _availablePages = value;
        }
    }
}
