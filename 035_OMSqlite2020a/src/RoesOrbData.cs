/*
 * Reads and updates ROES settings for a minilab, held in its RoesOrb row and found by minilab Name
 * through the RoesOrb.Minilab navigation. The async reader copies RoesOrb columns, plus a few from
 * the owning Minilab, into a RoesSettings object. Most setters open their own OM2020Entities
 * context, change one field, and return the result of MinilabData.SaveEntitities, or false when no
 * matching row exists. SetTempFolder writes the minilab's OutputFolder instead, and SetBackprintId
 * hands off to BackPrintData.
 */
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class RoesOrbData :  IRoesOrbData
    {
        /// <summary>
        /// Returns null when no RoesOrb row matches the name. A failed query is rethrown as an
        /// Exception with the message "Database error" that wraps the original, so callers must
        /// catch it rather than check a result flag.
        /// </summary>
        public async Task<RoesSettings> RoesOrbAllSettingsAsync(string 
            minilabname)
        {
            RoesSettings s = null;
            using (OM2020Entities ent = new OM2020Entities())
            {
                RoesOrb r = null;
                try
                {
                    r = await ent.RoesOrbs.Where(p => 
                        p.Minilab.Name == minilabname).FirstOrDefaultAsync();
                }
                catch(Exception ex)
                {
                    throw new Exception("Database error", ex);
                }
                if (r == null)
                {
                    return null;
                }
                // The object is built inside the using block, so r.Minilab is read while the
                // context is still open. TempFolder maps to the minilab's OutputFolder and
                // UserName to ServerId, while RalrenoImage and IsRalrenoImage both take
                // IsRalrenoImage.
                s = new RoesSettings()
                {
                    ImageLocal = r.ImageUrlLocal,
                    ImagePassword = r.ImageUrlPassword,
                    ImageUrl = r.ImageUrl,
                    ImageUser = r.ImageUrlUser,
                    IsTest = r.IsTest,
                    LabId = r.LabId,
                    ServerUrl = r.ServerUrl,
                    TempFolder = r.Minilab.OutputFolder,
                    UserName = r.ServerId,
                    ServerPassword = r.ServerPassword,
                    Backprintid = r.Minilab.Backprint_id,
                    RalrenoImage = r.IsRalrenoImage,
                    MaxImageSize = r.Minilab.MaxFileSize,
                    IsRalrenoImage = r.IsRalrenoImage
                };



            }
            
            return s;
        }


        /// <summary>
        /// Pattern shared by the setters below: find the first RoesOrb whose minilab has this name,
        /// assign one column, save, and report the save result. If no row is found, return false
        /// without saving.
        /// </summary>
        public bool SetLabId(string minilabname, string labid)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.LabId = labid;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        /// <summary>
        /// Both Guid values go unchanged to BackPrintData.SetBackprint, and its result is returned;
        /// no context is opened here.
        /// </summary>
        public bool SetBackprintId(Guid minilabname, Guid? guid)
        {
            return BackPrintData.SetBackprint(minilabname, guid);
        }
        /// <summary>
        /// ServerId is what the reader returns as RoesSettings.UserName.
        /// </summary>
        public bool SetServerId(string minilabname, string serverId)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.ServerId = serverId;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        public bool SetIsTest(string minilabname, bool isTest)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.IsTest = isTest;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        /// <summary>
        /// This single column feeds both RalrenoImage and IsRalrenoImage in
        /// RoesOrbAllSettingsAsync, so changing it changes both.
        /// </summary>
        public bool SetIsRalrenoImage(string minilabname, bool isRalrenoImage)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.IsRalrenoImage = isRalrenoImage;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        public bool SetServerUrl(string minilabname, string serverUrl)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.ServerUrl = serverUrl;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        /// <summary>
        /// The value is stored as given and read back as ServerPassword.
        /// </summary>
        public bool SetServerPassword(string minilabname, string serverPassword)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.ServerPassword = serverPassword;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        public bool SetImageUrl(string minilabname, string imageUrl)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb != null)
                {
                    roesOrb.ImageUrl = imageUrl;
                    return MinilabData.SaveEntitities(entities);
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as the setters above, written with an early return on a missing row; the
        /// outcome is the same.
        /// </summary>
        public bool SetImageUrlUser(string minilabname, string imageUrlUser)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb == null)
                {
                    return false;
                }
                roesOrb.ImageUrlUser = imageUrlUser;
                return MinilabData.SaveEntitities(entities);
            }
        }

        public bool SetImageUrlPassword(string minilabname, string imageUrlPassword)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb == null)
                {
                    return false;
                }
                roesOrb.ImageUrlPassword = imageUrlPassword;
                return MinilabData.SaveEntitities(entities);
            }
        }

        /// <summary>
        /// Writes the minilab's OutputFolder, which RoesOrbAllSettingsAsync reads back as
        /// TempFolder. Because it looks up Minilabs directly, it succeeds even when the minilab has
        /// no RoesOrb row.
        /// </summary>
        public bool SetTempFolder(string minilabname, string folder)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                Minilab minilab = entities.Minilabs.Where(p => p.Name ==
                    minilabname).FirstOrDefault();
                if (minilab == null)
                {
                    return false;
                }
                minilab.OutputFolder = folder;
                return MinilabData.SaveEntitities(entities);
            }
        }

        /// <summary>
        /// The value is stored in the ImageUrlLocal column and read back as ImageLocal.
        /// </summary>
        public bool SetImageLocal(string minilabname, string imageLocal)
        {
            using (OM2020Entities entities = new OM2020Entities())
            {
                RoesOrb roesOrb = entities.RoesOrbs.Where(
                    p => p.Minilab.Name == minilabname).FirstOrDefault();
                if (roesOrb == null)
                {
                    return false;
                }
                roesOrb.ImageUrlLocal = imageLocal;
                return MinilabData.SaveEntitities(entities);
            }

        }


    }
}
