using Notify;
using OMInterfaces;
using OMInterfaces.BackPrint;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace OMSqlite2020a
{
    public class BackPrints : IBackprintsSetData
    {
        /// <summary>
        /// The stored backprints for a setup screen's list, after a first entry with no id that
        /// stands for no backprint.
        /// </summary>
        public static async Task<List<BackprintList>> GetBackprintListAsync()
        {
            // The placeholder with a null Id comes first, and the stored backprints follow in the
            // order GetBackprints returns them.
            var list = new List<BackprintList> { new BackprintList { Id = null, Name = "None" } };
            // GetBackprints is an explicit interface implementation, so a new instance is cast to
            // the interface to call it.
            list.AddRange((await ((IBackprintsSetData)new BackPrints()).GetBackprints())
                .Select(p => new BackprintList { Id = p.Id, Name = p.Name }));
            return list;
        }

        /// <summary>
        /// Updates the backprint with this id if it exists, otherwise creates it with that id, then
        /// overwrites every stored field from the arguments. Returns a setting holding only the id
        /// and name on success, or null after logging a failed save.
        /// </summary>
        async Task<BackprintSetting> IBackprintsSetData.AddBackprintAsync(Guid id, string name, bool line1Enabled, bool line2Enabled, byte line1Value, byte line2Value, string bpLine1AText, string bpLine1BText, string bpLine2AText, string bpLine2BText, string dateFormat, string customText)
        {
            using OM2020Entities ent = new();
            Backprint br = await ent.Backprints.FirstOrDefaultAsync(p => p.Id == id);
            if (br == null)
            {
                br = new Backprint();
                br.Id = id;
                ent.Backprints.Add(br);
            }
            br.Name = name;
            br.BPLine1Value = line1Value;
            br.BPLine2Value = line2Value;
            br.BPLine1aText = bpLine1AText;
            br.BPLine1bText = bpLine1BText;
            br.BPLine2aText = bpLine2AText;
            br.BPLine2bText = bpLine2BText;
            br.CustomText = customText;
            // Both lines enabled is stored as a null Type, as GetBackprintType encodes it.
            br.Type = GetBackprintType(line1Enabled, line2Enabled);
            br.BPDateFormat = dateFormat;
            try
            {
                await ent.SaveChangesAsync();
                return new BackprintSetting(false) { Id = br.Id, Name = br.Name };
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                return null;
            }
        }

        /// <summary>
        /// Removes the backprint with this id under the shared database lock. Returns false when no
        /// row matches, otherwise the result of MinilabData.SaveEntitities.
        /// </summary>
        bool IBackprintsSetData.DeleteBackprint(Guid id)
        {
            lock (DbLocker.Locker)
            {
                using (OM2020Entities ent = new())
                {
                    var q = ent.Backprints.Where(p => p.Id == id).FirstOrDefault();

                    if (q == null) return false;

                    ent.Backprints.Remove(q);
                    return MinilabData.SaveEntitities(ent);
                }
            }
        }

        /// <summary>
        /// Loads every backprint row and maps each to a BackprintSetting with its texts, values,
        /// enabled flags and date format. Any exception is rethrown to the caller unchanged.
        /// </summary>
        async Task<List<BackprintSetting>> IBackprintsSetData.GetBackprints()
        {
            List<BackprintSetting> BPlist = new();
            using OM2020Entities ent = new();
            try
            {
                var q = await ent.Backprints.ToListAsync();
                foreach (var backprint in q)
                {
                    BackprintSetting nfc = new(false);
                    nfc.Id = backprint.Id;
                    nfc.Name = backprint.Name;
                    nfc.Line1AString = backprint.BPLine1aText;
                    nfc.Line1BString = backprint.BPLine1bText;
                    nfc.Line2AString = backprint.BPLine2aText;
                    nfc.Line2BString = backprint.BPLine2bText;
                nfc.Line1Value = backprint.BPLine1Value;
                nfc.Line2Value = backprint.BPLine2Value;
                switch (backprint.Type)
                {
                    case 0:
                        nfc.Line1Enabled = false;
                        nfc.Line2Enabled = false;
                        break;
                    case 1:
                        nfc.Line1Enabled = true;
                        nfc.Line2Enabled = false;
                        break;
                    case 2:
                        nfc.Line1Enabled = false;
                        nfc.Line2Enabled = true;
                        break;
                    default:// both lines
                        nfc.Line1Enabled = true;
                        nfc.Line2Enabled = true;
                        break;
                }
                nfc.DateFormat = backprint.BPDateFormat;
                    BPlist.Add(nfc);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return BPlist;
        }

        #region private
        private byte? GetBackprintType(bool Line1Enabled, bool Line2Enabled)
        {
            if ((Line1Enabled == false) & (Line2Enabled == true))
                return 2;
            else if ((Line1Enabled == true) & (Line2Enabled == false))
                return 1;
            else if ((Line1Enabled == false) & (Line2Enabled == false))
                return 0;
            else
                return null;
        }
        #endregion
    }
}
