using System;
using System.Collections.Generic;

namespace GalriNor.Types.Utilities
{
	/// <summary>
	/// Interface for running actions and functions while keeping track of times per situation/operation.
	/// </summary>
	public interface ITimedRunner
	{
		/// <summary>
		/// Gets the combined elapsed times in seconds.
		/// </summary>
		/// <value>
		/// The dictionary with keys and combined seconds.
		/// </value>
		IReadOnlyDictionary<string, double> ElapsedSeconds { get; }

		/// <summary>
		/// Gets or sets a value indicating whether new results should be added instead of replacing results.
		/// </summary>
		bool AddNotReplace { get; set; }

		/// <summary>
		/// Elapsed time is stored under the key in ElapsedSeconds. AddNotReplace decides whether a
		/// repeated key adds to the earlier time or replaces it.
		/// </summary>
		void Run(string key, Action action);

		void Run(Enum key, Action action);

		T Run<T>(string key, Func<T> func);

		T Run<T>(Enum key, Func<T> func);

		void Clear();
	}
}
