/*
 * Describes a grid of identical products on one page and derives the page size from it. Each
 * column or row takes the product size plus one gap, and the page adds one extra gap, the offset
 * and a margin on both sides.
 */
using System;
using System.Windows;

namespace OMInterfaces
{
    public class WalletParams
    {
        public Double ProdWidth;
        public Double ProdHeight;
        public int Columns;
        public int Rows;
        public Double GapY;
        public Double GapX;
        public Double Margin;
        public Double OffsetX;
        public Double OffsetY;
        public String Channel;

        public Double PageWidIn
        {
            get
            {
                // For example, width 2, gap 0.1, three columns, no offset and margin 0.25 give
                // 2.1*3 + 0.1 + 0.5 = 6.9.
                return (ProdWidth + GapX) * (Columns) + GapX + OffsetX + (Margin * 2);
            }
        }

        public Double PageHtIn
        {
            get
            {
                return (ProdHeight + GapY) * (Rows) + GapY + OffsetY + (Margin * 2);
            }
        }

        /// <summary>
        /// Returns the product's width and height, not PageWidIn by PageHtIn.
        /// </summary>
        public  Size PageSize
        {
            get
            {
                return new Size {
                    Width = ProdWidth,
                    Height = ProdHeight
                };
            }
        }
    }
}
