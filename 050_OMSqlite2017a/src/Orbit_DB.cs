/*
 * Entity classes of the OMSqlite2017a model, each a row of plain properties plus virtual
 * navigation properties to related rows. Most of them carry a MinilabId that ties the row to one
 * Minilab, and several also hold nullable references such as a backprint or a second Minilab.
 * Classes with a child collection create an empty HashSet in their constructor, so the collection
 * is not null on a newly built object and children can be added before it is saved. Nullable
 * columns read as null when unset, which callers must keep apart from false or zero.
 */
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class PdfPress
    {
        public System.Guid MinilabId { get; set; }
        /// <summary>
        /// A null Bleed or slug value means none was stored, which differs from a stored zero.
        /// </summary>
        public Nullable<decimal> Bleed { get; set; }
        public Nullable<decimal> SlugT { get; set; }
        public Nullable<decimal> SlugR { get; set; }
        public Nullable<decimal> SlugB { get; set; }
        public Nullable<decimal> SlugL { get; set; }
        public string Unit { get; set; }
        public Nullable<bool> AddBleed { get; set; }
        public Nullable<bool> CropMarks { get; set; }
        public Nullable<bool> CropBox { get; set; }
        public Nullable<bool> Folders { get; set; }
        public string SecurityUser { get; set; }
        public string SecurityOwner { get; set; }
        public string HotFolderName { get; set; }
        /// <summary>
        /// Nullable, so a row need not reference a Backprint; the Backprint navigation property is
        /// then null.
        /// </summary>
        public Nullable<System.Guid> BackPrintId { get; set; }
        public string Font { get; set; }
    
        /// <summary>
        /// Virtual so Entity Framework can override these in proxies and load the related row on
        /// first access.
        /// </summary>
        public virtual Backprint Backprint { get; set; }
        public virtual Minilab Minilab { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class PoolOutput
    {
        public System.Guid PoolId { get; set; }
        public System.Guid MinilabId { get; set; }
        /// <summary>
        /// Only MinilabId is required; PoolMinilabId may be null, and Minilab and Minilab1 are the
        /// two navigations to Minilab, whose names do not show which id each follows.
        /// </summary>
        public Nullable<System.Guid> PoolMinilabId { get; set; }
        public Nullable<bool> IsEnabled { get; set; }
        public Nullable<int> PrintCount { get; set; }
    
        public virtual Minilab Minilab { get; set; }
        public virtual Minilab Minilab1 { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class PrintingOrderOption
    {
        public PrintingOrderOption()
        {
            // Starting with an empty set lets code add FujiJobSurfaces at once without a null
            // check.
            this.FujiJobSurfaces = new HashSet<FujiJobSurface>();
        }
    
        public string businessname { get; set; }
        public string group_id { get; set; }
        public string group_text { get; set; }
        /// <summary>
        /// This class has no MinilabId; its string id is a separate column from the Guid
        /// PrintOrdOptID.
        /// </summary>
        public string id { get; set; }
        public string text { get; set; }
        public System.Guid PrintOrdOptID { get; set; }
    
        public virtual ICollection<FujiJobSurface> FujiJobSurfaces { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class RoesOrb
    {
        public System.Guid MinilabId { get; set; }
        /// <summary>
        /// Nullable like PdfPress.BackPrintId, so the Backprint navigation may be null.
        /// </summary>
        public Nullable<System.Guid> BackprintId { get; set; }
        public Nullable<bool> IsTest { get; set; }
        public string ServerUrl { get; set; }
        public string ImageUrl { get; set; }
        public string ServerId { get; set; }
        public string ServerPassword { get; set; }
        public Nullable<bool> IsRalrenoImage { get; set; }
        public string LabId { get; set; }
        public string ImageUrlUser { get; set; }
        public string ImageUrlPassword { get; set; }
        public string ImageUrlLocal { get; set; }
    
        public virtual Backprint Backprint { get; set; }
        public virtual Minilab Minilab { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class Setting
    {
        public System.Guid id { get; set; }
        public string SettingName { get; set; }
        /// <summary>
        /// Name and value are both strings, so a reader must parse and check any number or flag
        /// stored here.
        /// </summary>
        public string SettingValue { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class Trigger
    {
        public System.Guid id { get; set; }
        public string Setting { get; set; }
        /// <summary>
        /// Same shape as Setting: a Guid key with two free strings.
        /// </summary>
        public string Text { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class Wallet
    {
        public Wallet()
        {
            this.WalletPages = new HashSet<WalletPage>();
        }
    
        /// <summary>
        /// AttachedMinilabId may be null, while MinilabId is required; the class has two Minilab
        /// navigations, Minilab and Minilab1.
        /// </summary>
        public Nullable<System.Guid> AttachedMinilabId { get; set; }
        public System.Guid MinilabId { get; set; }
    
        public virtual Minilab Minilab { get; set; }
        public virtual Minilab Minilab1 { get; set; }
        public virtual ICollection<WalletPage> WalletPages { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class WalletPage
    {
        public System.Guid Id { get; set; }
        /// <summary>
        /// Besides its own Id the page carries MinilabId, the same column name as Wallet's, and its
        /// navigation leads to Wallet, not Minilab.
        /// </summary>
        public System.Guid MinilabId { get; set; }
        public string Name { get; set; }
        public string Channel { get; set; }
        public Nullable<decimal> ProdHeight { get; set; }
        public Nullable<decimal> ProdWidth { get; set; }
        /// <summary>
        /// Rows and Columns are required ints and read 0 when unset, while the size, gap, offset
        /// and margin values are nullable.
        /// </summary>
        public int Rows { get; set; }
        public int Columns { get; set; }
        public Nullable<decimal> GapX { get; set; }
        public Nullable<decimal> GapY { get; set; }
        public Nullable<decimal> OffsetX { get; set; }
        public Nullable<decimal> OffsetY { get; set; }
        public Nullable<decimal> Margin { get; set; }
        public Nullable<bool> IsPortrait { get; set; }
    
        public virtual Wallet Wallet { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class WinPrinter
    {
        public WinPrinter()
        {
            this.WinPrinterPages = new HashSet<WinPrinterPage>();
        }
    
        public Nullable<int> printmode { get; set; }
        public string printer_name { get; set; }
        public System.Guid MinilabId { get; set; }
    
        public virtual Minilab Minilab { get; set; }
        public virtual ICollection<WinPrinterPage> WinPrinterPages { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class WinPrinterPage
    {
        public System.Guid id { get; set; }
        public System.Guid MinilabId { get; set; }
        public int schemaNumber { get; set; }
        public string name { get; set; }
        /// <summary>
        /// The byte array is kept as stored; nothing in this class reads its contents.
        /// </summary>
        public byte[] devmode { get; set; }
        public string printer_name { get; set; }
        public Nullable<byte> page_mode { get; set; }
    
        public virtual WinPrinter WinPrinter { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class Workstream
    {
        public System.Guid id { get; set; }
        public System.Guid MinilabId { get; set; }
        public string Path { get; set; }
        public string ShortName { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
namespace OMSqlite2017a {
    using System;
    using System.Collections.Generic;
    
    public partial class ZBE
    {
        public System.Guid MinilabId { get; set; }
        public Nullable<bool> SubmitOnHold { get; set; }
        public Nullable<bool> PrintJobs { get; set; }
        public Nullable<bool> ShowOrderCustIDs { get; set; }
        /// <summary>
        /// Units is a nullable byte and Profiling a nullable int; both read null when unset, like
        /// the flags around them.
        /// </summary>
        public Nullable<byte> Units { get; set; }
        public Nullable<bool> DeleteAfterPrinting { get; set; }
        public Nullable<int> Profiling { get; set; }
        public Nullable<bool> Notes { get; set; }
        public string Material { get; set; }
        public string Manufacturer { get; set; }
    
        public virtual Minilab Minilab { get; set; }
    }
}
