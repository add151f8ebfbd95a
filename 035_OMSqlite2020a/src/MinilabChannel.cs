/*
 * Links a minilab to a channel named by a string, with optional size and options and its own set
 * of Format rows; MinilabId ties it to the owning Minilab, whose MinilabChannels collection holds
 * it.
 */
using System;
using System.Collections.Generic;

namespace OMSqlite2020a
{
    public class MinilabChannel
    {
        public MinilabChannel()
        {
            Formats = new HashSet<Format>();
        }

        public Guid Id { get; set; }
        public string Channel { get; set; }
        public Guid MinilabId { get; set; }
        public Nullable<byte> Options { get; set; }
        public Nullable<double> Width { get; set; }
        public Nullable<double> Height { get; set; }
        public Nullable<Guid> IndexPrintId { get; set; }

        public virtual ICollection<Format> Formats { get; set; }
        public virtual Minilab Minilab { get; set; }
    }
}
