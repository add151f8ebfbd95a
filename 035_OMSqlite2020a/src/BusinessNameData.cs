/*
 * Reads and updates rows of the BusinessNames table, mapping them to BusinessNameClass for
 * callers. Each method opens its own OM2020Entities context and disposes it before returning.
 * GetBusinessnames and AddName hold DbLocker.Locker for the whole call; the other methods run
 * without that lock. Writes are saved through MinilabData.SaveEntitities, and its boolean result
 * is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OMInterfaces;
using OMInterfaces.Interfaces;

namespace OMSqlite2020a
{
    public class BusinessNameData : IBusinessName
    {
        /// <summary>
        /// Enabled is exposed as IsSelected. On any database exception the error is logged and null
        /// is returned, so callers must handle null as well as an empty list from an empty table.
        /// </summary>
        public List<BusinessNameClass> GetBusinessnames()
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    try
                    {
                        // ToList runs inside the using block, so the query executes while the
                        // context is still open.
                        return (from p in ent.BusinessNames
                                select new BusinessNameClass
                                           {
                                               ID = p.Id,
                                               Name = p.Fullname,
                                               ShortName = p.Shortname,
                                               Code = p.Code,
                                               IsSelected = p.Enabled,
                                           })
                            .ToList();
                    }
                    catch (Exception ex)
                    {
                        Notify.MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// When no row has this id, FirstOrDefault yields false, so a missing id reads the same as
        /// a disabled one.
        /// </summary>
        public bool IsEnabled(Guid id)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                return (from p in ent.BusinessNames where p.Id == id select p.Enabled).FirstOrDefault();
            }
        }
        /// <summary>
        /// Returns false without saving when no row has the id; otherwise returns the save result.
        /// </summary>
        public bool SetIsEnabled(Guid id, bool enabled)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var bn = (from p in ent.BusinessNames where p.Id == id select p).FirstOrDefault();
                if (bn == null)
                {
                    return false;
                }
                bn.Enabled = enabled;
                return MinilabData.SaveEntitities(ent);
            }
        }

        /// <summary>
        /// Returns null when no row has the id.
        /// </summary>
        public string GetShortName(Guid guid)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                return (from p in ent.BusinessNames where p.Id == guid select p.Shortname).FirstOrDefault();
            }
        }

        /// <summary>
        /// Follows the same pattern as SetIsEnabled: false for an unknown id, otherwise the save
        /// result.
        /// </summary>
        public bool SetShortName(Guid id, string shortname)
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var bn = (from p in ent.BusinessNames where p.Id == id select p).FirstOrDefault();
                if (bn == null)
                {
                    return false;
                }
                bn.Shortname = shortname;
                return MinilabData.SaveEntitities(ent);
            }
        }

        /// <summary>
        /// Removes every row in one save. False means either that the table was already empty or
        /// that the save failed.
        /// </summary>
        public bool Delete()
        {
            using (OM2020Entities ent = new OM2020Entities())
            {
                var businessNames = from p in ent.BusinessNames select p;
                if (!businessNames.Any())
                {
                    return false;
                }
                foreach (var bn in businessNames)
                {
                    ent.BusinessNames.Remove(bn);
                }
                return MinilabData.SaveEntitities(ent);
            }

        }

        /// <summary>
        /// Rows are keyed by code, not by name. If the code exists, isenabled gets the stored
        /// Enabled value and the row is left unchanged. Otherwise a new enabled row is inserted,
        /// with Fullname cut to 200 characters and Shortname to 40. For example, a 50-character
        /// name is kept whole in Fullname and its first 40 characters become Shortname. Both
        /// branches return true, and a null name throws at Length.
        /// </summary>
        public bool AddName(string name, string code, out bool isenabled)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new OM2020Entities())
                {
                    if ((from p in ent.BusinessNames where p.Code == code select p).Any())
                    {
                        isenabled =
                            (from p in ent.BusinessNames where p.Code == code select p.Enabled).FirstOrDefault();
                        return true;
                    }
                    {
                        BusinessName bn = new BusinessName();
                        bn.Id = Guid.NewGuid();
                        bn.Code = code;
                        bn.Enabled = true;
                        if (name.Length > 200)
                        {
                            bn.Fullname = name.Substring(0, 200);
                        }
                        else
                        {
                            bn.Fullname = name;
                        }
                        bn.Enabled = true;
                        if (name.Length > 40)
                        {
                            bn.Shortname = name.Substring(0, 40);
                        }
                        else
                        {
                            bn.Shortname = name;
                        }

                        ent.BusinessNames.Add(bn);
                    }
                    // For a new row, isenabled carries the save result rather than a value read
                    // from the database.
                    isenabled = MinilabData.SaveEntitities(ent);
                    return true;
                }
            }
        }
    }
}
