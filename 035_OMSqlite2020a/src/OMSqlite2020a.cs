/*
 * Plain data classes for Entity Framework (System.Data.Entity), whose virtual navigation
 * properties let it create lazy-loading proxies. Child records carry a MinilabId that ties them to
 * the parent record. Nullable properties can hold no value, while int and Guid properties always
 * hold one, zero or an empty Guid when unset.
 */
using OMInterfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Runtime.CompilerServices;
using System.IO;
using System.Dynamic;
using Microsoft.Win32;
using ImageInterfaces;

namespace OMSqlite2020a
{
    public class Trigger
    {
        public System.Guid Id { get; set; }
        public string Setting { get; set; }
        public string Text { get; set; }
    }

    public class Wallet
    {
        /// <summary>
        /// Starting with an empty set lets callers add pages to a new wallet without a null check,
        /// and a set ignores a second add of the same page instance.
        /// </summary>
        public Wallet()
        {
            this.WalletPages = new HashSet<WalletPage>();
        }
        /// <summary>
        /// Unlike MinilabId, this is nullable, so a wallet may have no attached id at all.
        /// </summary>
        public Nullable<System.Guid> AttachedMinilabId { get; set; }
        public System.Guid MinilabId { get; set; }

        public virtual Minilab Minilab { get; set; }
        public virtual Minilab Minilab1 { get; set; }
        public virtual ICollection<WalletPage> WalletPages { get; set; }
    }

    public class WalletPage
    {
        public System.Guid Id { get; set; }
        public System.Guid MinilabId { get; set; }
        public string Name { get; set; }
        public string Channel { get; set; }
        public Nullable<double> ProdHeight { get; set; }
        public Nullable<double> ProdWidth { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public Nullable<double> GapX { get; set; }
        public Nullable<double> GapY { get; set; }
        public Nullable<double> OffsetX { get; set; }
        public Nullable<double> OffsetY { get; set; }
        public Nullable<double> Margin { get; set; }
        public Nullable<bool> IsPortrait { get; set; }

        public virtual Wallet Wallet { get; set; }
    }

    public class WinPrinter
    {
        /// <summary>
        /// As with Wallet, WinPrinterPages starts as an empty set, so pages can be added right
        /// after construction.
        /// </summary>
        public WinPrinter()
        {
            this.WinPrinterPages = new HashSet<WinPrinterPage>();
        }
        public Nullable<int> Printmode { get; set; }
        public string Printer_name { get; set; }
        public System.Guid MinilabId { get; set; }

        public virtual Minilab Minilab { get; set; }
        public virtual ICollection<WinPrinterPage> WinPrinterPages { get; set; }
    }

    public class WinPrinterPage
    {
        public System.Guid Id { get; set; }
        public System.Guid MinilabId { get; set; }
        public int SchemaNumber { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept as an opaque byte array; nothing in this class reads or checks its contents, and it
        /// is null when no value is stored.
        /// </summary>
        public byte[] Devmode { get; set; }
        public string Printer_name { get; set; }
        public Nullable<int> Page_mode { get; set; }

        public virtual WinPrinter WinPrinter { get; set; }
    }

    public class Workstream
    {
        public System.Guid Id { get; set; }
        public System.Guid MinilabId { get; set; }
        public string Path { get; set; }
        public string ShortName { get; set; }

        public virtual Minilab Minilab { get; set; }
    }
}
