/*
 * Entity Framework context for the OM2020 database, exposing one DbSet per table so callers query,
 * add and save rows through it. The model comes from a database-first EDMX named in the connection
 * string, not from these classes: the constructor looks up the OM2020Entities connection string in
 * the application config, and OnModelCreating refuses to build a Code First model. Each context
 * instance tracks the entities it loads, so it should be disposed after its unit of work.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace OMSqlite2020a
{
    public class OM2020Entities : DbContext
    {
        /// <summary>
        /// The name= form makes Entity Framework require a matching connectionStrings entry and
        /// throw if it is missing, rather than treating the text as a database name or connection
        /// string.
        /// </summary>
        public OM2020Entities()
            : base("name=OM2020Entities")
        {
        }

        /// <summary>
        /// Runs only when Entity Framework tries to build the model from code, which happens if the
        /// connection string is a plain provider string instead of an EntityConnection string
        /// pointing at the EDMX metadata; throwing here surfaces that misconfiguration on first
        /// use.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Agfa> Agfas { get; set; }
        public virtual DbSet<AgfaSurface> AgfaSurfaces { get; set; }
        public virtual DbSet<AgfaWidth> AgfaWidths { get; set; }
        public virtual DbSet<Backprint> Backprints { get; set; }
        public virtual DbSet<BusinessName> BusinessNames { get; set; }
        public virtual DbSet<Category> Categories { get; set; }
        public virtual DbSet<Channel> Channels { get; set; }
        public virtual DbSet<dbVersion> dbVersions { get; set; }
        public virtual DbSet<DP2> DP2 { get; set; }
        public virtual DbSet<EpsonDpof> EpsonDpofs { get; set; }
        public virtual DbSet<Format> Formats { get; set; }
        public virtual DbSet<Frontline> Frontlines { get; set; }
        public virtual DbSet<FujiC8> FujiC8 { get; set; }
        public virtual DbSet<FujiFcim> FujiFcims { get; set; }
        public virtual DbSet<FujiJob> FujiJobs { get; set; }
        public virtual DbSet<FujiJobSurface> FujiJobSurfaces { get; set; }
        public virtual DbSet<FujiPic> FujiPics { get; set; }
        public virtual DbSet<FujiPicPro> FujiPicProes { get; set; }
        public virtual DbSet<HotFolder> HotFolders { get; set; }
        public virtual DbSet<IndexPrint> IndexPrints { get; set; }
        public virtual DbSet<MinilabChannel> MinilabChannels { get; set; }
        public virtual DbSet<Minilab> Minilabs { get; set; }
        public virtual DbSet<NoritsuHF> NoritsuHFs { get; set; }
        public virtual DbSet<NoritsuHFSurface> NoritsuHFSurfaces { get; set; }
        public virtual DbSet<NoritsuHFWidth> NoritsuHFWidths { get; set; }
        public virtual DbSet<NoritsuNet> NoritsuNets { get; set; }
        public virtual DbSet<Pdf> Pdfs { get; set; }
        public virtual DbSet<PdfPageLookup> PdfPageLookups { get; set; }
        public virtual DbSet<PdfPage> PdfPages { get; set; }
        public virtual DbSet<PdfPress> PdfPresses { get; set; }
        public virtual DbSet<PrintingOrderOption> PrintingOrderOptions { get; set; }
        public virtual DbSet<RoesOrb> RoesOrbs { get; set; }
        public virtual DbSet<Setting> Settings { get; set; }
        public virtual DbSet<SldMedia> SldMedias { get; set; }
        public virtual DbSet<Trigger> Triggers { get; set; }
        public virtual DbSet<Wallet> Wallets { get; set; }
        public virtual DbSet<WalletPage> WalletPages { get; set; }
        public virtual DbSet<WinPrinter> WinPrinters { get; set; }
        public virtual DbSet<WinPrinterPage> WinPrinterPages { get; set; }
        public virtual DbSet<Workstream> Workstreams { get; set; }
        public virtual DbSet<Logo> Logos { get; set; }
    }
}
