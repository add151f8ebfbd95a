/*
 * Storage contract for business names keyed by Guid: enabled flags, short names, deletion and
 * adding. AddName reports the enabled state through an out parameter.
 */
using System;
using System.Collections.Generic;

namespace OMInterfaces.Interfaces
	{
	public interface IBusinessName
		{
		List<BusinessNameClass> GetBusinessnames();

		bool IsEnabled(Guid id);

		bool SetIsEnabled(Guid id, bool enabled);

		string GetShortName(Guid guid);

		bool SetShortName(Guid id, string shortname);

		bool Delete();

		bool AddName(string name, string code, out bool isenabled);
		}
	}
