/*
 * Stores one border thickness per side and gives the combined horizontal and vertical totals, set
 * from four values, one shared value, or a millimetre size converted at a given dpi.
 */
using System;

namespace ColorConvert
{
    
    public class BorderSize
    {
        public readonly int Top;
        public readonly int Left;
        public readonly int Right;
        public readonly int Bottom;

        public int Width => this.Left + this.Right;

        public int Height => this.Top + this.Bottom;

        /// <summary>
        /// The parameters run top, bottom, left, right, not the order the fields are declared in.
        /// </summary>
        public BorderSize(int top, int bottom, int left, int right)
        {
            this.Top = top;
            this.Left = left;
            this.Right = right;
            this.Bottom = bottom;
        }

        public BorderSize(int all)
        {
            this.Top = all;
            this.Bottom = all;
            this.Left = all;
            this.Right = all;
        }

        public BorderSize(int borderMm, double dpi)
        {
            // Dividing by 25.4 turns millimetres into inches. For example, 5 mm at 300 dpi gives
            // 59.06, which rounds to 59 on every side.
            int temp2 = (int)Math.Round(borderMm / 25.4 * dpi);
            this.Top = temp2;
            this.Bottom = temp2;
            this.Left = temp2;
            this.Right = temp2;
        }
    }
}
