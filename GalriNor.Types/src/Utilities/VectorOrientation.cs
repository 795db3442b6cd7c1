using System;


namespace GalriNor.Types.Utilities
{
	/// <summary>
	/// Enum to indicate the last motion directino relative to the viewing angle.
	/// </summary>
	public enum VectorOrientation
	{
		/// <summary>Unknown or no motion.</summary>
		Unknown = 0,

		/// <summary>Right orientation -> Increasing x coordinate (OpenGL).</summary>
		Right = 1,

		/// <summary>Up orientation -> Increasing y coordinate (OpenGL).</summary>
		Up = 2,

		/// <summary>Left orientation ->  Decreasing x coordinate (OpenGL).</summary>
		Left = 3,

		/// <summary>Down orientation ->  Decreasing y coordinate (OpenGL).</summary>
		Down = 4
	}
}
