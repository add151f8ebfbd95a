/*
 * Business name record; ShortName and IsSelected are virtual so subclasses can override them.
 */
using System;

namespace OMInterfaces.Interfaces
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
