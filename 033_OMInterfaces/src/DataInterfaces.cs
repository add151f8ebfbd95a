using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OMInterfaces.Enums;

namespace OMInterfaces
{
    /// <summary>
    /// Product categories and their texts.
    /// </summary>
    public interface ICategories
    {
        string[] Categories();
        string[] CategoriesText(string cat);
        bool AddStandardCategories();
        bool AddCategory(string cat, string text);
        bool DeleteCategorys();
        bool DeleteCategory(string cat, string text);
        bool DeleteCategory(string cat);
    }

    /// <summary>
    /// Print formats, keyed by their job options.
    /// </summary>
    public interface IFormat
    {
        Task<Guid> FormatIdAsync(List<JobOption> jobOptions);
        Task<int> CleanUpFormats();
    }

    /// <summary>
    /// The channels of each output and the formats assigned to them.
    /// </summary>
    public interface IMinilabChannel
    {
        Task<OutputType> FindOutputAsync(Guid id);
        Task<Dictionary<Guid, OutputType>> FindOutputsAsync();
        Task<PrintItemBase> GetFormatAsync(Guid id);
        Task<PrintItemBase> GetIndexFormatAsync(Guid indexId);
        Task<IList<Guid>> GetFormatIdsAsync();
        Task<IList<FormatDisplay>> ChannelLookups();
        Task<bool> UpdateRowSourceMinilabChannel(Guid MinilabChannel_id, string newChannel);
        Task<int> UpdateRowSourceMinilabChannel(Guid MinilabId, string oldChannel, string newChannel);
        Task<(Guid, string)> AddRowSourceMinilabChannelAsync(List<JobOption> jobOptions, string minilabName, string channel, CheckOption? options, Guid? indexPrintId, double? height, double? width);
        Task<bool> DeleteFormatAsync(Guid id);
        Task<bool> DeleteFormatAsync(List<Guid> ids);
        bool IsFormatAssigned(string format);
        Task<Dictionary<string, bool>> AreFormatsAssigned(List<string> formats);
    }

    /// <summary>
    /// The printing order options read from orders.
    /// </summary>
    public interface IPrintingOrderOptions
    {
        List<PrintOrderOpt> GetOptions();
        List<string> GetOptionsGroup();
        bool DeleteAllOptionsGroup();
    }

    /// <summary>
    /// The program's settings as kept in the database for backup and restore.
    /// </summary>
    public interface ISettingsDataBackup
    {
        Task<bool> SetAllSettingsAsync(Dictionary<string, string> settingsDictionary);
        string GetUserName();
        Dictionary<string, string> GetAllSettings(bool overwrite);
    }

    /// <summary>
    /// What happened to an order folder whose files are cleared.
    /// </summary>
    public enum OrderStatusEnum
    {
        Removed
    }

    /// <summary>
    /// The size and resolution an image is scaled to for a page.
    /// </summary>
    public class ScalePage
    {
        public short? Dpi { get; set; }
        public System.Windows.Size? PageSize { get; set; }
    }
}
