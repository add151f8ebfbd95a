/*
 * Static factory helpers that each create one entity object, copy every argument into the matching
 * property and return the new instance. None of them opens a connection, validates a value or adds
 * the object to any collection, so the caller decides where it goes. Rows are linked only through
 * the Guid keys passed in. For example, an AgfaSurface carries the minilab Guid, and each
 * AgfaWidth carries that surface's Id in Surface_id. Navigation properties such as Minilab are
 * never set here.
 */
using System;

namespace OMSqlite2020a
{
    /// <summary>
    /// Every member is static and keeps no state, so calls are independent of each other and of
    /// their order.
    /// </summary>
    public class Add2020aEntities
    {
        /// <summary>
        /// Builds the root Minilab object, whose minilabId is the Guid the other factories take as
        /// their minilabId argument. Nullable arguments passed as null stay null on the object.
        /// useIccProfile is a plain byte, so it always carries a value.
        /// </summary>
        public static Minilab AddMinilab(Guid minilabId, bool? ClearOutput, string IccProfile, string IpAddress, double? MaxFileSize,
            string MinilabType, string name, int? options, string OutputFolder, int? indexEnum, byte useIccProfile, bool? addprofile, int? printDpi,
            Guid? backPrintId, int? dpi, byte? corrInc, byte? quickServer)
        {
            Minilab m = new Minilab();
            m.MinilabId = minilabId;
            m.ClearOutput = ClearOutput;
            m.IccProfile = IccProfile;
            m.IpAddress = IpAddress;
            m.MaxFileSize = MaxFileSize;
            m.MinilabType = MinilabType;
            m.Name = name;
            m.Options = options;
            m.OutputFolder = OutputFolder;
            m.IndexEnum = indexEnum;
            m.UseIccProfile = useIccProfile;
            m.AddProfile = addprofile;
            m.PrintDpi = printDpi;
            m.Backprint_id = backPrintId;
            m.PrintDpi = dpi;
            m.CorrIncrement = corrInc;
            m.QuickServer = quickServer;
            return m;
        }

        /// <summary>
        /// The type Agfa has no Id of its own, and MinilabId is its only Guid. The AgfaSurfaces set
        /// on the returned object comes from the Agfa constructor and is empty here. Surfaces are
        /// built separately with AddAgfaSurface.
        /// </summary>
        public static Agfa AddAgfa(Guid minilabId, byte? border, string dealerName, bool? dtfs, bool? folderSetup, int? machineNumber,
            byte? model, string port, bool? repro_mode)
        {
            Agfa a = new Agfa();
            a.Border = border;
            a.Dealer_name = dealerName;
            a.Dtfs = dtfs;
            a.Folder_setup = folderSetup;
            a.Machine_number = machineNumber;
            a.MinilabId = minilabId;
            a.Model = model;
            a.Port = port;
            a.Repro_mode = repro_mode;
            return a; 
        }

        /// <summary>
        /// surfaceId must be the Id given to AddAgfaSurface, not a minilab Guid. A width reaches
        /// its minilab only through that surface.
        /// </summary>
        public static AgfaWidth AddAgfaWidth(Guid id, Guid surfaceId, int width)
        {
            AgfaWidth a = new AgfaWidth();
            a.Id = id;
            a.Surface_id = surfaceId;
            a.Width = width;
            return a;
        }

        /// <summary>
        /// minilabId ties the surface to the Agfa row of the same minilab. The id given here is
        /// what AddAgfaWidth expects as surfaceId. The numeric surface and the surfaceName text are
        /// stored independently, and nothing checks that they agree.
        /// </summary>
        public static AgfaSurface AddAgfaSurface(Guid id, Guid minilabId, string surfaceName, int surface)
        {
            AgfaSurface a = new AgfaSurface();
            a.Id = id;
            a.MinilabId = minilabId;
            a.Surfacename = surfaceName;
            a.Surface = surface;
            return a;
        }

        /// <summary>
        /// Same parameter list as AddNoritsu, but it fills an EpsonDpof object.
        /// </summary>
        public static EpsonDpof AddEpson(Guid minilabId, bool? cd, bool? customerInfo, bool? extendedOrder, int? orderNumber)
        {
            EpsonDpof e = new EpsonDpof();
            e.MinilabId = minilabId;
            e.Cd = cd;
            e.Customerinfo = customerInfo;
            e.Extended_order = extendedOrder;
            e.Order_number = orderNumber;
            return e;
        }
        /// <summary>
        /// Four settings copied as given. A null device or mode stays null.
        /// </summary>
        public static Frontline AddFrontline(Guid minilabId, string device, byte? mode, bool? removeOrder )
        {
            Frontline f = new Frontline();
            f.Device = device;
            f.MinilabId = minilabId;
            f.Mode = mode;
            f.Remove_order = removeOrder;
            return f;
        }
        /// <summary>
        /// String settings such as device, devicelist and server are stored exactly as passed,
        /// including null or empty strings.
        /// </summary>
        public static FujiC8 AddFujiC8(Guid minilabId, byte? backprint, string device, string devicefileloc, string devicelist, bool? dscchk, byte? fitfill,
            string server)
        {
            FujiC8 f = new FujiC8();
            f.Backprint = backprint;
            f.Device = device;
            f.Devicefileloc = devicefileloc;
            f.Devicelist = devicelist;
            f.Dsc_chk = dscchk;
            f.Fitfill = fitfill;
            f.MinilabId = minilabId;
            f.Server = server;
            return f;
        }

        /// <summary>
        /// Builds a link row joining a FujiJob, found through minilabId, to a PrintingOrderOption,
        /// found through printingOrderOptionId, with the surface text to use. id identifies the
        /// link row itself.
        /// </summary>
        public static FujiJobSurface AddFujiJobSurface(Guid id, Guid minilabId, Guid printingOrderOptionId, string surface)
        {
            FujiJobSurface f = new FujiJobSurface();
            f.Id = id;
            f.MinilabId = minilabId;
            f.Surface = surface;
            f.Printorderoptid = printingOrderOptionId;
            return f;
        }
        /// <summary>
        /// Positional callers must follow this signature and not the assignment order below. For
        /// example, surface comes before printer, and imagefolder comes last. FujiJobSurfaces
        /// starts as the empty set from the FujiJob constructor.
        /// </summary>
        public static FujiJob AddFujiJob(Guid minilabId, string surface, string printer, string formatLocation, bool? autoCorrect, string cDStagingFolder, 
            bool? cd, string imagefolder)
        {
            FujiJob f = new FujiJob();
            f.AutoCorrect = autoCorrect;
            f.CDStagingFolder = cDStagingFolder;
            f.Cd = cd;
            f.FormatLocation = formatLocation;
            f.Printer = printer;
            f.Surface = surface;
            f.MinilabId = minilabId;
            f.ImageFolder = imagefolder;
            return f;
        }

        /// <summary>
        /// Same copy-and-return pattern as the other factories, despite the lower-case name.
        /// sparseoutput stays null when null is passed.
        /// </summary>
        public static FujiPic addFujiPic(Guid minilabId, string formatlocation, string imagefolder, string version, bool? sparseoutput )
        {
            FujiPic f = new FujiPic();
            f.Formatlocation = formatlocation;
            f.Imagefolder = imagefolder;
            f.MinilabId = minilabId;
            f.Sparseoutput = sparseoutput;
            f.Version = version;
            return f;
        }

        /// <summary>
        /// tempFolder comes before version in the signature, so positional arguments must keep that
        /// order.
        /// </summary>
        public static FujiPicPro addFujiPicPro(Guid minilabId, string formatlocation, string imagefolder, string orderfolder, string mergefolder,
            string tempFolder, string version)
        {
            FujiPicPro f = new FujiPicPro();
            f.Formatlocation = formatlocation;
            f.Imagefolder = imagefolder;
            f.MinilabId = minilabId;
            f.Orderfolder = orderfolder;
            f.Mergefolder = mergefolder;
            f.Version = version;
            f.TempFolder = tempFolder;
            return f;
        }
        /// <summary>
        /// alphanumeric and multiimages are nullable flags. The other five settings (customer,
        /// orderNumber, orderOptions, product, quantity) are nullable bytes, copied without range
        /// checks.
        /// </summary>
        public static HotFolder AddHotfolder(Guid minilabId, bool? alphanumeric, byte? customer, bool? multiimages, byte? orderNumber, byte? orderOptions,
            byte? product, byte? quantity)
        {
            HotFolder h = new HotFolder();
            h.AlphaNumeric = alphanumeric;
            h.Customer = customer;
            h.MinilabId = minilabId;
            h.MultiImages = multiimages;
            h.OrderNumber = orderNumber;
            h.OrderOptions = orderOptions;
            h.Product = product;
            h.Quantity = quantity;
            return h;
        }

        /// <summary>
        /// Same parameters and property names as AddEpson, but it builds a NoritsuNet object.
        /// </summary>
        public static NoritsuNet AddNoritsu(Guid minilabId, bool? cd, bool? customerinfo, bool? extended_order, int? order_number)
        {
            NoritsuNet n = new NoritsuNet();
            n.Cd = cd;
            n.Customerinfo = customerinfo;
            n.Extended_order = extended_order;
            n.MinilabId = minilabId;
            n.Order_number = order_number;
            return n;
        }
        /// <summary>
        /// Forwards every argument unchanged to AddNoritsuHf, so both methods return equal objects
        /// for equal arguments.
        /// </summary>
        public static NoritsuHF AddAllNoritsuHf(Guid minilabId, double? border, bool? cmsFlag, bool? deleteImage, byte? fitting, byte? surface)
        {
            return AddNoritsuHf(minilabId, border, cmsFlag, deleteImage, fitting, surface);
        }
        /// <summary>
        /// border is a nullable double, while fitting and surface are nullable bytes. All are
        /// copied as given.
        /// </summary>
        public static NoritsuHF AddNoritsuHf(Guid minilabId, double? border, bool? cmsFlag, bool? deleteImage, byte? fitting, byte? surface)
        {
            NoritsuHF n = new NoritsuHF();
            n.Border = border;
            n.CmsFlag = cmsFlag;
            n.DeleteImage = deleteImage;
            n.Fitting = fitting;
            n.Surface = surface;
            n.MinilabId = minilabId;
            return n;
        }

        /// <summary>
        /// surface is a non-nullable byte. The id given here is what AddNoritsuHfWidth expects as
        /// surfaceId.
        /// </summary>
        public static NoritsuHFSurface AddNoritsuHfSurface(Guid id, Guid minilabId, byte surface)
        {
            NoritsuHFSurface n = new NoritsuHFSurface();
            n.Id = id;
            n.MinilabId = minilabId;
            n.Surface = surface;
            return n;
        }

        /// <summary>
        /// Mirrors AddAgfaWidth: the width links to its minilab only through the surface whose Id
        /// is surfaceId.
        /// </summary>
        public static NoritsuHFWidth AddNoritsuHfWidth(Guid id, Guid surfaceId, int width)
        {
            NoritsuHFWidth n = new NoritsuHFWidth();
            n.Id = id;
            n.Surface_id = surfaceId;
            n.Width = width;
            return n;
        }

        /// <summary>
        /// A PdfPage carries no minilab Guid and reaches a Pdf row only through a PdfPageLookup.
        /// Margins arrive in the order left, right, bottom, top. units is free text, and the
        /// numeric sizes are not converted.
        /// </summary>
        public static PdfPage AddPdfPage(Guid id, string channel, string defined, double? height, double? width, double? marginLeft, 
            double? marginRight, double? marginBottom, double? marginTop, string units)
        {
            PdfPage p = new PdfPage();
            p.Channel = channel;
            p.Defined = defined;
            p.Height = height;
            p.Id = id;
            p.MarginLeft = marginLeft;
            p.MarginRight = marginRight;
            p.MarginTop = marginTop;
            p.MarginBottom = marginBottom;
            p.Units = units;
            p.Width = width;
            return p;
        }

        /// <summary>
        /// usePages precedes useFolders in the signature, although they are assigned in the
        /// opposite order.
        /// </summary>
        public static Pdf AddPdf(Guid minilabId, bool? usePages, bool? useFolders)
        {
            Pdf p = new Pdf();
            p.MinilabId = minilabId;
            p.UseFolders = useFolders;
            p.UsePages = usePages;
            return p;
        }

        /// <summary>
        /// Join object between a PdfPage (pageId) and a Pdf (minilabId, stored as Pdf_minilabId).
        /// id identifies the join itself.
        /// </summary>
        public static PdfPageLookup AddPdfPageLookup(Guid id, Guid pageId, Guid minilabId)
        {
            PdfPageLookup p = new PdfPageLookup();
            p.Page_id = pageId;
            p.Pdf_minilabId = minilabId;
            p.Id = id;
            return p;
        }
        /// <summary>
        /// Builds the same object as AddPdfPageLookup but takes minilabId first and id second.
        /// Switching between the two methods therefore needs the arguments reordered. It reads
        /// nothing and only constructs the object.
        /// </summary>
        public static PdfPageLookup GetPdfPageLookup(Guid minilabId, Guid id, Guid pageId)
        {
            PdfPageLookup p = new PdfPageLookup();
            p.Page_id = pageId;
            p.Pdf_minilabId = minilabId;
            p.Id = id;
            return p;
        }
        /// <summary>
        /// hotfolderId goes into the nullable HotFolderMinilabId, so a press object can exist
        /// without a hot folder. Slug values arrive as bottom, left, right, top. The two security
        /// strings are stored as given.
        /// </summary>
        public static PdfPress AddPdfPress(Guid minilabId, Guid? hotfolderId, string hotfolderName, bool? addBleed, double? bleed, bool? cropBox, 
            bool? cropMarks, bool? folders, string font, string securityOwner, string securityUser, string unit, double? slugB, double? slugL, 
            double? slugR, double? slugT )
        {
            PdfPress p = new PdfPress();
            p.MinilabId = minilabId;
            p.AddBleed = addBleed;
            p.Bleed = bleed;
            p.CropBox = cropBox;
            p.CropMarks = cropMarks;
            p.Folders = folders;
            p.Font = font;
            p.HotFolderName = hotfolderName;
            p.HotFolderMinilabId = hotfolderId;
            p.SecurityOwner = securityOwner;
            p.SecurityUser = securityUser;
            p.SlugB = slugB;
            p.SlugL = slugL;
            p.SlugR = slugR;
            p.SlugT = slugT;
            p.Unit = unit;
            return p;
        }

        /// <summary>
        /// attachedMinilabId is optional and is copied as is into AttachedMinilabId.
        /// </summary>
        public static Wallet AddWallet(Guid minilabId, Guid? attachedMinilabId)
        {
            Wallet w = new Wallet();
            w.MinilabId = minilabId;
            w.AttachedMinilabId = attachedMinilabId;
            return w;
        }

        /// <summary>
        /// columns and rows are required ints. The product size, gaps, margin and offsets are
        /// nullable doubles. No value is range-checked, so zero columns or rows pass through.
        /// </summary>
        public static WalletPage GetWalletPage(Guid id, Guid minilabId, string name, string channel, int columns, int rows, 
            double? prodHeight, double? prodWidth, double? gapX, double? gapY, bool? isPortrait, double? margin, double? offsetX, double? offsetY)
        {
            WalletPage w = new WalletPage();
            w.Channel = channel;
            w.Columns = columns;
            w.GapX = gapX;
            w.GapY = gapY;
            w.Id = id;
            w.IsPortrait = isPortrait;
            w.Margin = margin;
            w.Name = name;
            w.OffsetX = offsetX;
            w.OffsetY = offsetY;
            w.ProdHeight = prodHeight;
            w.ProdWidth = prodWidth;
            w.Rows = rows;
            w.MinilabId = minilabId;
            return w;
        }

        /// <summary>
        /// printmode is a nullable int copied as given.
        /// </summary>
        public static WinPrinter AddWinprinter(Guid minilabId, string printer_name, int? printmode)
        {
            WinPrinter p = new WinPrinter();
            p.MinilabId = minilabId;
            p.Printer_name = printer_name;
            p.Printmode = printmode;
            return p;
        }
        /// <summary>
        /// Assigning devmode stores the caller's array reference, because arrays are reference
        /// types and are not copied. Later changes to that array show up on the returned page.
        /// </summary>
        public static WinPrinterPage GetWinPrinterPage(Guid id, Guid minilabId, string name, byte[] devmode, int? page_mode, string printer_name, 
            int schemaNumber)
        {
            WinPrinterPage p = new WinPrinterPage();
            p.Devmode = devmode;
            p.Id = id;
            p.MinilabId = minilabId;
            p.Name = name;
            p.Page_mode = page_mode;
            p.Printer_name = printer_name;
            p.SchemaNumber = schemaNumber;
            return p;
        }

        /// <summary>
        /// path and shortName are copied as given, with no path normalisation.
        /// </summary>
        public static Workstream GetWorkstream(Guid id, Guid minilabId, string path, string shortName)
        {
            Workstream w = new Workstream();
            w.MinilabId = minilabId;
            w.Path = path;
            w.ShortName = shortName;
            w.Id = id;
            return w;
        }

        /// <summary>
        /// The three byte flags are nullable, and cropSettings is free text.
        /// </summary>
        public static DP2 AddDp2(Guid minilabId, string imageFolder, byte? autoprint, byte? autobalance, byte? sendProfile, 
            string cropSettings)
        {
            DP2 d = new DP2();
            d.MinilabId = minilabId;
            d.ImageFolder = imageFolder;
            d.Autoprint = autoprint;
            d.Autobalance = autobalance;
            d.SendProfile = sendProfile;
            d.CropSettings = cropSettings;
            return d;
        } 

        /// <summary>
        /// Server and image URL credentials are copied as plain strings, and no encoding or hiding
        /// happens here.
        /// </summary>
        public static RoesOrb AddRoes(Guid minilabId, string labId, bool? isRalrenoImage, string imageUrl, bool? isTest, string serverPassword, 
            string serverUrl, string serverId, string imageUrlUser, string imageUrlPassword, string imageUrlLocal)
        {
            RoesOrb r = new RoesOrb();
            r.MinilabId = minilabId;
            r.LabId = labId;
            r.IsRalrenoImage = isRalrenoImage;
            r.ImageUrl = imageUrl;
            r.IsTest = isTest;
            r.ServerPassword = serverPassword;
            r.ServerUrl = serverUrl;
            r.ServerId = serverId;
            r.ImageUrlUser = imageUrlUser;
            r.ImageUrlPassword = imageUrlPassword;
            r.ImageUrlLocal = imageUrlLocal;
            return r;
        } 
    }
}
