using System;

namespace GalriNor.Types.Utilities
{
	/// <summary>Enum bits for the type of system that is beeing dealt with in an application.</summary>
	public enum ProcessBits
	{
		/// <summary>32 bit system.</summary>
		X32 = 0,

		/// <summary>64 bit system.</summary>
		X64 = 1
	}
}
