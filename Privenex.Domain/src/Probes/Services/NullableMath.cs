/*
 * Takes the absolute value and keeps null as null; for example, -2.5 becomes 2.5.
 */
using System;

namespace Privenex.Domain.Probes.Services
{
   internal static class NullableMath
   {
      public static double? Abs( double? value )
      {
         return value is null ? null : Math.Abs( value.Value );
      }
   }
}
