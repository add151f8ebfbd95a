/*
 * Data holder for a business entry: an id, name, code, short name and a selection flag.
 */
using System;

namespace OMInterfaces
{
    public class BusinessNameClass
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
        public string Code { get; set; }

        public virtual string ShortName { get; set; }

        public virtual bool IsSelected { get; set; }
    }
}
