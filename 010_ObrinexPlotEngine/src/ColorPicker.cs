/*
 * Hands out plot colors from a fixed palette, favouring the least used one, with use counts kept
 * in shared static state. New picks and counts a color, Existing counts a color chosen elsewhere
 * so New avoids it, and Clear resets every count.
 */
using System;
using Obrinex.Common;


namespace Obrinex.PlotEngine
{
    public static class ColorPicker
    {
        static readonly Color[] colors = new Color[] {
            Color.BLUE,
            Color.GREEN,
            Color.RED,
            Color.DARK_ORANGE,
            Color.BLACK,
            Color.DEEP_PINK,
            Color.DARK_RED,
            Color.CHARTRUESE,
            Color.BURLYWOOD
        };
        /// <summary>
        /// One use count per palette entry, indexed in step with colors.
        /// </summary>
        static readonly ulong[] counts = new ulong[colors.Length];

        public static Color New()
        {
            // find smallest count
            ulong min = ulong.MaxValue;
            foreach (ulong value in counts)
            {
                if (value < min)
                {
                    min = value;
                }
            }

            // Takes the first entry whose count equals the minimum, so ties go to the earlier
            // color; counts 1,1,0,… give RED.
            Color color = colors[0];
            for (int i = 0; i < colors.Length; i++)
            {
                Console.WriteLine(colors[i]);
                if (counts[i] == min)
                {
                    color = colors[i];
                    counts[i]++;
                    break;
                }
            }
            return color;
        }

        public static void Clear()
        {
            for (int i = 0; i < counts.Length; i++)
            {
                counts[i] = 0;
            }
        }

        /// <summary>
        /// A color outside the palette changes no count.
        /// </summary>
        public static void Existing(Color color)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                if (color.Equals(colors[i]))
                {
                    counts[i]++;
                    break;
                }
            }
        }
    }
}
