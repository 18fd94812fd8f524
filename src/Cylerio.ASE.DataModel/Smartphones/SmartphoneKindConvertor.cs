/*
 * Converts SmartphoneKind to and from its name, for the four kinds Iphone, Android, WindowsApp and
 * WindowsPhone.
 */
using System;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Smartphones
{
	[ComVisible(false)]
	public class SmartphoneKindConvertor
	{
		/// <summary>
		/// Any other value gives null.
		/// </summary>
		public static string ToString(SmartphoneKind kind)
		{
			switch (kind)
			{
				case SmartphoneKind.Iphone:
					return "Iphone";
				case SmartphoneKind.Android:
					return "Android";
				case SmartphoneKind.WindowsApp:
					return "WindowsApp";
				case SmartphoneKind.WindowsPhone:
					return "WindowsPhone";
			}
			return null;
		}

		public static SmartphoneKind ToEnum(string kind)
		{
			// Matching ignores case, so "IPHONE" gives Iphone; unknown text throws
			// ArgumentException, and null throws when it is lowercased.
			switch (kind.ToLowerInvariant())
			{
				case "iphone":
					return SmartphoneKind.Iphone;
				case "android":
					return SmartphoneKind.Android;
				case "windowsapp":
					return SmartphoneKind.WindowsApp;
				case "windowsphone":
					return SmartphoneKind.WindowsPhone;
			}
			throw new ArgumentException("Kind is invalid " + kind);
		}
	}
}
