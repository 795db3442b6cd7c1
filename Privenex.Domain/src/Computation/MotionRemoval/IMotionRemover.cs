using Privenex.Domain.Common;
using GalriNor.Types.Geometry;
using System;
using System.Linq;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Utils.Logger;

namespace Privenex.Domain.Computation.MotionRemoval
{
	/// <summary>
	/// Removes motion in a point by movement of its reference probe.
	/// </summary>
	/// <remarks>
	/// In case of Pure Translation, the reference point shift is between the reference 3D set, and the currently computed one.
	/// Note: world points in reference are in converted CS!!!
	/// </remarks>
	internal interface IMotionRemover
	{
		/// <summary>
		/// Transforms the point from the converted to data source CS.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		Point3D? Transform(Point3D? point);

		/// <summary>
		/// Transforms the point from the data source to the converted CS.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		Point3D? InverseTransform(Point3D? point);
	}
}
