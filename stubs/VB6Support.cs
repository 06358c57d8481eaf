// Stand-in for Microsoft.VisualBasic.Compatibility.dll (not shipped with Mono): the VB6 twips-per-pixel helpers.
using System;
using System.Drawing;

namespace Microsoft.VisualBasic.Compatibility.VB6
{
	/// <summary>
	/// VB6 conversion helpers.
	/// </summary>
	public static class Support
	{
		/// <summary>
		/// Twips per horizontal screen pixel (1440 / DPI; 15 when the screen cannot be asked).
		/// </summary>
		public static float TwipsPerPixelX()
		{
			return TwipsPerPixel(true);
		}

		/// <summary>
		/// Twips per vertical screen pixel (1440 / DPI; 15 when the screen cannot be asked).
		/// </summary>
		public static float TwipsPerPixelY()
		{
			return TwipsPerPixel(false);
		}

		private static float TwipsPerPixel(bool horizontal)
		{
			try
			{
				using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
				{
					float dpi = horizontal ? g.DpiX : g.DpiY;
					if (dpi > 0)
						return 1440f / dpi;
				}
			}
			catch
			{
			}
			return 15f;
		}
	}
}
