/*
 * Defines storage for index print settings and logos. Index prints are addressed by Guid id and
 * logos by name. The add methods return the stored id or null, and the deletes report whether a
 * row was removed.
 */
using OMInterfaces.IndexPrint;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace OMInterfaces.MinilabInterfaces
{
    public interface IIndexPrint
    {
        Task<IList<IndexPrintSetting>> GetIndexPrintSettingsAsync();
        Task<Guid?> AddIndexPrint(Guid id, Guid minilabId, string minilabType, string name, string channel, double width, double height, bool IsMetric, Guid? logoId);
        Task<Guid?> AddLogo(string name, string fileName, byte[] bytes);
        Task<IList<LogoSetting>> GetLogos();
        Task<bool> DeleteLogo(string name);
        Task<bool> DeleteIndexPrintAsync(Guid id);
        Task<IndexPrintSetting> GetIndexPrint(Guid id);
        IndexPrintSetting GetIndexPrintNotAsync(Guid id);
        bool AnyIndexprints();
    }
}
