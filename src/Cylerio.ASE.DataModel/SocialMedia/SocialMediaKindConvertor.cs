/*
 * Maps SocialMediaKind to and from its text name; only Twitter is handled.
 */
using System;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.SocialMedia
{
	[ComVisible(false)]
	public class SocialMediaKindConvertor
	{
		public static string ToString(SocialMediaKind kind)
		{
			switch (kind)
			{
				case SocialMediaKind.Twitter:
					return "Twitter";
			}
			return null;
		}

		/// <summary>
		/// Matching ignores case; any other text throws ArgumentException.
		/// </summary>
		public static SocialMediaKind ToEnum(string kind)
		{
			switch (kind.ToLower())
			{
				case "twitter":
					return SocialMediaKind.Twitter;
			}
			throw new ArgumentException("Kind is invalid " + kind);
		}
	}
}
