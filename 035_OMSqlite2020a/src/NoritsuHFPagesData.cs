/*
 * Lists the paper widths configured for one minilab, ordered by width, as NhfChannel values built
 * inside a single OM2020Entities context and returned as an array behind an IList.
 */
using System.Collections.Generic;
using System.Linq;
using OMInterfaces.MinilabInterfaces;

namespace OMSqlite2020a
{
    public class NoritsuHFPagesData : INoritsuHFPagesData
    {
        IList<NhfChannel> INoritsuHFPagesData.AvailablePaperSizes(string minilabname)
        {
            using (var context = new OM2020Entities())
            {
                var result = new List<NhfChannel>();
                var query = context.NoritsuHFWidths
                    .Where(p => p.NoritsuHFSurface.NoritsuHF.Minilab.Name == minilabname)
                    .OrderBy(p => p.Width);

                foreach (var item in query)
                {
                    // The label joins surface and width, so surface 1 with width 152 reads "(1)
                    // 152mm".
                    var channel = new NhfChannel(item.NoritsuHFSurface.Surface, item.Width, $"({item.NoritsuHFSurface.Surface}) {item.Width}mm");
                    result.Add(channel);
                }
                return result.ToArray();

            }
        }
    }
}
