/*
 * Describes one output assignment, made up of a minilab, its type, a channel, check options and an
 * optional index print, and composes them into display text through OutputDetails. The setters for
 * MinilabName, Channel, Option and IndexPrintName raise a change for OutputDetails instead of
 * their own names. MinilabType and IndexEnum raise nothing, so changing them does not refresh
 * bound text. The copy constructor duplicates another instance field by field.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using OMInterfaces;
using OMInterfaces.Enums;

namespace MeldaNia;

public sealed class PrintChannel : INotifyPropertyChanged
{
    private string _minilabName;
    private string _channel;
    private CheckOption _option;
    private string _indexPrintName;
    private OrderIndexEnum _indexEnum;

    public string MinilabName
    {
        get => _minilabName;
        set
        {
            if (value == _minilabName) return;
            _minilabName = value;
            OnPropertyChanged(nameof(OutputDetails));
        }
    }

    public string MinilabType { get; set; }

    /// <summary>
    /// Label for the channel line: type "S" reads as Print Preset, "7" as Surface, and any other
    /// value, null included, as Print channel.
    /// </summary>
    private string ChannelType => MinilabType switch
    {
        "S" => "Print Preset",
        "7" => "Surface",
        _ => "Print channel"
    };

    /// <summary>
    /// The minilab name takes its own line, while the channel part is appended without a line
    /// break, so a non-None Option lands on that same line after a space. Example: name Lab1, type
    /// "S", Channel Glossy, no index name and Option None give "Lab1", a newline, then "Print
    /// Preset: Glossy".
    /// </summary>
    public string OutputDetails
    {
        get
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(MinilabName)) sb.AppendLine(MinilabName);

            if (!string.IsNullOrEmpty(Channel))
            {
                // For type 7, Channel is used as a key into D700Media.Surfaces() and the looked-up
                // value is shown.
                if (MinilabType == "7") //channel name is Surface number
                    sb.Append($"{ChannelType}: {D700Media.Surfaces()[Channel]}");
                else if (string.IsNullOrWhiteSpace(IndexPrintName))
                    sb.Append($"{ChannelType}: {Channel}");
                else sb.Append($"{ChannelType}: {Channel} / {IndexPrintName}");
            }

            if (Option != CheckOption.None) sb.AppendLine($" {Option}");

            return sb.ToString();
        }
    }

    public string Channel
    {
        get => _channel;
        set
        {
            if (value == _channel) return;
            _channel = value;
            OnPropertyChanged(nameof(OutputDetails));
        }
    }

    public CheckOption Option
    {
        get => _option;
        set
        {
            if (value == _option) return;
            _option = value;
            OnPropertyChanged(nameof(OutputDetails));
        }
    }

    public OrderIndexEnum IndexEnum
    {
        // The stored value is kept but reported as None unless Option includes
        // LenticularIndexPrint, so turning the option back on restores it.
        get => Option.HasFlag(CheckOption.LenticularIndexPrint) ? _indexEnum : OrderIndexEnum.None;
        set => _indexEnum = value;
    }

    public string IndexPrintName
    {
        get => _indexPrintName;
        set
        {
            if (value == _indexPrintName) return;
            _indexPrintName = value;
            OnPropertyChanged(nameof(OutputDetails));
        }
    }

    public PrintChannel()
    {
    }

    public PrintChannel(PrintChannel channel)
    {
        MinilabName = channel.MinilabName;
        MinilabType = channel.MinilabType;
        Channel = channel.Channel;
        Option = channel.Option;
        // Copies the field rather than IndexEnum, so a value the getter masks to None is still
        // carried over.
        _indexEnum = channel._indexEnum;
        IndexPrintName = channel.IndexPrintName;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
