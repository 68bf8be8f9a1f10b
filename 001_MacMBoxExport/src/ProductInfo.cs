/*
 * Builds product display names from a fixed base name and a settable version string, and adds
 * edition suffixes; an empty version gives the base name with no trailing space.
 */
using System;

using MacMBoxExport;

namespace MacMBoxExport
{
	public static class ProductInfo
	{
		public const string BaseName = "TalsaTix Email Address Extractor";

		/// <summary>
		/// Set this before reading the name properties, which read it each time they are called.
		/// </summary>
		public static string Version { get; set; } = string.Empty;

		public static string Copyright { get; set; } = string.Empty;

		public static string NameWithVersion
		{
			get { return string.IsNullOrEmpty(Version) ? BaseName : (BaseName + " " + Version); }
		}

		public static string DemoName
		{
			get { return NameWithVersion + " Demo"; }
		}

		public static string StandardName
		{
			get { return NameWithVersion + " Standard"; }
		}

		public static string ProName
		{
			get { return NameWithVersion + " Pro"; }
		}

		public static string AboutVersion
		{
			// Unlike NameWithVersion, puts the word "Version" before the version string.
			get { return string.IsNullOrEmpty(Version) ? BaseName : (BaseName + " Version " + Version); }
		}
	}
}
