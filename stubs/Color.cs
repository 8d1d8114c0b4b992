// Stand-in for the GDF game framework (see README.md): colours, kept as state for `show`.
using System;
using System.Globalization;

namespace GDF
{
	public struct Color
	{
		public byte R, G, B, A;

		public static Color FromByteFormat(byte r, byte g, byte b, byte a) => new Color { R = r, G = g, B = b, A = a };

		public static Color FromHex(string hex)
		{
			int value = int.Parse(hex, NumberStyles.HexNumber);
			return FromByteFormat((byte)(value >> 16), (byte)(value >> 8), (byte)value, 255);
		}

		public static Color White => FromHex("FFFFFF");
		public static Color Gray => FromHex("808080");
		public static Color Black => FromHex("000000");
		public static Color Blue => FromHex("0000FF");
		public static Color Cyan => FromHex("00FFFF");
		public static Color Red => FromHex("FF0000");
		public static Color Green => FromHex("00FF00");
		public static Color Yellow => FromHex("FFFF00");

		public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
	}
}
