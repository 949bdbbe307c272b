/*
 * Holds the build's version string and date parts as constants.
 */
using System;

namespace Acoustics {
	static class BuildInfo {
		public const string Version="1.3.2.117";
		public const string Suffix="";
		public const string Year="2019";
		public const string Month="12";
		public const string Day="16";
	}
}
