/*
 * Maps a minilab's Pdf row and option bits into PdfSettings and back, and creates Pdf rows for a
 * named minilab. Reading builds PdfOption flag by flag from the minilab's MinilabOption value.
 * SetOption clears the PDF-related bits and then writes the PdfOption value straight into the
 * minilab's options. Each write returns the result of MinilabData.SaveEntitities, or false when no
 * matching row is found.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces.MinilabInterfaces;
using OMInterfaces.Enums;

namespace OMSqlite2020a
{
    public class PdfData : IPdfData
    {
        async Task<PdfSettings> IPdfData.PdfAllSettings(string minilabname)
        {
            var info = new PdfSettings();
            // Options starts empty so only the flags found below end up set; a minilab without a
            // Pdf row yields null rather than this object.
            info.Options = PdfOption.None;
            using (var db = new OM2020Entities())
            {
                var x = await db.Pdfs.Where(p => p.Minilab.Name == minilabname).FirstOrDefaultAsync();
                if (x != null)
                {
                    info.Usefolders = x.UseFolders;
                    info.Usepages = x.UsePages;
                    // Each of these four flags is tested with MinilabData.HasOption and set under
                    // its PdfOption name; the remaining shared bits are copied in one masked step,
                    // with null options read as 0.
                    if (MinilabData.HasOption(x.Minilab, MinilabOption.PdfBarcode))
                        info.Options |= PdfOption.PDFbarcode;
                    if (MinilabData.HasOption(x.Minilab, MinilabOption.PdfBarcodeText))
                        info.Options |= PdfOption.PDFbarText;
                    if (MinilabData.HasOption(x.Minilab, MinilabOption.PdfShowNumPages))
                        info.Options |= PdfOption.PDFshowNumPages;
                    if (MinilabData.HasOption(x.Minilab, MinilabOption.PdfAddRef))
                         info.Options |= PdfOption.PDFaddRef;
                    // The quantity, invert, page and collate bits are the same in both enums.
                    info.Options |= (PdfOption)((x.Minilab.Options ?? 0) & (int)(MinilabOption.forceqty | MinilabOption.invert | MinilabOption.dakispage | MinilabOption.collate));
                    return info;
                }
                return null;
            }
        }

        internal static bool AddPdf(string minilabname)
        {
            // Defaults to both UsePages and UseFolders off.
            return AddPdf(minilabname, false, false);
        }

        internal static bool AddPdf(string minilabname, bool usePages, bool useFolders)
        {
            using (var db = new OM2020Entities())
            {
                // Only the minilab id is read; the new Pdf row is linked to the minilab through
                // MinilabId.
                var id = db.Minilabs.Where(p => p.Name == minilabname).Select(p => p.MinilabId).FirstOrDefault();
                var pdf = new Pdf 
                {  
                    UseFolders = useFolders, 
                    UsePages = usePages, 
                    MinilabId = id
                };
                db.Pdfs.Add(pdf);
                return MinilabData.SaveEntitities(db);
            }
        }

        bool IPdfData.SetUsePages(string minilabname, bool value)
        {
            using (var db = new OM2020Entities())
            {
                var x = db.Pdfs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (x != null)
                {
                    x.UsePages = value;
                    // A missing Pdf row returns false and nothing is saved.
                    return MinilabData.SaveEntitities(db);
                }
                return false;
            }
        }

        bool IPdfData.SetUseFolders(string minilabname, bool value)
        {
            using (var db = new OM2020Entities())
            {
                var x = db.Pdfs.Where(p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (x!=null)
                {
                    x.UseFolders = value;
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

        /// <summary>
        /// The PDF bits are cleared first so options missing from the new value do not stay set
        /// from before; other minilab options are left alone.
        /// </summary>
        bool IPdfData.SetOption(string minilabname, PdfOption value)
        {
            using (var db = new OM2020Entities())
            {
                var x = db.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                if (x != null)
                {
                    // Clearing covers the four PDF flags and the four bits shared with PdfOption,
                    // the same set that PdfAllSettings reads.
                    MinilabData.RemoveOption(x, MinilabOption.PdfBarcode);
                    MinilabData.RemoveOption(x, MinilabOption.PdfBarcodeText);
                    MinilabData.RemoveOption(x, MinilabOption.PdfShowNumPages);
                    MinilabData.RemoveOption(x, MinilabOption.PdfAddRef);
                    MinilabData.RemoveOption(x, MinilabOption.forceqty | MinilabOption.invert | MinilabOption.dakispage | MinilabOption.collate);
                    // The PdfOption value is cast through its integer value, so it is passed on as
                    // a MinilabOption with the same bits set.
                    MinilabData.SetOption(x, (MinilabOption)(int)value);
                    return MinilabData.SaveEntitities(db);
                }
            }
            return false;
        }

    }
}
