/*
 * Holds one minilab row loaded through Entity Framework: scalar columns for its output folder,
 * colour profile, address and print options, plus navigation properties to its related records.
 * Single-valued navigations such as NoritsuHF or NoritsuNet each point to one settings record that
 * carries this minilab's MinilabId, while the collections hold many child rows. The navigations
 * are virtual so the context's proxies can load related data on first access when lazy loading is
 * enabled.
 */
using System;
using System.Collections.Generic;

namespace OMSqlite2020a
{
    public class Minilab
    {
        /// <summary>
        /// Every collection starts as an empty HashSet so a new Minilab can take child rows before
        /// it is saved, and code can enumerate the collections without a null check.
        /// </summary>
        public Minilab()
        {
            this.Channels = new HashSet<Channel>();
            this.IndexPrints = new HashSet<IndexPrint>();
            this.MinilabChannels = new HashSet<MinilabChannel>();
            this.Wallets = new HashSet<Wallet>();
            this.Workstreams = new HashSet<Workstream>();
        }
    
        public System.Guid MinilabId { get; set; }
        public string OutputFolder { get; set; }
        public string Name { get; set; }
        public string MinilabType { get; set; }
        public string IccProfile { get; set; }
        public byte UseIccProfile { get; set; }
        public Nullable<bool> AddProfile { get; set; }
        public string IpAddress { get; set; }
        public Nullable<double> MaxFileSize { get; set; }
        public Nullable<int> IndexEnum { get; set; }
        public Nullable<int> Options { get; set; }
        public Nullable<bool> ClearOutput { get; set; }
        public Nullable<int> PrintDpi { get; set; }
        public Nullable<byte> CorrIncrement { get; set; }
        public Nullable<byte> QuickServer { get; set; }
        public Nullable<System.Guid> Backprint_id { get; set; }
    
        public virtual Agfa Agfa { get; set; }
        public virtual ICollection<Channel> Channels { get; set; }
        public virtual DP2 DP2 { get; set; }
        public virtual EpsonDpof EpsonDpof { get; set; }
        public virtual Frontline Frontline { get; set; }
        public virtual FujiC8 FujiC8 { get; set; }
        public virtual FujiFcim FujiFcim { get; set; }
        public virtual FujiJob FujiJob { get; set; }
        public virtual FujiPic FujiPic { get; set; }
        public virtual FujiPicPro FujiPicPro { get; set; }
        public virtual HotFolder HotFolder { get; set; }
        public virtual ICollection<IndexPrint> IndexPrints { get; set; }
        public virtual ICollection<MinilabChannel> MinilabChannels { get; set; }
        public virtual NoritsuHF NoritsuHF { get; set; }
        public virtual NoritsuNet NoritsuNet { get; set; }
        public virtual Pdf Pdf { get; set; }
        public virtual PdfPress PdfPress { get; set; }
        public virtual RoesOrb RoesOrb { get; set; }
        /// <summary>
        /// Wallet and Wallets are separate navigations, a single related wallet and a collection of
        /// wallets, so they map to two different relationships.
        /// </summary>
        public virtual Wallet Wallet { get; set; }
        public virtual ICollection<Wallet> Wallets { get; set; }
        public virtual WinPrinter WinPrinter { get; set; }
        public virtual ICollection<Workstream> Workstreams { get; set; }
    }
    
}
