/*
 * Reads and writes darkroom settings for a minilab identified by its MinilabId, each call using
 * its own OM2020Entities context. The Media setting is kept in the row's IpAddress column, both
 * when read and when saved.
 */
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class DarkroomData : IDarkroomData
    {
        public async Task<DarkroomSetting> GetDarkroomSettings(
            Guid minilabId)
        {
            using (OM2020Entities context = new OM2020Entities())
            {

                // The Select projection runs as part of the query, so only the mapped columns are
                // fetched. A null AddProfile reads as false, and the result is null when no row
                // has the id.
                DarkroomSetting darkroomSetting =
                await context.Minilabs.Where(
                        p => p.MinilabId == minilabId)
                    .Select(p => new DarkroomSetting()
                    {
                        Folder = p.OutputFolder,
                        Media = p.IpAddress,
                        MinilabId = p.MinilabId,
                        IccProfileUrl = p.IccProfile,
                        ProfileOption = (ProfileOption)p.UseIccProfile,
                        AddProfile = p.AddProfile ?? false
                    })
                    .FirstOrDefaultAsync();


                return darkroomSetting;
            }
        }



        public async Task<bool> SaveMedia(Guid id, string media)
        {
            using (OM2020Entities context = new OM2020Entities())
            {
                Minilab minilab = await context.Minilabs.FirstOrDefaultAsync(
                    p => p.MinilabId == id);
                // A missing row raises NullReferenceException. Otherwise the method returns true
                // once SaveChangesAsync completes.
                if (minilab == null)
                {
                    throw new NullReferenceException();
                }
                minilab.IpAddress = media;
                await context.SaveChangesAsync();
                return true;
            }
        }
    }
}
