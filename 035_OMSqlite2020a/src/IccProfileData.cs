/*
 * Gets and sets three ICC profile settings stored on a minilab row: the profile URI, a use-profile
 * byte and an add-profile flag. Every method finds the minilab by name in a fresh OM2020Entities
 * context and takes the first match. Setters return false when no minilab has the name, otherwise
 * the result of MinilabData.SaveEntitities, and they have no try block of their own. Getters log
 * database errors to the message log and return a default instead: null, 0 or false.
 */
using Notify;
using OMInterfaces.MinilabInterfaces;
using System;
using System.Linq;

namespace OMSqlite2020a
{
    public class IccProfileData : IIccProfileData
    {
        bool IIccProfileData.SetProfileUri(string minilabname, string uri)
        {
            using (OM2020Entities ent = new())
            {
                var q = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                if (q == null) return false;
                q.IccProfile = uri;
                return
                MinilabData.SaveEntitities(ent);
            }
        }

        string IIccProfileData.GetProfileUri(string minilabname)
        {
            using (OM2020Entities ent = new())
            {
                try
                {
                    var q = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    // An unknown name and a logged error both end at the null return below, so a
                    // null result cannot be told apart from a row that stores no profile.
                    if (q != null)
                        return q.IccProfile;
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
            }
            return null;
        }

        bool IIccProfileData.SetUseProfile(string minilabname, byte value)
        {
            using (OM2020Entities ent = new())
            {
                var q = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                if (q == null) return false;
                q.UseIccProfile = value;
                return
                MinilabData.SaveEntitities(ent);
            }
        }

        byte IIccProfileData.GetUseProfile(string minilabname)
        {
            using (OM2020Entities ent = new())
            {
                try
                {
                    var q = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    if (q != null)
                        return q.UseIccProfile;
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
            }
            // 0 covers both an unknown name and a logged error.
            return 0;
        }

        bool IIccProfileData.SetAddProfile(string minilabname, bool? value)
        {
            using (OM2020Entities ent = new())
            {
                var q = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                if (q == null) return false;
                // A null value is stored as given, and GetAddProfile reads it back as false.
                q.AddProfile = value;
                return
                MinilabData.SaveEntitities(ent);
            }
        }

        bool IIccProfileData.GetAddProfile(string minilabname)
        {
            using (OM2020Entities ent = new())
            {
                try
                {
                    var q = ent.Minilabs.Where(p => p.Name == minilabname).FirstOrDefault();
                    // AddProfile is nullable, so only a stored true gives true; null and false
                    // both give false.
                    if (q != null)
                        return q.AddProfile == true;
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
            }
            return false;
        }
    }
}
