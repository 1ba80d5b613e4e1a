/*
 * Immutable colour with four double channels, built from named constants, from raw RGBA or from a
 * packed 32-bit value. A channel turns into a byte by clamping it to 0..1 and rounding, a step
 * that ToAgbr and ToString share. Equality compares the doubles exactly, so two colours with the
 * same bytes can still be unequal.
 */
using System;

namespace Obrinex.Common
{
	/// <summary>
	/// An RGBA colour, channels 0..1. EMPTY means "no colour chosen"; it and TRANSPARENT are both
	/// invisible but compare unequal.
	/// </summary>
	public sealed class Color : IEquatable<Color>
	{
		readonly double red, green, blue, alpha;

		public static readonly Color EMPTY       = new Color (0, 0, 0, 0);
		public static readonly Color TRANSPARENT = new Color (1, 1, 1, 0);
		public static readonly Color BLACK       = FromBytes (0x00, 0x00, 0x00);
		public static readonly Color RED         = FromBytes (0xFF, 0x00, 0x00);
		public static readonly Color GREEN       = FromBytes (0x00, 0x80, 0x00);
		public static readonly Color BLUE        = FromBytes (0x00, 0x00, 0xFF);
		public static readonly Color DARK_ORANGE = FromBytes (0xFF, 0x8C, 0x00);
		public static readonly Color DEEP_PINK   = FromBytes (0xFF, 0x14, 0x93);
		public static readonly Color DARK_RED    = FromBytes (0x8B, 0x00, 0x00);
		public static readonly Color CHARTRUESE  = FromBytes (0x7F, 0xFF, 0x00);
		public static readonly Color BURLYWOOD   = FromBytes (0xDE, 0xB8, 0x87);

		Color (double red, double green, double blue, double alpha)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}

		/// <summary>
		/// Byte values scale to 0..1; for example 0x80 gives 128/255 ≈ 0.502.
		/// </summary>
		static Color FromBytes (int red, int green, int blue) => new Color (red / 255.0, green / 255.0, blue / 255.0, 1);

		public static Color FromRgba (double red, double green, double blue, double alpha)
		{
			return new Color (red, green, blue, alpha);
		}

		/// <summary>
		/// Unpacks A,G,B,R from the high byte to the low one (the order ToAgbr packs).
		/// </summary>
		public static Color FromAgbr (uint agbr)
		{
			// Red is in the low byte, blue in bits 8-15, green in bits 16-23 and alpha in the top
			// byte, the same layout ToAgbr writes.
			return new Color ((agbr & 0xFF) / 255.0, ((agbr >> 16) & 0xFF) / 255.0, ((agbr >> 8) & 0xFF) / 255.0,
			                  ((agbr >> 24) & 0xFF) / 255.0);
		}

		public uint ToAgbr ()
		{
			// Example: RED packs to 0xFF0000FF, with alpha 255 in the top byte and red 255 in the
			// bottom byte.
			return (Byte (alpha) << 24) | (Byte (green) << 16) | (Byte (blue) << 8) | Byte (red);
		}

		/// <summary>
		/// Values from FromRgba can lie outside 0..1, so they are clamped first: 1.2 gives 255 and
		/// -0.1 gives 0, while 0.502 * 255 = 128.01 rounds to 128.
		/// </summary>
		static uint Byte (double channel) => (uint) Math.Round (Math.Clamp (channel, 0, 1) * 255);

		public Xwt.Drawing.Color ToXwtColor ()
		{
			return new Xwt.Drawing.Color (red, green, blue, alpha);
		}

		/// <summary>
		/// Grey of the same luminance (Rec. 601 weights), alpha kept.
		/// </summary>
		public Color ToGrayscale ()
		{
			// Example: pure red gives 0.299 in every channel.
			double grey = 0.299 * red + 0.587 * green + 0.114 * blue;
			return new Color (grey, grey, grey, alpha);
		}

		public bool Equals (Color other)
		{
			return other is not null && red == other.red && green == other.green && blue == other.blue && alpha == other.alpha;
		}

		public override bool Equals (object obj) => Equals (obj as Color);

		/// <summary>
		/// Hashes the same exact doubles that Equals compares, so equal colours have equal hashes.
		/// </summary>
		public override int GetHashCode () => HashCode.Combine (red, green, blue, alpha);

		/// <summary>
		/// Prints #RRGGBBAA; for example DARK_ORANGE gives #FF8C00FF.
		/// </summary>
		public override string ToString () => $"#{Byte (red):X2}{Byte (green):X2}{Byte (blue):X2}{Byte (alpha):X2}";
	}
}
