using System;

namespace OMInterfaces.Enums
	{
	/// <summary>
	/// Check options for the db Checkoption field
	/// </summary>
	[Flags]
	public enum CheckOption
		{
		/// <summary>
		/// Values combine: Duplex | Index is 5.
		/// </summary>
		None = 0,
		Duplex = 0x1,
		Border = 0x2,
		Index = 0x4,
		Optimize = 0x8,
		IndexPrints = Index,
		LenticularIndexPrint = Index
		}
	}
