/*
 * Pairs a backprint name with an optional identifier, which may be null.
 */
using System;

namespace OMInterfaces.BackPrint
	{
	public class BackprintList
		{
		public Guid? Id { get; set; }

		public string Name { get; set; }
		}
	}
