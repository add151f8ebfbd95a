/*
 * Reads and writes backprint settings in the database, opening a fresh OM2020Entities context in
 * each method. SetBackprint points a minilab row at a backprint id, or clears it with null, and
 * saves through MinilabData.SaveEntitities. The two interface methods load one Backprint row by id
 * and copy it into different result shapes. One turns the stored Type byte into line-enabled
 * flags, and the other passes it on as a number. Database errors are logged to the shared message
 * log rather than thrown.
 */
using Notify;
using OMInterfaces;
using OMInterfaces.BackPrint;
using System;
using System.Linq;

namespace OMSqlite2020a
{
    public class BackPrintData : IBackprintData
    {
        /// <summary>
        /// Links the minilab to a backprint by storing its id, and passing null unlinks it. Returns
        /// the result of the save, or false after logging an exception thrown while saving.
        /// </summary>
        internal static bool SetBackprint(Guid minilabId, Guid? guid)
        {
            using (OM2020Entities ent = new())
            {
                // The lookup and the assignment sit outside the try block, so only exceptions
                // raised while saving are logged here.
                Minilab mlab = ent.Minilabs.Where(p => p.MinilabId == minilabId).FirstOrDefault();
                mlab.Backprint_id = guid;
        
                try
                {
                    return MinilabData.SaveEntitities(ent);
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
                return false;
            }
        }

        /// <summary>
        /// Starts from a setting built with false, which is what the caller gets for an unknown id.
        /// When the row exists, its fields are copied over and Type decides which lines are
        /// enabled.
        /// </summary>
        BackprintSetting IBackprintData.GetBackprints(Guid id)
        {
            BackprintSetting nfc = new(false);
            using (OM2020Entities ent = new())
            {
                var q = ent.Backprints.Where(p => p.Id == id).FirstOrDefault();

                try
                {
                    if (q != null)
                    {
                        nfc.Id = id;
                        nfc.Name = q.Name;
                        switch (q.Type)
                        {
                            case 1:
                                nfc.Line1Enabled = true;
                                break;

                            case 2:
                                nfc.Line2Enabled = true;
                                break;

                            case 0:
                                nfc.Line1Enabled = false;
                                nfc.Line2Enabled = false;
                                break;

                            default:
                                nfc.Line1Enabled = true;
                                nfc.Line2Enabled = true;
                                break;
                        }
                        nfc.Line1Value = q.BPLine1Value;
                        nfc.Line2Value = q.BPLine2Value;
                        nfc.Line1AString = q.BPLine1aText;
                        nfc.Line1BString = q.BPLine1bText;
                        nfc.Line2AString = q.BPLine2aText;
                        nfc.Line2BString = q.BPLine2bText;
                        nfc.DateFormat = q.BPDateFormat;
                        nfc.CustomText = q.CustomText;
                        return nfc;
                    }
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                }
            }
            // Reached when no row has the id or when an error was logged, so the caller gets the
            // bare default setting.
            return nfc;
        }

        private static byte Max => 40;

        BackPrintLineData1 IBackprintData.BackprintLineSettings(Guid id)
        {
            BackPrintLineData1 lineData = new();
            var lineSettings = new System.Collections.Generic.List<BackprintLineSetting1>();
            lineData.LineSettings = lineSettings;

            using (OM2020Entities ent = new())
            {
                try
                {
                    // If no backprint has this id, q is null and the property reads below throw
                    // inside the try, so the method logs the error and returns null.
                    var q = ent.Backprints.Where(p => p.Id == id).FirstOrDefault();
                    lineSettings.Add(new BackprintLineSetting1() { Line = 1, LineAText = q.BPLine1aText, LineBText = q.BPLine1bText, LineAValue = q.BPLine1Value });
                    lineSettings.Add(new BackprintLineSetting1() { Line = 2, LineAText = q.BPLine2aText, LineBText = q.BPLine2bText, LineAValue = q.BPLine2Value });
                    lineData.Customtext = q.CustomText;
                    lineData.Dateformat = q.BPDateFormat;
                    // A null Type, which the enabled-flag mapping treats as both lines on, is
                    // passed out as 3, so a found row always yields a numeric type.
                    if (q.Type != null)
                        lineData.Type = (byte)q.Type;
                    else
                        lineData.Type = 3;

                    return lineData;
                }
                catch (Exception ex)
                {
                    MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
                    return null;
                }
            }
        }
    }
}
