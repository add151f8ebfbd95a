/*
 * Reads and clears the printing order options table. Each context is held under the shared
 * DbLocker.Locker, so these calls run one at a time with any other code that takes the same lock.
 */
using OMInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace OMSqlite2020a
{
    public class PrintingOrderOptionsData : IPrintingOrderOptions
    {
        List<PrintOrderOpt> IPrintingOrderOptions.GetOptions()
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new())
                {
                    // Returns every option as a business name and group text pair, sorted by group
                    // text.
                    return ent.PrintingOrderOptions.OrderBy(p => p.Group_text).Select(p => new PrintOrderOpt() { Business = p.Businessname, GroupText = p.Group_text }).ToList();
                }
            }
        }


        List<string> IPrintingOrderOptions.GetOptionsGroup()
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new())
                {
                    // Returns the group texts without duplicates; an empty table gives an empty
                    // list.
                    return ent.PrintingOrderOptions.OrderBy(p => p.Group_text).Select(p => p.Group_text).Distinct().ToList();
                }
            }
        }


        bool IPrintingOrderOptions.DeleteAllOptionsGroup()
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new())
                {
                    // Every row is removed regardless of its group, and the result is decided by
                    // one save through MinilabData.SaveEntitities.
                    var all = ent.PrintingOrderOptions.Select(p => p);
                    foreach (var prop in all)
                    {
                        {
                            ent.PrintingOrderOptions.Remove(prop);
                        }
                    }
                    return MinilabData.SaveEntitities(ent);
                }
            }
        }
    }
}
