using System;
using System.Collections.Generic;

namespace Teltania.Drawing.Rasterizers
{
    /// <summary>
    /// Turns an outline into anti-aliased cells per buffer row and hands them to the fill
    /// routines of a gradient. Coordinates are in pixels, 256 subpixel steps each.
    /// </summary>
    public abstract class GradientRasterizer : IBufferDrawer
    {
        /// <summary>
        /// Even-odd coverage folds back every 512 steps.
        /// </summary>
        protected const int ColorIndexDoubleScale = 512;

        private static readonly uint[] mAlphaCache = BuildAlphaCache();

        /// <summary>
        /// At (destination alpha &lt;&lt; 8) + alpha: the alpha of the blend, already in bits 24 to 31.
        /// </summary>
        protected static uint[] AlphaCache { get { return mAlphaCache; } }

        public PixelBuffer Buffer { get; set; }

        protected uint[] BufferData { get { return Buffer.Data; } }
        protected int BufferStride { get { return Buffer.Stride; } }
        protected int BufferStartOffset { get { return Buffer.StartOffset; } }

        /// <summary>
        /// Fills the closed outline through coordinates (x0, y0, x1, y1, ...) into Buffer. The
        /// gamma tables, when a corrector is given, apply to blended pixels.
        /// </summary>
        public void Fill(PaintMaterial paint, double[] coordinates, FillingRule rule, IGammaCorrector gammaCorrector = null)
        {
            var points = new List<double>(coordinates);
            points = Clip(points, 0, 0, false);
            points = Clip(points, 0, Buffer.Width, true);
            points = Clip(points, 1, 0, false);
            points = Clip(points, 1, Buffer.Height, true);

            RowData[] rows = new RowData[Buffer.Height];
            int startRowIndex = int.MaxValue, endRowIndex = -1;
            int count = points.Count / 2;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                AddEdge(rows, (int)Math.Round(points[2 * i] * 256), (int)Math.Round(points[2 * i + 1] * 256),
                    (int)Math.Round(points[2 * j] * 256), (int)Math.Round(points[2 * j + 1] * 256));
            }
            for (int y = 0; y < rows.Length; y++)
            {
                if (rows[y] != null)
                {
                    startRowIndex = Math.Min(startRowIndex, y);
                    endRowIndex = y;
                }
            }
            if (endRowIndex < 0)
                return;

            if (rule == FillingRule.EvenOdd)
            {
                if (gammaCorrector != null)
                    OnFillingEvenOdd(paint, rows, startRowIndex, endRowIndex, gammaCorrector.GetLookupTableRed(),
                        gammaCorrector.GetLookupTableGreen(), gammaCorrector.GetLookupTableBlue());
                else
                    OnFillingEvenOdd(paint, rows, startRowIndex, endRowIndex);
            }
            else
            {
                if (gammaCorrector != null)
                    OnFillingNonZero(paint, rows, startRowIndex, endRowIndex, gammaCorrector.GetLookupTableRed(),
                        gammaCorrector.GetLookupTableGreen(), gammaCorrector.GetLookupTableBlue());
                else
                    OnFillingNonZero(paint, rows, startRowIndex, endRowIndex);
            }
        }

        protected abstract void OnFillingNonZero(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex);
        protected abstract void OnFillingNonZero(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex,
            byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue);
        protected abstract void OnFillingEvenOdd(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex);
        protected abstract void OnFillingEvenOdd(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex,
            byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue);

        private static uint[] BuildAlphaCache()
        {
            var cache = new uint[256 * 256];
            for (uint dst = 0; dst < 256; dst++)
                for (uint a = 0; a < 256; a++)
                    cache[(dst << 8) + a] = (a + dst * (255 - a) / 255) << 24;
            return cache;
        }

        /// <summary>
        /// Keeps the side of the line (axis 0: x, 1: y) = limit below or above it. The parts
        /// outside become edges along the line, so the winding inside stays as it was.
        /// </summary>
        private static List<double> Clip(List<double> points, int axis, double limit, bool keepBelow)
        {
            var result = new List<double>();
            int count = points.Count / 2;
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                double a = points[2 * i + axis], b = points[2 * j + axis];
                bool aInside = keepBelow ? a <= limit : a >= limit;
                bool bInside = keepBelow ? b <= limit : b >= limit;
                if (aInside)
                {
                    result.Add(points[2 * i]);
                    result.Add(points[2 * i + 1]);
                }
                if (aInside != bInside)
                {
                    double t = (limit - a) / (b - a);
                    int other = 1 - axis;
                    double crossing = points[2 * i + other] + (points[2 * j + other] - points[2 * i + other]) * t;
                    result.Add(axis == 0 ? limit : crossing);
                    result.Add(axis == 0 ? crossing : limit);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits an edge (in 1/256 pixel) at row boundaries; every split point is computed once,
        /// so the pieces meet exactly.
        /// </summary>
        private static void AddEdge(RowData[] rows, int x1, int y1, int x2, int y2)
        {
            if (y1 == y2)
                return;
            int x = x1, y = y1;
            while (true)
            {
                int row = y2 > y1 ? y >> 8 : (y - 1) >> 8;
                int boundary = y2 > y1 ? (row + 1) << 8 : row << 8;
                if (y2 > y1 ? y2 <= boundary : y2 >= boundary)
                {
                    AddRowPiece(rows, row, x, y, x2, y2);
                    return;
                }
                int nextX = x1 + (int)((long)(boundary - y1) * (x2 - x1) / (y2 - y1));
                AddRowPiece(rows, row, x, y, nextX, boundary);
                x = nextX;
                y = boundary;
            }
        }

        /// <summary>
        /// Splits a piece within one row at pixel boundaries and adds each part to its cell.
        /// </summary>
        private static void AddRowPiece(RowData[] rows, int row, int x1, int y1, int x2, int y2)
        {
            if (y1 == y2)
                return;
            if (x1 == x2)
            {
                int cellX = x1 >> 8;
                AddCell(rows, row, cellX, y2 - y1, (y2 - y1) * 2 * (x1 - (cellX << 8)));
                return;
            }
            int x = x1, y = y1;
            while (true)
            {
                int column = x2 > x1 ? x >> 8 : (x - 1) >> 8;
                int boundary = x2 > x1 ? (column + 1) << 8 : column << 8;
                int left = column << 8;
                if (x2 > x1 ? x2 <= boundary : x2 >= boundary)
                {
                    AddCell(rows, row, column, y2 - y, (y2 - y) * (x - left + x2 - left));
                    return;
                }
                int nextY = y1 + (int)((long)(boundary - x1) * (y2 - y1) / (x2 - x1));
                AddCell(rows, row, column, nextY - y, (nextY - y) * (x - left + boundary - left));
                x = boundary;
                y = nextY;
            }
        }

        /// <summary>
        /// Adds to the cell at x of the row, keeping the row's cells sorted with one per X.
        /// </summary>
        private static void AddCell(RowData[] rows, int row, int x, int coverage, int area)
        {
            if (rows[row] == null)
                rows[row] = new RowData();
            CellData previous = null, cell = rows[row].First;
            while (cell != null && cell.X < x)
            {
                previous = cell;
                cell = cell.Next;
            }
            if (cell == null || cell.X != x)
            {
                cell = new CellData { X = x, Next = cell };
                if (previous == null)
                    rows[row].First = cell;
                else
                    previous.Next = cell;
            }
            cell.Coverage += coverage;
            cell.Area += area;
        }
    }
}
