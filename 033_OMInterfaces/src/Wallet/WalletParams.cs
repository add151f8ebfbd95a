/*
 * Grid layout of products on one page, with derived page dimensions.
 */
using System.Windows;

namespace OMInterfaces.Wallet {
    public class WalletParams {
        public double ProdWidth;
        public double ProdHeight;
        public int Columns;
        public int Rows;
        public double GapY;
        public double GapX;
        public double Margin;
        public double OffsetX;
        public double OffsetY;
        public string Channel;

        /// <summary>
        /// Gaps sit between and around the columns: 2 columns of width 3.5 with GapX 0.25 and no
        /// offset or margin give 3.75*2+0.25 = 7.75.
        /// </summary>
        public double PageWidIn => (ProdWidth + GapX) * Columns + GapX + OffsetX + Margin * 2;

        public double PageHtIn => (ProdHeight + GapY) * Rows + GapY + OffsetY + Margin * 2;

        public Size PageSize =>
            new Size
				{
				Width = ProdWidth,
				Height = ProdHeight
				};
        }
    }
