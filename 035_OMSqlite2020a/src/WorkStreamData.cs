/*
 * Manages a minilab's work-stream output settings, finding the minilab by name rather than by id.
 * The TIFF switch is one bit in the minilab's nullable Options integer, and the other bits are
 * kept. Work-stream folders are rows tied to the minilab and projected into WsFolderData for
 * callers. WorkstreamAllSettings gathers the output folder, the TIFF flag and the folder list in
 * one context.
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
    public class WorkStreamData : IWorkStreamData
    {
        public bool SetTiff(string minilabName, bool tiff)
        {
            using (var ent = new OM2020Entities())
            {
                // There is no null check, so an unknown minilab name makes the Options access
                // below throw NullReferenceException.
                var minilab = ent.Minilabs.FirstOrDefault(p => p.Name == minilabName);
                if (tiff)
                {
                    // Setting or clearing TIFF changes only the TIFF bit and keeps the other option bits.
                    minilab.Options = (minilab.Options ?? 0) | (int)MinilabOption.EnableTIFF;
                }
                else
                {
                    // With Options null, the lifted & operator gives null, so clearing TIFF leaves
                    // the column null instead of 0.
                    minilab.Options = minilab.Options & ~(int)MinilabOption.EnableTIFF;
                }
                return MinilabData.SaveEntitities(ent);
            }
        }

        public bool GetTiff(string minilabName)
        {
            using (var ent = new OM2020Entities())
            {
                // A null Options makes the masked value null, and comparing null with the flag
                // gives false, so a minilab without options reads as TIFF off.
                var options = ent.Minilabs.FirstOrDefault(p => p.Name == minilabName).Options;
                // Tests only the TIFF bit, so other option bits do not affect the result.
                return (int)MinilabOption.EnableTIFF == (options & (int)MinilabOption.EnableTIFF);
            }
        }

        async public Task<IList<WsFolderData>> FolderDatas(string minilabname)
        {
            using (var ent = new OM2020Entities())
            {
                // The projection runs in the database query, and the resulting array is returned
                // as the IList.
                return await ent.Workstreams
                                          .Where(p => p.Minilab.Name == minilabname)
                                          .Select(p => new WsFolderData() { Path = p.Path, ID = p.Id, MinilabName = p.Minilab.Name, ShortName = p.ShortName })
                                          .ToArrayAsync();
            }
        }

        public bool AddFolder(string minilabname, string path, string shortname)
        {
            using (var ent = new OM2020Entities())
            {
                // The minilab id is taken from the name, and no check is made that a minilab
                // matched.
                var minilabId = ent.Minilabs.Where(p => p.Name == minilabname).Select(p => p.MinilabId).FirstOrDefault();
                // Each folder gets a fresh Guid, and no check is made for an existing folder with
                // the same short name.
                var folder = new Workstream()
                {
                    MinilabId = minilabId,
                    Id = Guid.NewGuid(),
                    Path = path,
                    ShortName = shortname
                };

                ent.Workstreams.Add(folder);
                return MinilabData.SaveEntitities(ent);

            }

        }

        public bool DeleteFolder(string minilabname, string shortname)
        {
            using (var ent = new OM2020Entities())
            {
                // When several folders share the short name, only the first one found is removed.
                var folder = ent.Workstreams.Where(p => p.Minilab.Name == minilabname
                                          && p.ShortName == shortname).FirstOrDefault();
                if (folder == null)
                {
                    // A missing folder is reported by throwing rather than by a false return, so
                    // callers must catch it.
                    throw new NullReferenceException("Invalid data");
                }
                ent.Workstreams.Remove(folder);

                return MinilabData.SaveEntitities(ent);

            }
        }

        public WorkStreamSettings WorkstreamAllSettings(string minilabname)
        {
            var wss = new WorkStreamSettings();
            using (var ent = new OM2020Entities())
            {
                var minilab = ent.Minilabs.FirstOrDefault(p => p.Name == minilabname);
                if (minilab == null)
                {
                    // Unlike the other readers, an unknown name throws here instead of returning
                    // defaults.
                    throw new NullReferenceException("Invalid Data");
                }

                wss.Folder = minilab.OutputFolder;

                if (minilab.Options != null)
                {
                    // HasFlag tests the bit, as GetTiff does.
                    wss.WriteTiff = ((MinilabOption)minilab.Options).HasFlag(MinilabOption.EnableTIFF);
                }
                else
                {
                    wss.WriteTiff = false;
                }

                // Same projection as FolderDatas, but run synchronously inside this method's
                // context.
                var list = ent.Workstreams
                .Where(p => p.Minilab.Name == minilabname)
                .Select(p => new WsFolderData() { Path = p.Path, ID = p.Id, MinilabName = p.Minilab.Name, ShortName = p.ShortName })
                .ToList();

                wss.folderDatas = list;

                return wss;
            }
        }
    }
}
