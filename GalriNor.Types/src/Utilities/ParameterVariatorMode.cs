namespace GalriNor.Types.Utilities
{
	/// <summary>Describes the different variation modes.</summary>
	public enum ParameterVariatorMode
	{
		/// <summary>Parameter variations happen additively each calculation round.</summary>
		Additive = 0,

		/// <summary>Parameter variations happen multiplicatively each calculation round.</summary>
		Multiplicative = 1
	}
}
