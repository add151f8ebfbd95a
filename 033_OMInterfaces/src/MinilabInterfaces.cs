/*
 * Declares the contracts and data shapes for configuring print outputs called minilabs: a general
 * IMinilab contract for listing, adding, renaming and deleting outputs and for their shared
 * settings, plus one settings class and one data interface per output type. Most per-type
 * interfaces follow one pattern: an AllSettings read returns a settings object or fills out
 * parameters, and separate Set methods each change one value and report success as a bool. Outputs
 * are picked either by name string or by Guid id, and many setters exist in both forms. The static
 * MinilabInterfaces class holds only constants and pure functions, so no state is shared through
 * this file. The [Flags] enums pack several options into one stored number.
 */
using System;
using System.Collections.Generic;

namespace OMInterfaces.MinilabInterfaces
{
    using OMInterfaces.BackPrint;
    using OMInterfaces.Channels;
    using OMInterfaces.Enums;
    using OMInterfaces.IndexPrint;
    using OMInterfaces.Wallet;

        /// <summary>
        /// Interface for minilab setup general
        /// </summary>
        public interface IMinilab
        {
            #region CHECK IF OPTION IS SET

            /// <summary>
            /// check if option is present
            /// </summary>
            bool HasOption(string minilabname, MinilabOption minilabOption);

            /// <summary>
            /// check if option is present
            /// </summary>
            System.Threading.Tasks.Task<bool?> HasOptionAsync(string minilabname, MinilabOption minilabOption);

            /// <summary>
            /// set option in the System column
            /// </summary>
            bool SetOption(string minilabname, MinilabOption minilabOption);

            /// <summary>
            /// Remove an option from the System column
            /// </summary>
            bool RemoveOption(string minilabname, MinilabOption minilabOption);

            #endregion

            /// <summary>
            /// check if there are any minilab outputs
            /// </summary>
            System.Threading.Tasks.Task<bool> IsThereOutputsAsync();

            /// <summary>
            /// Demote pro
            /// </summary>
            void DemotePro();

            /// <summary>
            /// Get all the minilab outputs
            /// </summary>
            System.Threading.Tasks.Task<System.Collections.Generic.List<MinilabOutput>> MinilabAllOutputsAsync();

            /// <summary>
            /// Get a list of outputs
            /// </summary>
            System.Threading.Tasks.Task<System.Collections.Generic.List<MinilabDetail>> MinilabOutputs(bool isPro);

            /// <summary>
            /// Get a list of outputs
            /// </summary>
            System.Threading.Tasks.Task<System.Collections.Generic.List<MinilabDetail>> MinilabOutputsIndex();

            /// <summary>
            /// count the items
            /// </summary>
            System.Collections.Generic.Dictionary<string, bool> MinilabCountAll();

            /// <summary>
            /// CHECK IF NAME IS ALREADY USED
            /// </summary>
            /// <param name="name">name to check</param>
            /// <returns>true if there is one</returns>
            bool IsDuplicateName(string name);

            /// <summary>
            /// Add a minilab
            /// </summary>
            /// <param name="name">New minilab name</param>
            /// <param name="minilabType">Type of minilab</param>
            bool AddMinilab(string name, string minilabType, string folder);

            /// <summary>
            /// Rename minilab outputs
            /// </summary>
            bool RenameMinilab(string name, string newName);

            /// <summary>
            /// Delete a minilab output
            /// </summary>
            bool DeleteMinilab(string name);

            /// <summary>
            /// Delete all outputs given the type
            /// </summary>
            bool DeleteMinilabType(string type);

            /// <summary>
            /// Count the number of minilabs of a a specific type
            /// </summary>
            int CountMinilabType(string type);

            /// <summary>
            /// Delete wallets
            /// </summary>
            bool DeleteWallets(string name);

            /// <summary>
            /// get the folder setting
            /// </summary>
            string GetFolder(string minilabName);

            /// <summary>
            /// Get the folder location from the minilab id
            /// </summary>
            string GetFolder(Guid minilabId);

            /// <summary>
            /// Save folder
            /// </summary>
            bool SetFolder(string name, string folder);

            /// <summary>
            /// Guid-keyed overload of SetFolder; it takes the output's id instead of its name and
            /// returns the same bool.
            /// </summary>
            bool SetFolder(Guid id, string folder);

            /// <summary>
            /// Save IpAddress
            /// </summary>
            bool SetIpAddress(string name, string ipaddress);

            /// <summary>
            /// Guid-keyed overload of SetIpAddress; the address is passed as a plain string with no
            /// format imposed by this signature.
            /// </summary>
            bool SetIpAddress(Guid id, string ipaddress);

            /// <summary>
            /// save max file size
            /// </summary>
            bool SetMaxFileSize(string name, double? size);

            /// <summary>
            /// Guid-keyed overload of SetMaxFileSize; a null size is accepted by the double? type.
            /// </summary>
            bool SetMaxFileSize(Guid id, double? size);

            /// <summary>
            /// Get a list of minilabs
            /// </summary>
            /// <returns>list or null</returns>
            System.Threading.Tasks.Task<List<MinilabClassList>> ListMinilabOutputs();

            /// <summary>
            /// Get a list of minilabs from a file
            /// </summary>
            /// <returns>string of minilab</returns>
            string MinilabOutputsFromFile();

            /// <summary>
            /// get the channels
            /// </summary>
            System.Threading.Tasks.Task<List<ChData>> GetChannelsMinilab(string minilabname);

            /// <summary>
            /// get the printer data
            /// </summary>
            System.Threading.Tasks.Task<MinilabPrintData> GetMinilabPrintData(string minilabname);

            /// <summary>
            /// set ID
            /// </summary>
            bool SetIdPrintOption(string minilabName, OrderIndexEnum value);

            /// <summary>
            /// Read side of SetIdPrintOption; unlike the setter it is awaited and returns the
            /// OrderIndexEnum value itself rather than a success flag.
            /// </summary>
            System.Threading.Tasks.Task<OrderIndexEnum> GetIdPrintOption(string minilabName);

            /// <summary>
            /// The id is a nullable Guid, so callers can pass null through this signature.
            /// </summary>
            bool SetIndexPrintSetting(string minilabName, Guid? id);

            /// <summary>
            /// Read side of SetIndexPrintSetting; a null result is possible by the Guid? type, and
            /// callers must handle it.
            /// </summary>
            System.Threading.Tasks.Task<Guid?> GetIndexPrintSetting(string minilabName);

            /// <summary>
            /// Takes the output by name, while several other setters here also have a Guid form;
            /// this one has only the name form.
            /// </summary>
            bool SetClearOutput(string minilabName, bool clearSetting);
        }

        /// <summary>
        /// Row model for a checkbox list: an id, a display name and whether the row is ticked.
        /// </summary>
        public class CheckedListItem
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public bool IsChecked { get; set; }

            /// <summary>
            /// Declaring this constructor removes the implicit parameterless one, so each instance
            /// must be built with all three values, e.g. new CheckedListItem(id, "A", false); the
            /// properties stay settable afterwards.
            /// </summary>
            public CheckedListItem(Guid id, string name, bool ischecked)
            {
                Id = id;
                Name = name;
                IsChecked = ischecked;
            }
        }

        /// <summary>
        /// Output row whose IComparable implementation lets List&lt;MinilabDetail&gt;.Sort() order
        /// rows by type code alone.
        /// </summary>
        public class MinilabDetail : IComparable<MinilabDetail>
        {
            public string Name { get; set; }
            public string MinilabType1 { get; set; }
            public Guid MinilabId { get; set; }
            /// <summary>
            /// Orders by MinilabType1 only; Name and MinilabId are ignored, so two rows of the same
            /// type compare as 0 and their order after an unstable sort is not fixed.
            /// </summary>
            public int CompareTo(MinilabDetail other)
            {
                // Same reference gives 0 and a null other gives 1, so this instance sorts after
                // null; otherwise an ordinal compare runs, e.g. "N" against "P" is negative,
                // digits sort before letters, and a null MinilabType1 sorts before any string.
                return ReferenceEquals(this, other) ? 0 : (other == null ? 1 : string.Compare(MinilabType1, other.MinilabType1, StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// outputs
        /// </summary>
        public class MinilabOutput
        {
            /// <summary>
            /// Type code shared by every entry in MinilabDictionary.
            /// </summary>
            public string Type;
            /// <summary>
            /// Created with the object, so it is never null unless replaced; keys are Guids, so one
            /// id can map to only one name.
            /// </summary>
            public Dictionary<Guid, string> MinilabDictionary = new Dictionary<Guid, string>();
	  }
	  
	  /// <summary>
	  /// Flat record of name, type code and output folder; all three are public fields with no
	  /// defaults, so they start as null.
	  /// </summary>
	  public class MinilabClassList
        {
            public string Name;
            public string MinilabType2;
            public string OutputFolder;
        }

    /// <summary>
    /// Holds only constants and stateless lookups, so its members can be called from any thread
    /// without setup.
    /// </summary>
    public static class MinilabInterfaces
    {
        /// <summary>
        /// class for all minilab output characters
        /// </summary>
        public const string AllMinilabTypes = "NHJPRFABZDWEICTLS2MO7";

        /// <summary>
        /// Lower end of a range whose upper end is MaxMPixSize (3 to 99). Const values are baked
        /// into every assembly that uses them, so a change only reaches other assemblies when they
        /// are rebuilt.
        /// </summary>
        public const int MinMPixSize = 3;

        /// <summary>
        /// Upper end of the range begun by MinMPixSize; no check in this file enforces the range.
        /// </summary>
        public const int MaxMPixSize = 99;

        /// <summary>
        /// The description for the letter
        /// </summary>
        /// <param name="name">1st letter required</param>
        /// <returns>description</returns>
        public static string MinilabDescription(string name)
        {
            // Null or empty input returns null, while an unknown character returns the empty
            // string, so callers see two different empty outcomes. Only the first character is
            // used: "N123" is looked up as 'N'.
            return string.IsNullOrEmpty(name) ? null : MinilabDescription(name[0]);
        }

        /// <summary>
        /// Return the minilab description
        /// </summary>
        /// <param name="name">The first character</param>
        /// <returns>description</returns>
        public static string MinilabDescription(char name)
        {
            // Matching is case-sensitive, so 'n' falls to the default case. Not every character
            // listed in AllMinilabTypes has a case here: 'E' also reaches the default.
            switch (name)
            {
                case 'N':
                    return "Noritsu";
                case 'H':
                    return "Noritsu Hot Folder";
                case 'J':
                    return "Fuji Jobmaker";
                case 'P':
                    return "Fuji PIC";
                case 'R':
                    return "Fuji PIC Pro";
                case 'F':
                    return "Fuji C8/MS13";
                case 'A':
                    return "Pdf";
                case 'B':
                    return "PdfPress";
                case 'D':
                    return "Agfa";
                case 'W':
                    return "Windows printer";
                case 'C':
                    return "ZBE Workstream";
                case 'T':
                    return "Wallets";
                case 'L':
                    return "Frontline hotfolder";
                case 'S':
                    return "Epson Order Controller DPOF";
                case '2':
                    return "Kodak DP2";
                case 'M':
                    return "Imageflow";
                case 'O':
                    return "RoesOrb";
                case '7':
                    return "SLD Printer Connector";
                case 'I':
                    return "Ignore";
                case 'Z':
                    return "Hot folder";
                // Unknown codes give "" rather than null, so callers can show the result without a
                // null check.
                default:
                    return "";
            }
        }

        /// <summary>
        /// The paper widths available
        /// </summary>
        public static int[] Widths()
        {
            // A new array is built on each call, so a caller that sorts or edits it does not
            // change what later callers get; the 11 values are in ascending order.
            return new[] { 89, 95, 102, 120, 127, 152, 165, 178, 203, 254, 305 };
        }

    }

        /// <summary>
        /// Yes is 0, so default(PicOptimise) and an uninitialised field mean Yes, not Notset;
        /// Notset has to be assigned explicitly as 2.
        /// </summary>
        public enum PicOptimise // Fuji PIC
        {
            Yes = 0,
            No = 1,
            Notset = 2
        }

        #region DARKROOM

        /// <summary>
        /// Settings bundle for one output, keyed by MinilabId and returned by
        /// IDarkroomData.GetDarkroomSettings.
        /// </summary>
        public class DarkroomSetting
        {
            public string Folder { get; set; }
            public string Media { get; set; }
            public Guid MinilabId { get; set; }
            public string IccProfileUrl { get; set; }
            /// <summary>
            /// Fully qualified because the ProfileOption type lives in another namespace that this
            /// file does not import.
            /// </summary>
            public ImageInterfaces.IccProfiles.ProfileOption ProfileOption { get; set; }
            public bool AddProfile { get; set; }
        }

        /// <summary>
        /// Reads the whole settings bundle in one call and saves a single field (Media) separately.
        /// </summary>
        public interface IDarkroomData
        {
            /// <summary>
            /// Awaited read of every Darkroom setting for one output id.
            /// </summary>
            System.Threading.Tasks.Task<DarkroomSetting> GetDarkroomSettings(Guid minilabId);

            /// <summary>
            /// Saves only the media string; the other DarkroomSetting fields are untouched by this
            /// signature.
            /// </summary>
            System.Threading.Tasks.Task<bool> SaveMedia(Guid id, string media);
        }

        #endregion

        #region DATABASE INTERFACE

        #region PDF FOLDER

        /// <summary>
        /// Read model for IPdfData.PdfAllSettings; the nullable bools let a setting be unset as
        /// well as true or false.
        /// </summary>
        public class PdfSettings
        {
            /// <summary>
            /// Null, true and false are three distinct states; SetUsePages only takes a plain bool,
            /// so it cannot write null back.
            /// </summary>
            public bool? Usepages;
            public bool? Usefolders;
            /// <summary>
            /// Not nullable, so an unset value reads as PdfOption.None (0).
            /// </summary>
            public PdfOption Options;
        }

        /// <summary>
        /// Page record whose Margin and Units are strings, so any number parsing is left to the
        /// code that reads them.
        /// </summary>
        public class PdfRecord
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Channel { get; set; }
            public string Margin { get; set; }
            public string Units { get; set; }
        }

        /// <summary>
        /// interface for PDF Folder Access
        /// </summary>
        public interface IPdfData
        {
            /// <summary>
            /// Single awaited read returning every PDF setting for the named output.
            /// </summary>
            System.Threading.Tasks.Task<PdfSettings> PdfAllSettings(string minilabname);

            /// <summary>
            /// Each setter changes one field of PdfSettings for the named output and returns
            /// whether the save succeeded.
            /// </summary>
            bool SetUsePages(string minilabname, bool value);
            bool SetUseFolders(string minilabname, bool value);
            /// <summary>
            /// The PdfOption value is a flag set, so callers pass the combined bits, e.g. ForceQty
            /// | Invert = 0x3.
            /// </summary>
            bool SetOption(string minilabname, PdfOption value);
        }

        /// <summary>
        /// interface for the PDF pages
        /// </summary>
        public interface IPdfPagesData
        {
            /// <summary>
            /// Awaited list of channels for the named output.
            /// </summary>
            System.Threading.Tasks.Task<List<ChData>> GetChannels(string minilabname);

            /// <summary>
            /// Deletes pages by channel string; the overload below deletes by a list of ids.
            /// </summary>
            bool DeletePage(string channel);

            /// <summary>
            /// Deletes every page whose id is in the list; an empty list is allowed by the
            /// signature.
            /// </summary>
            bool DeletePage(List<Guid> ids);

            /// <summary>
            /// The decimal? and double? overloads differ only in margin type, so a call with a
            /// literal null margin cannot pick one and will not compile; callers must cast, e.g.
            /// (decimal?)null.
            /// </summary>
            bool SavePage(string channel, decimal? margin, string units);

            /// <summary>
            /// Double form of the channel-based save; see the overload above for the null-margin
            /// rule.
            /// </summary>
            bool SavePage(string channel, double? margin, string units);

            /// <summary>
            /// Size-based save; integer arguments such as SavePage(10, 15, 1m, "in") convert
            /// equally well to decimal and double, so typed values (10m or 10.0) are needed to
            /// choose an overload.
            /// </summary>
            bool SavePage(decimal width, decimal height, decimal? margin, string units);

            /// <summary>
            /// Double form of the size-based save.
            /// </summary>
            bool SavePage(double width, double height, double? margin, string units);

            /// <summary>
            /// Turns one page on or off for the named output by page id.
            /// </summary>
            bool SetPage(string minilabname, Guid pageid, bool setting);

            /// <summary>
            /// Synchronous list of every stored page record.
            /// </summary>
            List<PdfRecord> GetPages();
        }

        /// <summary>
        /// Bit flags combined with |; several names alias the same bit, and Enum.ToString on such a
        /// value may return any one of the aliases.
        /// </summary>
        [Flags]
        public enum PdfOption
        {
            /// <summary>
            /// Zero means no option; HasFlag(None) is always true, so test for None with ==
            /// instead.
            /// </summary>
            None = 0x0,
            ForceQty = 0x1,
            Invert = 0x2,
            UseRalrenoPage = 0x4,
            // The bits below equal the MinilabOption bits of the same meaning.
            none = None,
            forceqty = ForceQty,
            invert = Invert,
            dakispage = UseRalrenoPage,
            UseQuantityOne = ForceQty,
            InvertOnEveryOther = Invert,
            UsePageSize = UseRalrenoPage,
            /// <summary>
            /// Bit 28; EliminateQuantityOnId shares it, so PDFbarcode | collate = 0x10080000.
            /// </summary>
            collate = 0x10000000,
            EliminateQuantityOnId = collate,
            /// <summary>
            /// PDFaddRef through PDFshowNumPages take bits 18 to 21, so all four together are
            /// 0x3C0000.
            /// </summary>
            PDFaddRef = 0x40000,
            PDFbarcode = 0x80000,
            PDFbarText = 0x100000,
            PDFshowNumPages = 0x200000
        }

        #endregion
        #region AGFA

        /// <summary>
        /// Flat settings record returned by IAgfa.AgfaAllSettings; most fields are nullable so an
        /// unset value differs from a stored false or zero.
        /// </summary>
        public class AgfaSettings
        {
            public string minilabName;
            public string Folder;
            public Guid? Backprintid;
            public bool? Dtfs;
            public string Dealername;
            public string IpAddress;
            public bool? FolderSetup;
            /// <summary>
            /// Byte range limits the border value to 0–255.
            /// </summary>
            public byte? Border;
            public int? MachineNumber;
            public string Port;
            public double? MaxFileSize;
        }
        
        /// <summary>
        /// Agfa Surfaces
        /// </summary>
        public enum AgfaSurfaces
        {
            /// <summary>
            /// DontCare is 0, so default(AgfaSurfaces) means DontCare; each Description attribute
            /// holds display text that can differ from the member name, e.g. SmoothLuster shows as
            /// "Smooth/Luster".
            /// </summary>
            [System.ComponentModel.Description("Dont Care")]DontCare = 0,
            [System.ComponentModel.Description("Other")]Other = 1,
            [System.ComponentModel.Description("Matte")]Matte = 2,
            [System.ComponentModel.Description("Semi Matte")]SemiMatte =  3,
            [System.ComponentModel.Description("Glossy")]Glossy = 4,
            [System.ComponentModel.Description("Smooth/Luster")]SmoothLuster = 5,
            [System.ComponentModel.Description("Ultra Smooth/HiLuster")]UltraSmoothHiLuster = 6,
            [System.ComponentModel.Description("Fine Grained/Luster")]FineGrainedLuster = 7,
            [System.ComponentModel.Description("Silk")]Silk = 8,
            [System.ComponentModel.Description("Luster")]Luster = 9,
            [System.ComponentModel.Description("Deep Matte")]DeepMatte = 10,
            [System.ComponentModel.Description("High Gloss")]HighGloss = 11
        }

        /// <summary>
        /// Interface to handle the Agfa Settings
        /// </summary>
        public interface IAgfa
        {
            /// <summary>
            /// Returns int keys with string values, matching the numeric values and Description
            /// text of AgfaSurfaces.
            /// </summary>
            Dictionary<int,string> AgfaSurfacesDict();

            /// <summary>
            /// Name-keyed read of all Agfa settings; the overload below reads by id.
            /// </summary>
            AgfaSettings AgfaAllSettings(string minilabname);

            /// <summary>
            /// Id-keyed form of AgfaAllSettings returning the same AgfaSettings shape.
            /// </summary>
            AgfaSettings AgfaAllSettings(Guid minilabId);

            /// <summary>
            /// Keyed by Guid while the other setters use the name; a null id is allowed by Guid?.
            /// </summary>
            bool SetBackprintId(Guid minilabId, Guid? id);

            bool SetDtfs(string minilabname, bool dtfs);

            bool SetDealerName(string minilabname, string dealername);

            /// <summary>
            /// The only getter besides AgfaAllSettings, for reading the dealer name alone.
            /// </summary>
            string GetDealerName(string minilabname);

            bool SetFolderSetup(string minilabname, bool folderSetup);

            /// <summary>
            /// Takes byte?, matching AgfaSettings.Border, so a null border can be passed.
            /// </summary>
            bool SetBorder(string minilabname, byte? border);
        }

        /// <summary>
        /// One selectable paper width; IsSelected starts false.
        /// </summary>
        public class AgfaPaperList
        {
            public int Width { get; set; }
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// get lists with the settings in
        /// </summary>
        public interface IAgfaPaperData
        {
            /// <summary>
            /// get a list of the sizes available
            /// </summary>
            int[] Widths();

            /// <summary>
            /// list
            /// </summary>
            AgfaPaperList[] WidthsList();

            /// <summary>
            /// list of paper sizes
            /// </summary>
            AgfaPaperList[] GetAgfaPaperLists(string minilabname);

            /// <summary>
            /// list of widths
            /// </summary>
            AgfaPaperList[] GetAgfaPaperLists(string minilabname, int surface);

            /// <summary>
            /// set the list
            /// </summary>
            bool SetAgfaPaperLists(string minilabname, int surface, string surfaceName, List<int> agfaPaperLists, out int del);

            /// <summary>
            /// list of available sizes
            /// </summary>
            AgfaChannel[] AvailablePaperSizes(string minilabname);
        }

        /// <summary>
        /// typle of widths
        /// </summary>
        public class AgfaChannel
        {
            /// <summary>
            /// Sets all four fields, so an AgfaChannel built here has none left null unless null
            /// strings are passed.
            /// </summary>
            public AgfaChannel(int surface, string surfaceName, int width, string description)
            {
                Surface = surface;
                SurfaceName = surfaceName;
                Width = width;
                Description = description;
            }

            public int Surface;

            public string SurfaceName;

            public int Width;

            /// <summary>
            /// description
            /// </summary>
            public string Description;
        }

        #endregion
        #region NORITSU

        /// <summary>
        /// Settings read for a Noritsu hot folder output; lowercase public fields, most nullable.
        /// </summary>
        public class NoritsuHfSettings
        {
            public Guid? backprintid;
            public double? border;
            public bool? cmsflag;
            public bool? deleteimage;
            public NoritsuPageFitting? noritsuPageFitting;
            public double? maxFileSize;
            /// <summary>
            /// Not nullable, so it reads false when never set.
            /// </summary>
            public bool TriggerTxt;
        }

        /// <summary>
        /// Noritsu page fitting for HF
        /// </summary>
        public enum NoritsuPageFitting
        {
            /// <summary>
            /// Crop is 0, so default(NoritsuPageFitting) is Crop; the settings field is nullable so
            /// unset differs from Crop.
            /// </summary>
            Crop,
            Shrink,
            Real
        }

        /// <summary>
        /// Class for Noritsu Hot Folder Paper Sizes
        /// </summary>
        public class NoritsuHfPaperList
        {
            /// <summary>
            /// Same shape as AgfaPaperList, with IsSelected backed by a private field.
            /// </summary>
            public int Width { get; set; }
            private bool _isSelected;

            /// <summary>
            /// The accessor only stores and returns the field; no change notification or check
            /// runs.
            /// </summary>
            public bool IsSelected
            {
                get => _isSelected;
                set => _isSelected = value;
            }
        }

        public interface INoritsuHFPagesData
        {
            /// <summary>
            /// Returns channels built with NhfChannel, whose constructor leaves SurfaceName null.
            /// </summary>
            IList<NhfChannel> AvailablePaperSizes(string minilabname);
        }

        public interface INoritsuHotFolder
        {
            /// <summary>
            /// Synchronous read; the two async overloads below take a name or an id.
            /// </summary>
            NoritsuHfSettings NoritsuHFAllSettings(string minilabname);

            /// <summary>
            /// Awaited name-keyed read of the same settings.
            /// </summary>
            System.Threading.Tasks.Task<NoritsuHfSettings> NoritsuHFAllSettingsAsync(string minilabname);

            /// <summary>
            /// Awaited id-keyed read; the overload is chosen by whether a string or a Guid is
            /// passed.
            /// </summary>
            System.Threading.Tasks.Task<NoritsuHfSettings> NoritsuHFAllSettingsAsync(Guid minilabId);

            NoritsuHfPaperList[] GetNoritsuPaperLists(string minilabname, int surface);

            /// <param name="surfaceName">int value of dropdown</param>
            bool SetNhfPaperLists(string minilabname, byte surface, int surfaceName, List<int> nhfPaperLists);

            /// <summary>
            /// Keyed by Guid, while the other setters use the name; null clears by the Guid? type.
            /// </summary>
            bool SetBackprint(Guid minilabId, Guid? guid);

            /// <summary>
            /// Takes a non-nullable enum, so it cannot store the null state that NoritsuHfSettings
            /// allows.
            /// </summary>
            bool SetFitting(string minilabname, NoritsuPageFitting noritsuPageFitting);

            /// <summary>
            /// Surface is a byte here, while SetNhfPaperLists and GetNoritsuPaperLists use other
            /// integer types for it.
            /// </summary>
            bool SetSurface(string minilabname, byte surface);

            /// <summary>
            /// The first argument picks which boolean setting is written, so one method serves
            /// several flags.
            /// </summary>
            bool SetBool(string item, string minilabname, bool CmsFlag);

            /// <summary>
            /// Same null ambiguity as PDF SavePage: a literal null border needs a cast to decimal?
            /// or double?.
            /// </summary>
            bool SetBorder(string minilabname, decimal? border);

            /// <summary>
            /// Double form of SetBorder, matching the double? border field of NoritsuHfSettings.
            /// </summary>
            bool SetBorder(string minilabname, double? border);
        }

        /// <summary>
        /// Class for Noritsu Hot Folder Paper Sizes
        /// </summary>
        public class NhfChannel
        {
            /// <summary>
            /// Sets Surface, Width and Description only; SurfaceName stays null until assigned
            /// separately.
            /// </summary>
            public NhfChannel(int surface, int width, string description)
            {
                Surface = surface;
                Width = width;
                Description = description;
            }

            /// <summary>
            /// Numeric surface code passed to the constructor.
            /// </summary>
            public int Surface;

            /// <summary>
            /// Never set by the constructor.
            /// </summary>
            public string SurfaceName;

            public int Width;

            public string Description;
        }

        /// <summary>
        /// Settings read plus three setters for networked Noritsu outputs.
        /// </summary>
        public interface INoritsuNet
        {
            /// <summary>
            /// Awaited read by id; NoritsuNetSettings comes from an imported namespace.
            /// </summary>
            System.Threading.Tasks.Task<NoritsuNetSettings> NoritsuNetAllSettings(Guid minilabId);

            bool SetBackprint(Guid minilabId, Guid? guid);

            /// <summary>
            /// bool? lets callers pass null as well as true or false.
            /// </summary>
            bool SetExtendedOrder(string minilabname, bool? extendedOrder);

            /// <summary>
            /// Takes a byte named customerinfo although the method is AutoCorrect; use the names as
            /// they stand.
            /// </summary>
            bool SetAutoCorrect(string minilabname, byte customerinfo);
		}

        #endregion
        #region FUJIPIC

        /// <summary>
        /// Read model for Fuji PIC outputs; IndexEnum is not nullable, so it holds the enum's zero
        /// value when unset.
        /// </summary>
        public class FujiPicSettings
        {
            public string Name;
            public string formatLocation;
            public string imagefolder;
            public bool? sparseoutput;
            public double? maxImageSize;
            public bool? autocorrect;
            public OrderIndexEnum IndexEnum;
        }

        public interface IFujiPic
        {
            /// <summary>
            /// Every method here is keyed by output id rather than name.
            /// </summary>
            System.Threading.Tasks.Task<FujiPicSettings> FujiPicAllSettings(Guid minilabId);

            bool SetFormatLocation(Guid minilabId, string formatLocation);
            /// <summary>
            /// The argument is named kiosktype but is written as the sparse output flag.
            /// </summary>
            bool SetSparseOutput(Guid minilabId, bool? kiosktype);
            bool SetAutocorrect(Guid minilabId, bool? autocorrect);
        }

        /// <summary>
        /// Read model for PIC Pro outputs; Release is a plain bool and option is a nullable
        /// MinilabOption.
        /// </summary>
        public class FujiPicProSettings
        {
            public string Minilabname;
            public string FormatLocation;
            public Guid? Backprintid;
            public string Imagefolder;
            public string Mergefolder;
            public string Orderfolder;
            public string TempFolder;
            public string Version;
            public bool Release;
            /// <summary>
            /// Null means no option value was stored, which differs from a stored zero value.
            /// </summary>
            public MinilabOption? option;
        }

        public interface IFujiPicPro
        {
            /// <summary>
            /// Awaited read by id; all setters below also take the id.
            /// </summary>
            System.Threading.Tasks.Task<FujiPicProSettings> FujiPicProAllSettingsAsync(Guid minilabId);

            bool SetFormatLocation(Guid minilabId, string formatLocation);

            /// <summary>
            /// Null guid is allowed by the signature.
            /// </summary>
            bool SetBackprint(Guid minilabId, Guid? guid);
            bool SetOrderFolder(Guid minilabId, string orderfolder);
            bool SetImageFolder(Guid minilabId, string imagefolder);
            bool SetMergeFolder(Guid minilabId, string mergefolder);
            bool SetTempFolder(Guid minilabId, string tempFolder);
            bool SetVersion(Guid minilabId, string version);
            /// <summary>
            /// Plain bool, matching the non-nullable Release field.
            /// </summary>
            bool SetRelease(Guid minilabId, bool release);
        }

        #endregion
        #region FROTLINE

        /// <summary>
        /// Frontline settings are returned through out parameters instead of a settings object.
        /// </summary>
        public interface IFrontlineData
        {
            /// <summary>
            /// The bool return reports success, and the out values are the settings; maxImageSize
            /// is decimal? here while most other outputs use double?.
            /// </summary>
            bool FrontlineAllSettings(string minilabname, out Guid? backprintid, out bool? remove, out string device, out decimal? maxImageSize);

            /// <summary>
            /// bool? allows passing null for the remove flag.
            /// </summary>
            bool SetRemoveOrder(string minilabname, bool? remove);
            bool SetBackprintId(Guid minilabId, Guid? id);
        }

        #endregion
        #region FUJIC8

        /// <summary>
        /// Numeric values 0–5 are fixed explicitly, so reordering members does not change stored
        /// numbers.
        /// </summary>
        public enum PageFill
        {
            None = 0,
            Fit = 1,
            Fill = 2,
            CropFill = 3,
            UseRatio = 4,
            FitAndEven = 5
        }

        /// <summary>
        /// FREE is 0 and is the default; AllSettings reports this as a byte, so
        /// (byte)C8Backprint.Calendar is 3.
        /// </summary>
        public enum C8Backprint
        {
            FREE = 0,
            FILE = 1,
            NONE = 2,
            Calendar = 3,
            Ignore = 4
        }

        public interface IFujiC8
        {
            /// <summary>
            /// Ten out parameters against seven in the overload below, so the count alone picks the
            /// overload even with out var.
            /// </summary>
            bool FujiC8AllSettings(string minilabname, out Guid? backprintid, out string device, out string devicefileloc,
                out string[] devices, out bool? dscchk, out byte c8backprint, out byte fitfill, out string server, out double? maxSize);

            /// <summary>
            /// Shorter form without the device list and file location; maxSize is decimal? here but
            /// double? in the longer form.
            /// </summary>
            bool FujiC8AllSettings(string minilabname, out Guid? backprintid, out string device, out bool? dscchk,
                out byte c8backprint, out byte fitfill, out string server, out decimal? maxSize);
            /// <summary>
            /// Reads only the device-related values; FujiC8SaveDeviceSettings writes the same four
            /// back.
            /// </summary>
            bool FujiC8DeviceSettings(string minilabname, out string device, out string devicefileloc, out string[] devices, out string server);
            /// <summary>
            /// Mirror of FujiC8DeviceSettings, taking the same four values as inputs.
            /// </summary>
            bool FujiC8SaveDeviceSettings(string minilabname, string device, string devicefileloc, string[] devices, string server);

            /// <summary>
            /// Returns the device list alone; GetDevice below returns the single selected device.
            /// </summary>
            string[] GetDevices(string minilabname);

            bool SetBackprint(Guid minilabId, Guid? guid);
            string GetDevice(string minilabname);

            bool SetDevice(string minilabname, string device);
            bool SetDSCChk(string minilabname, bool DSCChk);
            /// <summary>
            /// Takes the enum while the AllSettings reads return a byte, so callers cast between
            /// them.
            /// </summary>
            bool SetC8Backprint(string minilabname, C8Backprint c8backprint);
            /// <summary>
            /// Same enum-versus-byte split as the backprint setting, using PageFill for fitfill.
            /// </summary>
            bool SetC8FitFill(string minilabname, PageFill c8fitfill);
            bool SetServer(string minilabname, string server);
            bool SetDeviceFileLoc(string minilabname, string deviceFileLoc);
        }
        #endregion
        #region FUJIJOB

        /// <summary>
        /// Fujijob interface for the fujijobs general settings
        /// </summary>
        public interface IFujiJobData
        {
            /// <summary>
            /// Awaited read of all Fuji job settings by id; every setter below is also id-keyed.
            /// </summary>
            System.Threading.Tasks.Task<FujiJobSettings> FujiJobAllSettings(Guid minilabID);

            bool SetBackprint(Guid minilabId, Guid? guid);
            bool SetSurface(Guid minilabId, string surface);
            bool SetPrinter(Guid minilabId, string printer);
            bool SetAutocorrect(Guid minilabId, bool? autocorrect);
            bool SetFormatLocation(Guid minilabId, string formatLocation);
            bool SetImageFolder(Guid minilabId, string imageFolder);
            /// <summary>
            /// bool? so null can be passed for the CD flag.
            /// </summary>
            bool SetCD(Guid minilabId, bool? cd);
            bool SetCdStagingFolder(Guid minilabId, string cDStagingFolder);
        }

        /// <summary>
        /// Class for Fuji Job Settings
        /// </summary>
        public class FujiJobSettings
        {
            /// <summary>
            /// Read model for Fuji job outputs; splitJobs is a plain bool, so it reads false when
            /// never stored.
            /// </summary>
            public string Name;
            public Guid? backprintid;
            public string surface;
            public string printer;
            public bool? autocorrect;
            public string imageFolder;
            public string formatLocation;
            public bool? cd;
            public string cDStagingFolder;
            public double? maxImageSize;
            public bool? clearFolders;
            public bool splitJobs;
            /// <summary>
            /// Not nullable, so it holds the enum's zero value when unset.
            /// </summary>
            public OrderIndexEnum IndexPrintEnum;
        }

        #endregion
        #region WINPRINTER
        /// <summary>
        /// Read model for Windows printer outputs; Printmode and IndexPrintEnum are int? rather
        /// than enums, so callers cast them.
        /// </summary>
        public class WinPrinterSettings
        {
            public string PrinterName;
            public int? Printmode;
            public int? IndexPrintEnum;
            /// <summary>
            /// List of page settings; no initializer, so it is null until assigned.
            /// </summary>
            public List<IWinPrinterPageSetting> Pagenames;
        }

        /// <summary>
        /// Default is 0, so an unset value means Default; IWinPrinter.SetPrint takes this enum.
        /// </summary>
        public enum PrintOptions
        {
            Default = 0,
            Hold = 1,
            Permissive = 2
        }

        /// <summary>
        /// The Windows Printer Pages
        /// </summary>
        public interface IWinPrinterPageSetting
        {
            /// <summary>
            /// Settable members so any class implementing this can be filled by a data layer.
            /// </summary>
            Guid Id { get; set; }
            string Name { get; set; }
            int SchemaNumber { get; set; }
            int? Mode { get; set; }
        }

        /// <summary>
        /// Additional options to modify how the devmode is printed such as cropmarks or splitting
        /// </summary>
        [Flags]
        public enum WinPrinterMode : byte
        {
            /// <summary>
            /// The type is a byte, and the eight flags below use every bit, so all set is 0xFF
            /// (255).
            /// </summary>
            None = 0,
            /// <summary>
            /// Flags combine with |, e.g. Invert | CropMarks = 0x5.
            /// </summary>
            Invert = 0x1,
            Fill = 0x2,
            CropMarks = 0x4,
            Split = 0x8,
            Center = 0x10,
            Collate = 0x20,
            PageNumbers = 0x40,
            /// <summary>
            /// Highest bit of the byte; no further flag fits without widening the underlying type.
            /// </summary>
            Reverse = 0x80,
            // The names the printing code reads the setup screen's bits by.
            Crop = Fill,
            /// <summary>
            /// Alias of Center (0x10), so AutoCentre and Center test as the same bit.
            /// </summary>
            AutoCentre = Center
        }

        public interface IWinPrinter
        {
            /// <summary>
            /// Awaited read by output id returning printer name, mode and pages together.
            /// </summary>
            System.Threading.Tasks.Task<WinPrinterSettings> WinPrinterPagesAllSettingsAsync(Guid minilabId);

            /// <summary>
            /// Writes the PrintOptions value for the output.
            /// </summary>
            bool SetPrint(Guid minilabId, PrintOptions printmode);
        }


        public interface IWinPrinterPagesData
        {
            /// <summary>
            /// Deletes one page chosen by output id, printer name and page name.
            /// </summary>
            System.Threading.Tasks.Task<bool> DeletePage(Guid minilabId, string printername, string name);

            /// <summary>
            /// Stores raw devmode bytes with a schema number; the bytes are passed through as
            /// given.
            /// </summary>
            bool SaveDevMode(Guid minilabId, Guid pageId, string name, byte[] devmode, int schemaNumber, string printerName);

            /// <summary>
            /// The argument is named invert but is a whole WinPrinterMode, so several flags can be
            /// saved at once.
            /// </summary>
            bool SaveOptionMode(Guid minilabId, string name, WinPrinterMode invert);

            /// <summary>
            /// Returns the stored bytes and, through out parameters, the schema number and mode
            /// flags saved with them.
            /// </summary>
            byte[] GetDevMode(Guid minilabId, string printerName, string name, out int schema, out WinPrinterMode winPrinterMode);

            /// <summary>
            /// Awaited list of page names for the output.
            /// </summary>
            System.Threading.Tasks.Task<IList<string>> GetPages(Guid minilabId);
        }

        #endregion
        #region WORKSTREAM

        /// <summary>
        /// interface for workstream folders
        /// </summary>
        public interface IWorkStreamData
        {
            /// <summary>
            /// Synchronous read; FolderDatas below gives just the folder list asynchronously.
            /// </summary>
            WorkStreamSettings WorkstreamAllSettings(string minilabname);

            bool SetTiff(string minilabName, bool tiff);

            /// <summary>
            /// Awaited list of folder entries for the named output.
            /// </summary>
            System.Threading.Tasks.Task<IList<WsFolderData>> FolderDatas(string minilabname);

            /// <summary>
            /// Adds a folder under a short name; DeleteFolder removes it by that short name.
            /// </summary>
            bool AddFolder(string minilabname, string path, string shortname);

            /// <summary>
            /// Deletion is by short name, not by the ID in WsFolderData.
            /// </summary>
            bool DeleteFolder(string minilabname, string shortname);
        }

        /// <summary>
        /// WriteTiff is a plain bool; folderDatas has no initializer and stays null until assigned.
        /// </summary>
        public class WorkStreamSettings
        {
            public string Folder;
            public bool WriteTiff;
            public List<WsFolderData> folderDatas;
        }

        /// <summary>
        /// One folder entry; ID, owning output name, full path and short name.
        /// </summary>
        public class WsFolderData
        {
            public Guid ID { get; set; }
            public string MinilabName { get; set; }
            public string Path { get; set; }
            public string ShortName { get; set; }
        }

        #endregion
        #region EPSON DPOF

        /// <summary>
        /// ClearOutput and Options are nullable, so unset differs from false or a zero option
        /// value.
        /// </summary>
        public class EpsonSettings
        {
            public string Folder;
            public double? MaxFileSize;
            public bool? ClearOutput;
            public MinilabOption? Options;
        }

        /// <summary>
        /// Settings read plus order number access for Epson DPOF outputs.
        /// </summary>
        public interface IEpsonDpof
        {
            /// <summary>
            /// Awaited read by output id.
            /// </summary>
            System.Threading.Tasks.Task<EpsonSettings> EpsonDpofSettings(Guid minilabId);

            /// <summary>
            /// Gets an order number string and associated order number
            /// </summary>
            /// <returns>order number as a text string</returns>
            string GetOrderNumberString(out int ordno);

            /// <summary>
            /// Null is allowed by int?, so callers can pass no order number.
            /// </summary>
            bool SetOrderNumber(Guid minilabId, int? orderNumber);
        }

        #endregion
        #region ICC PROFILE

        /// <summary>
        /// interface for the colour profile settings
        /// </summary>
        public interface IIccProfileData
        {
            /// <summary>
            /// Name-keyed string setting; GetProfileUri reads it back.
            /// </summary>
            bool SetProfileUri(string minilabname, string uri);

            string GetProfileUri(string minilabname);

            /// <summary>
            /// Byte setting paired with GetUseProfile.
            /// </summary>
            bool SetUseProfile(string minilabname, byte value);

            byte GetUseProfile(string minilabname);

            /// <summary>
            /// Takes bool? but GetAddProfile returns bool, so a stored null must be reported as
            /// true or false by the getter.
            /// </summary>
            bool SetAddProfile(string minilabname, bool? value);

            bool GetAddProfile(string minilabname);
        }

        #endregion
        #region Wallets

        /// <summary>
        /// One wallet output; WalletArrays is created with the object, so it is empty rather than
        /// null when nothing has been added.
        /// </summary>
        public class Wallet
        {
            public string MinilabName;
            public string AttachedMinilabname;
            public string AttachedMinilabType;
            public List<WalletSetting> WalletArrays = new List<WalletSetting>();
        }

        public class WalletSetting
        {
            /// <summary>
            /// Integer id, while WalletList and WalletViewData use Guid ids.
            /// </summary>
            public int Id;
            public string Name;
            public string Channel;
            /// <summary>
            /// Sizes are decimal here but double? in WalletViewData, so moving values between them
            /// needs conversion.
            /// </summary>
            public decimal ProdHeight;
            public decimal ProdWidth;
            public decimal HGap;
            public decimal VGap;
            public decimal OffsetX;
            public decimal OffsetY;
            public decimal Margin;
            public bool Portrait;
            /// <summary>
            /// Rows and Columns start at 1, so a new setting describes one item instead of zero.
            /// </summary>
            public int Rows = 1;
            public int Columns = 1;
        }

        /// <summary>
        /// Summary row for a wallet page; product sizes are nullable.
        /// </summary>
        public class WalletList
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Channel { get; set; }
            public double? ProdHeight { get; set; }
            public double? ProdWidth { get; set; }
        }

        /// <summary>
        /// useIccProfile is a byte and isAttached a plain bool, so both read as zero or false when
        /// unset.
        /// </summary>
        public class WalletSettings
        {
            public string minilabName;
            public Guid minilabId;
            public string minilabType;
            public string outputFolder;
            public string iccProfile;
            public byte useIccProfile;
            public bool? addProfile;
            public bool isAttached;
        }

        /// <summary>
        /// Equality is overridden but the class has no other behaviour.
        /// </summary>
        public class WalletMinilab
        {
            public Guid AttachedMinilabId { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            #region EQUAL AND HASH

            /// <summary>
            /// Compares Name only, with case-sensitive ordinal ==; AttachedMinilabId and Type are
            /// ignored, and two instances with null Name are equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                // The is test makes a null or non-WalletMinilab argument return false.
                return obj is WalletMinilab && ((WalletMinilab)obj).Name == Name;
            }

            #endregion
        }

        /// <summary>
        /// View model for one wallet page; all layout numbers are nullable and treated as 0 by
        /// PageSize.
        /// </summary>
        public class WalletViewData
        {
            public Guid Id { get; set; }
            public string MinilabName { get; set; }
            public string PageName { get; set; }
            public string Channel { get; set; }
            public int Columns { get; set; }
            public int Rows { get; set; }
            public double? GapX { get; set; }
            public double? GapY { get; set; }
            public double? OffsetX { get; set; }
            public double? OffsetY { get; set; }
            public double? Margin { get; set; }
            public double? ProdHeight { get; set; }
            public double? ProdWidth { get; set; }
            public bool? IsPortrait { get; set; }
            /// <summary>
            /// Computed on every read from the other properties; nothing is cached.
            /// </summary>
            public string PageSize
            {
                get
                {
                    // Each column adds one product width plus one gap, then one more gap, the
                    // offset and a margin on each side. Example: ProdWidth 2.5, GapX 0.25, Columns
                    // 2, OffsetX 0, Margin 0.25 gives 2.75 × 2 + 0.25 + 0 + 0.5 = 6.25.
                    double width = (GetValue(ProdWidth) + GetValue(GapX)) * Columns + GetValue(GapX) + GetValue(OffsetX) + (GetValue(Margin) * 2);
                    // Same rule vertically: ProdHeight 3.5, GapY 0.25, Rows 2, OffsetY 0.5, Margin
                    // 0.25 gives 3.75 × 2 + 0.25 + 0.5 + 0.5 = 8.75.
                    double height = (GetValue(ProdHeight) + GetValue(GapY)) * Rows + GetValue(GapY) + GetValue(OffsetY) + (GetValue(Margin) * 2);
                    string dimension = "";
                    // Either side zero or negative leaves "" so no size is shown; otherwise height
                    // comes first, giving "8.75 x 6.25 in" for the example, formatted with the
                    // current culture.
                    if (width > 0 && height > 0)
                        dimension = string.Format("{0} x {1} in", height, width);

                    return dimension;
                }
            }

            /// <summary>
            /// Maps null to 0 so one missing value does not make the whole size null.
            /// </summary>
            private double GetValue(double? value)
            {
                return value ?? 0;
            }
        }

        /// <summary>
        /// Wallet data access; pages are read by wallet name or by page id.
        /// </summary>
        public interface IWalletData
        {
            System.Threading.Tasks.Task<IList<string>> WalletChannelsAsync(string walletname);

            /// <summary>
            /// Synchronous list; equality of the returned items is by Name only.
            /// </summary>
            IList<WalletMinilab> WalletMinilabs();

            System.Threading.Tasks.Task<WalletSettings> GetWalletDataAsync(string walletname);

            WalletMinilab GetAttachedMinilab(string walletname);

            /// <summary>
            /// Returns the new and the previous attached minilab ids, so callers can update both.
            /// Either id may be null.
            /// </summary>
            System.Threading.Tasks.Task<(Guid? newId, Guid? oldid)> SetAttachedMinilabAsync(string walletname, string minilabName);

            /// <summary>
            /// Synchronous list of page view models for one wallet.
            /// </summary>
            List<WalletViewData> GetWalletPages(string walletname);

            System.Threading.Tasks.Task<WalletViewData> GetWalletPageAsync(Guid id);

            /// <summary>
            /// Returns WalletParams, a type from an imported namespace, looked up by wallet and
            /// page name.
            /// </summary>
            WalletParams GetWalletPage(string walletName, string walletPageName);

            System.Threading.Tasks.Task<bool> DeleteWalletPageAsync(Guid id);

            /// <summary>
            /// Returns the page id when the name exists; by the Guid? type, null is possible.
            /// </summary>
            Guid? IsWalletPageDefined(string walletName, string walletPageName);

            /// <summary>
            /// Reports whether the page was saved, and separately whether its name changed.
            /// </summary>
            System.Threading.Tasks.Task<(bool success, bool isNameChanged)> SetWalletPageAsync(Guid minilabId, WalletViewData walletViewData);
        }

        #endregion
        #region DP2
        /// <summary>
        /// DP2 settings are read through out parameters, like Frontline and C8.
        /// </summary>
        public interface IDp2
        {
            /// <summary>
            /// The bool return reports success; six out values carry the settings, with maxSize as
            /// double?.
            /// </summary>
            bool Dp2AllSettings(string minilabname, out string outputFolder, out string imageFolder, out bool autoPrint,
                out double? maxSize, out bool relativePath, out string customerName);

            bool SetFolder(string minilabName, string folder);
            bool SetCustomerName(string minilabName, string customerName);
            /// <summary>
            /// The only single-value getter here; SetImageFolder writes the same value.
            /// </summary>
            string GetImageFolder(string minilabName);
            bool SetAutoprint(string minilabName, bool autoPrint);
            bool SetImageFolder(string minilabName, string imageFolder);
            bool SetRelativePath(string minilabName, bool setting);
        }

        #endregion

        #region HOT FOLDER

        /// <summary>
        /// Interface for the hot folder designer
        /// </summary>
        public interface IHotFolder
        {
            /// <summary>
            /// Synchronous and async reads of the same settings by id.
            /// </summary>
            HotFolderOptions HotFolderAllSettings(Guid minilabId);

            System.Threading.Tasks.Task<HotFolderOptions> HotFolderAllSettingsAsync(Guid minilabId);

            /// <summary>
            /// Guid-to-string map with no parameters, so it covers more than one output.
            /// </summary>
            Dictionary<Guid, string> HotFolderDictionary();

            /// <summary>
            /// One generic save: the option name picks the setting and the value is passed boxed as
            /// object.
            /// </summary>
            bool SaveOption(string minilabname, string option, object value);

            /// <summary>
            /// short? lets null be stored; HotFolderOptions.Dpi is a plain short.
            /// </summary>
            bool SaveDpi(string minilabname, short? dpi);
        }

        /// <summary>
        /// Read model for hot folder outputs; Dpi is short and MaxImageSize is double?.
        /// </summary>
        public class HotFolderOptions
        {
            public bool AlphaNumeric { get; set; }
            public bool AddCustomer { get; set; }
            public bool AddOrderOptions { get; set; }
            public FolderFile OrderNumber { get; set; }
            public FolderFile Product { get; set; }
            public FolderFileQty Quantity { get; set; }
            public double? MaxImageSize { get; set; }
            public short Dpi { get; set; }
            public bool Crop { get; set; }
            public bool Trigger { get; set; }
            public string MinilabName { get; set; }
            /// <summary>
            /// Nested, so it is written HotFolderOptions.FolderFile; FileName and Filename both
            /// alias File (2).
            /// </summary>
            public enum FolderFile
            {
                None = 0,
                Folder = 1,
                File = 2,
                FileName = File,
                Filename = File
            }
            /// <summary>
            /// Several names share values: Qty equals Folder (1), FileName equals File (2), and
            /// Dupe and RepeatQuantity equal Multiple (3).
            /// </summary>
            public enum FolderFileQty
            {
                None = 0,
                Folder = 1,
                File = 2,
                Multiple = 3,
                Single = 4,
                FileName = File,
                Qty = Folder,
                Dupe = Multiple,
                RepeatQuantity = Multiple
            }
        }

        #endregion

        #region INDEX PRINT

        /// <summary>
        /// Index print settings and logos, read and written by Guid.
        /// </summary>
        public interface IIndexPrint
        {
            bool AnyIndexprints();

            System.Threading.Tasks.Task<IList<IndexPrintSetting>> GetIndexPrintSettingsAsync();

            /// <summary>
            /// The caller supplies the Id, and the result is a nullable Guid; isMetric is passed
            /// with the width and height.
            /// </summary>
            System.Threading.Tasks.Task<Guid?> AddIndexPrint(Guid Id, Guid minilabId, string minilabType, string name, string channel, double width, double height, bool isMetric, Guid? logoId);

            /// <summary>
            /// Awaited read by id; GetIndexPrintNotAsync gives the same lookup synchronously.
            /// </summary>
            System.Threading.Tasks.Task<IndexPrintSetting> GetIndexPrint(Guid Id);

            IndexPrintSetting GetIndexPrintNotAsync(Guid id);

            System.Threading.Tasks.Task<bool> DeleteIndexPrintAsync(Guid id);

            System.Threading.Tasks.Task<IList<LogoSetting>> GetLogos();
            /// <summary>
            /// Logo bytes are passed in memory; DeleteLogo removes a logo by name, not by the Guid
            /// returned here.
            /// </summary>
            System.Threading.Tasks.Task<Guid?> AddLogo(string name, string fileName, byte[] bytes);

            System.Threading.Tasks.Task<bool> DeleteLogo(string name);
        }

        #endregion

        #region NHFPOOL

        /// <summary>
        /// Pool of outputs: members are added and removed by name and toggled by id.
        /// </summary>
        public interface IPoolData
        {
            /// <summary>
            /// Adds attachedMinilab to the pool named by minilabname; RemovePoolMinilab takes the
            /// same pair.
            /// </summary>
            bool AddPoolMinilab(string minilabname, string attachedMinilab);

            bool RemovePoolMinilab(string minilabname, string attachedMinilab);

            /// <summary>
            /// Success is returned and the member list comes out through the out parameter.
            /// </summary>
            bool PoolAllMinilabs(string minilabname, out List<PoolOutputDetail> poolMinilabs);

            string MinilabType();

            /// <summary>
            /// Reads two pool values through out parameters; SetIsEnabled and SetPrintCount write
            /// them back one at a time.
            /// </summary>
            bool PoolSettings(Guid id, out bool isEnabled, out int printCount);
            bool SetIsEnabled(Guid id, bool isEnabled);
            bool SetPrintCount(Guid id, int printCount);
            /// <summary>
            /// Enables or disables one output within the pool given by id.
            /// </summary>
            bool SetOutput(Guid id, Guid minilabId, bool isEnabled);
        }

        /// <summary>
        /// One pool member with its enabled state and print count.
        /// </summary>
        public class PoolOutputDetail
        {
            public Guid Id { get; set; }
            public bool IsEnabled { get; set; }
            public string Name { get; set; }
            public int PrintCount { get; set; }
        }
        #endregion

        #region SLD CONNECTORD700

        /// <summary>
        /// IndexEnum is nullable here, unlike FujiPicSettings, so unset differs from the enum's
        /// zero value.
        /// </summary>
        public class SldConnectorSetting
        {
            public string Folder;
            public bool UseSurface;
            public OrderIndexEnum? IndexEnum;
            public bool HoldAutoprint;
        }

        public interface ID700ConnectorData
        {
            /// <summary>
            /// Awaited object form; the overload below returns the same four values through out
            /// parameters.
            /// </summary>
            System.Threading.Tasks.Task<SldConnectorSetting> D700ConnectorAllSettings(string minilabname);

            /// <summary>
            /// Parameter count and out modifiers tell it apart from the async overload.
            /// </summary>
            bool D700ConnectorAllSettings(string minilabName, out string folder, out bool useSurface, out OrderIndexEnum? indexEnum, out bool holdAutoprint);
            /// <summary>
            /// Returns the surface flag and a string-to-string map of surfaces.
            /// </summary>
            bool D700ConnectorSurfaces(string minilabName, out bool useSurface, out IDictionary<string, string> surfaces);

            bool D700ConnectorIndexSetting(string minilabName, out OrderIndexEnum? indexEnum);
        }

        #endregion
        #region PDFPRESS

        /// <summary>
        /// Stored PdfPress settings; most values are nullable, but Collate is a plain bool and
        /// reads false when unset.
        /// </summary>
        public class PdfPressStoredData
        {
            public Guid MinilabId { get; set; }
            public double? Bleed { get; set; }
            public double? Slug { get; set; }
            public string Unit { get; set; }
            public bool? AddBleed { get; set; }
            public bool? CropMarks { get; set; }
            public bool? CropBox { get; set; }
            public bool? Folders { get; set; }
            public string SecurityUser { get; set; }
            public string SecurityOwner { get; set; }
            public string HotFolderName { get; set; }
            public string Font { get; set; }
            /// <summary>
            /// Nullable id linking this output to another output used as its hot folder.
            /// </summary>
            public Guid? HotFolderMinilabId { get; set; }
            public Guid? SelectedBackprintId { get; set; }
            public bool Collate { get; set; }
        }

        public interface IPdfPressData
        {
            /// <summary>
            /// Synchronous and async reads return the same stored data.
            /// </summary>
            PdfPressStoredData PdfPressAllSettings(string minilabname);

            System.Threading.Tasks.Task<PdfPressStoredData> PdfPressAllSettingsAsync(string minilabname);

            /// <summary>
            /// Generic save like IHotFolder.SaveOption: the option name picks the field and the
            /// value is boxed.
            /// </summary>
            bool SaveOption(string minilabname, string option, object value);
        }

        #endregion
        #region RoesOrb

        /// <summary>
        /// RoesOrb settings; one awaited read and one setter per field.
        /// </summary>
        public interface IRoesOrbData
        {
            System.Threading.Tasks.Task<RoesSettings> RoesOrbAllSettingsAsync(string minilabname);

            bool SetLabId(string minilabname, string labId);

            /// <summary>
            /// The only setter keyed by Guid; the others take the output name.
            /// </summary>
            bool SetBackprintId(Guid minilabId, Guid? id);

            /// <summary>
            /// Plain bool flags for test mode and image source.
            /// </summary>
            bool SetIsTest(string minilabname, bool isTest);

            bool SetIsRalrenoImage(string minilabname, bool isRalrenoImage);

            /// <summary>
            /// The server URL, id and password are each set separately.
            /// </summary>
            bool SetServerUrl(string minilabname, string serverUrl);

            bool SetServerId(string minilabname, string serverId);

            bool SetServerPassword(string minilabname, string serverPassword);

            bool SetImageUrl(string minilabname, string imageUrl);

            bool SetImageUrlUser(string minilabname, string imageUrl);

            bool SetImageUrlPassword(string minilabname, string imageUrl);

            bool SetTempFolder(string minilabname, string folder);

            /// <summary>
            /// Last setter; each one writes a single field and returns whether the save succeeded.
            /// </summary>
            bool SetImageLocal(string minilabname, string imageLocal);
        }

        #endregion

        #endregion
}
