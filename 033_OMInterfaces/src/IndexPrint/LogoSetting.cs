/*
 * Logo metadata, with LogoImage adding the raw image bytes to the same fields.
 */
using System;

namespace OMInterfaces.IndexPrint
	{
	public class LogoSetting
		{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public string FileName { get; set; }
		}

	public class LogoImage : LogoSetting
		{
		public byte[] Image { get; set; }
		}
	}
