/*
 * Fills the covered pixels of scanline rows with a radial gradient whose focus sits away from its
 * centre, for a circle or an ellipse, under the non-zero winding rule. OnFillingNonZero checks the
 * paint type and picks a circular or elliptical, centred or focal fill. Each focal fill fetches
 * the colour ramp once and precomputes the focus offset and the scale 256 / (r² − |d|²). It then
 * walks the rows and each row's linked cells, filling gaps between cells with the running cover
 * and blending each cell's own pixel with its area-corrected coverage. All output goes into
 * BufferData through BufferStartOffset and BufferStride.
 */
using System;

namespace Teltania.Drawing.Rasterizers.Analytical
{
    /// <summary>
    /// Rasterizer for the RadialGradient class
    /// </summary>
    public partial class RadialGradientRasterizer : GradientRasterizer
    {
        /// <summary>
        /// Draws rows startRowIndex to endRowIndex inclusive for a circle of radius RadiusX whose
        /// focus is off centre. Four copies of one row walk follow, differing in two ways. The
        /// ramp's own alpha is either ignored (NoBlendingColor) or used to scale coverage. The
        /// colour index is either wrapped into 0..511 or clamped for Pad. Each pixel's index is 256
        /// × t, where t solves the focal gradient equation in coordinates measured from the focus,
        /// so the focus maps to 0 and the rim to 256.
        /// </summary>
        private void FillingRadialFocal(
            RadialGradient radial,
            uint opacity,
            RowData[] rows,
            int startRowIndex,
            int endRowIndex
            )
        {
            // Opacity is folded into the ramp here, once; no loop below scales by it again. The
            // wrapping loops read indices up to 511 and the Pad loops up to 255, so for wrapping
            // styles the array must hold at least 512 entries.
            uint[] colors = radial.GetLinearColors(opacity);

            // cover is the running sum of cell coverage along the row. alpha keeps the sum from
            // before the current cell, which is the coverage of the gap that precedes that cell.
            int cover;
            int alpha;

            // x is the column of the previous cell. It starts at 0 on each row, and since alpha is
            // 0 then as well, no gap is filled before the first cell.
            int x = 0;
            int area, a;
            // b is the 0..255 blend weight of the pixel being written, either the coverage alone
            // or the coverage scaled by the colour's alpha byte.
            byte b = 0;

            double cx = radial.CenterX;
            double cy = radial.CenterY;

            double r = radial.RadiusX;
            // 256 / r stretches the distance ratio so the rim lands on index 256; it only enters
            // the loops through dhh.
            double dr = 256 / r;

            CellData cur;
            uint color = 0;

            double relativeX = 0;
            double relativeY = 0;
            // le holds relativeY², which stays fixed along a row and is added to relativeX² under
            // the square root.
            double le = 0;

            // The absolute focus is the origin for every pixel: relativeX = column − fx and
            // relativeY = row − fy. Positions are whole pixel numbers with no half-pixel offset.
            double fx = radial.FocusX;
            double fy = radial.FocusY;

            // relative focal point
            double dsx = radial.FocusX - cx;
            double dsy = radial.FocusY - cy;

            // r / (r^2 - |d|^2), where d = (fx - cx,fy - cy)
            double den = r / (r * r - (dsx * dsx + dsy * dsy));
            // The quotient is infinite on a rim focus. Each non-zero component of d
            // is then moved by GradientAdjustment toward the centre and den is recomputed; a zero
            // component stays zero.
            if (double.IsInfinity(den))
            {
                // nudge the focal point to stabilize the equation
                dsx += dsx != 0 ? (dsx < 0 ? GradientAdjustment : -GradientAdjustment) : 0.0f;
                dsy += dsy != 0 ? (dsy < 0 ? GradientAdjustment : -GradientAdjustment) : 0.0f;
                // After the nudge, r² − |d|² is small but no longer zero, so den, and dhh from it,
                // come out finite though large.
                den = r / (r * r - (dsx * dsx + dsy * dsy));
            }
            // dhh = (256 / r) × r / (r² − |d|²) = 256 / (r² − |d|²). Example: r = 100 and d = (50,
            // 0) give 7500 and dhh ≈ 0.0341. A point 50 right of the focus has dot 2500, cross 0
            // and root √(10000 × 2500) = 5000, so (2500 + 5000) × 0.0341 = 256. A point 150 left
            // gives (−7500 + 15000) × 0.0341 = 256 too; both lie on the rim.
            double dhh = dr * den;
            // sep is the cross product (p − f) × d = relativeX·dsy − relativeY·dsx. It enters the
            // root as r²·|p − f|² − sep², and one column step to the right adds dsy to it.
            double sep = 0;
            // a2 = relativeY·dsy and b2 = relativeY·dsx are the row's shares of the dot and cross
            // products. They are set once per row, so the inner loops only add the column terms.
            double a2 = 0;
            double b2 = 0;
            double r2 = r * r;
            // offset indexes BufferData. A row begins at BufferStartOffset + row × BufferStride
            // and the column is added to that.
            int offset = 0;
            int colorIndex = 0;
            uint a1, a11, a12;

            // With NoBlendingColor the blend weight is the coverage alone. The colour's alpha byte
            // is never read, and a fully covered gap is written without reading the destination at
            // all.
            if (radial.Ramp.NoBlendingColor)
            {
                // Any style other than Pad wraps the index into the 512-entry ramp. Two's
                // complement makes a negative index wrap as well: -1 & 0x1FF = 511.
                if (radial.Style != GradientStyle.Pad)
                {
                    // Decrementing first lets the ++ in the loop test start at the original
                    // startRowIndex and still include endRowIndex; startRowIndex then serves as
                    // the current row. rows and the buffer must both hold every row in that range.
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        // All per-row state resets here, so no coverage or column carries from one
                        // row into the next.
                        alpha = cover = x = 0;
                        // The row's distance from the focus and its squared value are computed
                        // once per row rather than per pixel.
                        relativeY = startRowIndex - fy;
                        le = relativeY * relativeY;
                        b2 = relativeY * dsx;
                        a2 = relativeY * dsy;
                        // A null row or an empty cell list leaves that buffer row untouched.
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    // area is read before cover is updated because the cell's own
                                    // alpha needs both the cover including this cell and this
                                    // cell's area.
                                    area = cur.Area;
                                    // A gap exists when at least one column lies strictly between
                                    // the previous cell and this one; e.g. x = 3 and cur.X = 7
                                    // gives columns 4, 5 and 6. Those columns take the cover
                                    // accumulated so far, so nothing is drawn when that sum is
                                    // zero.
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        // Branchless absolute value: alpha >> 31 is −1 for a
                                        // negative and 0 otherwise, so −200 becomes 200. This
                                        // makes opposite windings equally opaque, as the non-zero
                                        // rule needs. The clamp then caps e.g. 300 at 255.
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            // offset is the first pixel after the previous cell,
                                            // and a is reused as the exclusive end index of the
                                            // span.
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            // relativeX starts at the first gap column, x + 1,
                                            // measured from the focus x.
                                            relativeX = x + 1 - fx;
                                            // sep is computed in full once per span and then
                                            // advanced, so the cross product costs no multiply per
                                            // pixel.
                                            sep = relativeX * dsy - b2;
                                            // A fully covered span copies ramp colours straight
                                            // into the buffer, overwriting whatever was there.
                                            if (alpha >= 255)
                                            {
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    // Stepping one column adds 1 to relativeX and dsy to
                                                    // the cross product, while the dot term
                                                    // relativeX·dsx + a2 is recomputed inline. Math.Abs
                                                    // keeps the root defined if the radicand goes
                                                    // negative.
                                                    relativeX++;
                                                    sep += dsy;
                                                    // linear gradient color index
                                                    BufferData[offset] = colors[colorIndex & 0x1FF];
                                                }
                                            }
                                            else
                                            {
                                                // The coverage weight is the same for every pixel of
                                                // the span, so it is set once before the loop.
                                                b = (byte)alpha;
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    sep += dsy;

                                                    // linear gradient color index
                                                    color = colors[colorIndex & 0x1FF];
                                                    // Weights of 254 and 255 count as opaque and
                                                    // overwrite the pixel. Lower weights blend with what
                                                    // is already there.
                                                    if (b >= 254)
                                                        BufferData[offset] = color;
                                                    else
                                                    {
                                                        // In the blend, the red and blue lanes (mask
                                                        // 0xFF00FF) move toward the ramp colour by b/256
                                                        // with one multiply, and green is done on its own.
                                                        // The top byte comes from AlphaCache, indexed by the
                                                        // destination's top byte × 256 + b. Example for
                                                        // green: destination 64, colour 192 and b = 128 give
                                                        // (192 − 64) × 128 >> 8 = 64, plus 64 = 128.
                                                        a1 = BufferData[offset];
                                                        a11 = a1 & 0xFF00FF;
                                                        a12 = (a1 >> 8) & 255u;
                                                        BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // a now changes meaning, from span end to the cell's own
                                    // alpha. That alpha is the cover including this cell minus its
                                    // area share: ((cover << 9) − area) >> 9. Example: cover 100
                                    // and area 25600 give (51200 − 25600) >> 9 = 50, while area 0
                                    // gives the full 100.
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    // A zero result means the cell's pixel gets nothing and the
                                    // buffer is not read or written.
                                    if (a != 0)
                                    {
                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        // The cell's pixel at column cur.X computes its distance
                                        // from scratch, since it lies outside any stepped span.
                                        relativeX = cur.X - fx;
                                        sep = relativeX * dsy - b2;
                                        colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        color = colors[colorIndex & 0x1FF];
                                        a = a > 255 ? 255 : a;
                                        b = (byte)a;
                                        // offset is rebuilt for cur.X. The value left by a span
                                        // loop happens to point there too, but only when a gap was
                                        // drawn.
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        // Unlike the span loop, there is no opaque shortcut here:
                                        // even b = 255 goes through the blend and reads the
                                        // destination.
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // alpha now holds the cover after this cell, which becomes the
                                    // coverage of the gap before the next cell. The gap test
                                    // assumes the cells arrive in rising X order, and the row ends
                                    // when Next is null.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
                else
                {
                    // Calcule gradient
                    startRowIndex--;
                    // Clamped (Pad) variant: indices below 0 use entry 0 and indices
                    // above 254 use entry 255. Beyond the rim, the last colour repeats.
                    while (++startRowIndex <= endRowIndex)
                    {
                        // This is the same walk as the wrapping loop before it; only the index
                        // lookup differs, so a change to one must be made in the other as well.
                        alpha = cover = x = 0;
                        relativeY = startRowIndex - fy;
                        le = relativeY * relativeY;
                        b2 = relativeY * dsx;
                        a2 = relativeY * dsy;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    // As before, columns x + 1 to cur.X − 1 receive the
                                    // accumulated cover, made absolute and capped at 255.
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * dsy - b2;
                                            // In a fully covered span, ramp entries are copied
                                            // without blending. Indices below 0 read entry 0 and
                                            // indices from 255 up read entry 255.
                                            if (alpha >= 255)
                                            {
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    sep += dsy;
                                                    // linear gradient color index
                                                    BufferData[offset] = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                                }
                                            }
                                            else
                                            {
                                                b = (byte)alpha;
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    sep += dsy;

                                                    // linear gradient color index
                                                    color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                                    // The same opaque threshold as in the wrapping loop:
                                                    // coverage of 254 or more overwrites the pixel.
                                                    if (b >= 254)
                                                        BufferData[offset] = color;
                                                    else
                                                    {
                                                        a1 = BufferData[offset];
                                                        a11 = a1 & 0xFF00FF;
                                                        a12 = (a1 >> 8) & 255u;
                                                        BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Example: cover 255 with area 0 gives a = 255, so the cell's
                                    // pixel blends at full weight through the blend expression.
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {
                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        relativeX = cur.X - fx;
                                        sep = relativeX * dsy - b2;
                                        colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        // Clamping example: the rim index 256 and anything beyond
                                        // it read entry 255, −3 reads entry 0, and 254 reads
                                        // itself. Entries above 255 are never touched in Pad mode.
                                        color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                        a = a > 255 ? 255 : a;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // As before, the cover after this cell is handed on as the gap
                                    // coverage for the next one.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without NoBlendingColor, the ramp colour's alpha byte scales the coverage. Even
                // a fully covered span may therefore blend, so there is no separate full-coverage
                // loop.
                if (radial.Style != GradientStyle.Pad)
                {
                    // Calcule gradient
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        alpha = cover = x = 0;
                        relativeY = startRowIndex - fy;
                        le = relativeY * relativeY;
                        b2 = relativeY * dsx;
                        a2 = relativeY * dsy;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * dsy - b2;
                                            // Each pixel reads its own colour's alpha, so the
                                            // weight is recomputed per pixel instead of once per
                                            // span.
                                            for (; offset < a; offset++)
                                            {
                                                // find the gradient color to apply
                                                colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                relativeX++;
                                                sep += dsy;

                                                // linear gradient color index
                                                color = colors[colorIndex & 0x1FF];
                                                // The weight is colour alpha × coverage >> 8.
                                                // Example: colour alpha 255 at coverage 255 gives
                                                // 254, which still takes the overwrite path, while
                                                // colour alpha 128 at coverage 255 gives 127 and
                                                // blends.
                                                b = (byte)(color >> 24);
                                                b = (byte)(alpha * b >> 8);
                                                if (b >= 254)
                                                    BufferData[offset] = color;
                                                else
                                                {
                                                    a1 = BufferData[offset];
                                                    a11 = a1 & 0xFF00FF;
                                                    a12 = (a1 >> 8) & 255u;
                                                    BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    // The cover bookkeeping is unchanged; only the weighting of
                                    // colours differs from the NoBlendingColor loops.
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {
                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        relativeX = cur.X - fx;
                                        sep = relativeX * dsy - b2;
                                        colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        color = colors[colorIndex & 0x1FF];
                                        // The cell's pixel combines its area-corrected coverage
                                        // with the colour's alpha in the same way; e.g. a = 100
                                        // with colour alpha 200 gives 20000 >> 8 = 78.
                                        b = (byte)(color >> 24);
                                        a = a * b >> 8;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // The cover after this cell becomes the coverage of the next
                                    // gap.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
                else
                {
                    // Calcule gradient
                    startRowIndex--;
                    // This loop uses the clamped lookup together with weighting by each colour's
                    // alpha; otherwise it matches the wrapping loop before it.
                    while (++startRowIndex <= endRowIndex)
                    {
                        alpha = cover = x = 0;
                        relativeY = startRowIndex - fy;
                        le = relativeY * relativeY;
                        b2 = relativeY * dsx;
                        a2 = relativeY * dsy;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * dsy - b2;
                                            for (; offset < a; offset++)
                                            {
                                                // find the gradient color to apply
                                                colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                relativeX++;
                                                sep += dsy;

                                                // linear gradient color index
                                                color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                                // The weight comes from the clamped entry's alpha
                                                // and the span's coverage. Beyond the rim every
                                                // pixel repeats entry 255, and with it that entry's
                                                // alpha.
                                                b = (byte)(color >> 24);
                                                b = (byte)(alpha * b >> 8);
                                                if (b >= 254)
                                                    BufferData[offset] = color;
                                                else
                                                {
                                                    a1 = BufferData[offset];
                                                    a11 = a1 & 0xFF00FF;
                                                    a12 = (a1 >> 8) & 255u;
                                                    BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {
                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        relativeX = cur.X - fx;
                                        sep = relativeX * dsy - b2;
                                        colorIndex = (int)((relativeX * dsx + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        // For the cell pixel: clamped colour, weight = coverage ×
                                        // colour alpha >> 8, then the blend with no opaque
                                        // shortcut.
                                        color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                        b = (byte)(color >> 24);
                                        a = a * b >> 8;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // The cover after this cell is handed on to the gap before the
                                    // next cell.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the same fill for an ellipse. Vertical distances are divided by rf = RadiusY /
        /// RadiusX, which maps the ellipse onto a circle of radius RadiusX, and the circular focal
        /// equation is then solved in that space. The four loops mirror the circular ones, with fx2
        /// and fy2 in place of dsx and dsy.
        /// </summary>
        private void FillingEllipseFocal(
            RadialGradient radial,
            uint opacity,
            RowData[] rows,
            int startRowIndex,
            int endRowIndex
            )
        {
            uint[] colors = radial.GetLinearColors(opacity);
            int cover, alpha;

            int x = 0, area, a;
            byte b = 0;

            double cx = radial.CenterX;
            double cy = radial.CenterY;

            double r = radial.RadiusX;
            // Example: RadiusX 100 and RadiusY 50 give rf 0.5, so a row 40 below the centre counts
            // as 80 in circle space.
            double rf = radial.RadiusY / radial.RadiusX;
            // As for the circle, 256 / r makes the rim of the mapped circle land on index 256.
            double dr = 256 / r;

            CellData cur;
            uint color = 0;

            double relativeX = 0;
            double relativeY = 0;
            double le = 0;

            double fx = radial.FocusX;
            double fy = radial.FocusY;

            // fx2 stays in pixels because the horizontal axis is not scaled.
            double fx2 = radial.FocusX - cx;
            // The focus's vertical offset is scaled like every row; e.g. 10 with rf 0.5 becomes
            // 20.
            double fy2 = (radial.FocusY - cy) / rf;

            // den and the nudge below work on the scaled offsets, so the focus counts as on the
            // rim when fx2² + fy2² = r².
            double den = r / (r * r - (fx2 * fx2 + fy2 * fy2));
            if (double.IsInfinity(den))
            {
                // nudge the focal point to stabilize the equation
                fx2 += fx2 != 0 ? (fx2 < 0 ? GradientAdjustment : -GradientAdjustment) : 0.0f;
                fy2 += fy2 != 0 ? (fy2 < 0 ? GradientAdjustment : -GradientAdjustment) : 0.0f;
                den = r / (r * r - (fx2 * fx2 + fy2 * fy2));
            }
            // dhh = 256 / (r² − fx2² − fy2²), the same scale as in the circular fill.
            double dhh = dr * den;
            double sep = 0;
            double a2 = 0, b2 = 0;
            double r2 = r * r;
            int offset = 0;
            int colorIndex = 0;
            uint a1, a11, a12;

            // In this half the ramp's alpha is ignored and the coverage alone weights each blend.
            if (radial.Ramp.NoBlendingColor)
            {
                if (radial.Style != GradientStyle.Pad)
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        alpha = cover = x = 0;
                        // This is the row's distance from the focus in circle space: scale the
                        // distance to cy, then subtract the scaled focus offset. Example: cy 100,
                        // focus y 110, rf 0.5 and row 140 give (140 − 100) / 0.5 − 20 = 60.
                        relativeY = ((startRowIndex - cy) / rf) - fy2;
                        le = relativeY * relativeY;
                        // b2 and a2 are the row shares of the cross and dot products, now built
                        // from the scaled focus offset.
                        b2 = relativeY * fx2;
                        a2 = relativeY * fy2;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    // Gap columns between cells take the accumulated cover, as in
                                    // the circular fill.
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            // The horizontal distance is unscaled: x + 1 − fx
                                            // equals (x + 1 − cx) − fx2.
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * fy2 - b2;
                                            if (alpha >= 255)
                                            {
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    // One column step adds fy2 to the cross product,
                                                    // just as dsy does in the circular fill.
                                                    sep += fy2;
                                                    // linear gradient color index
                                                    BufferData[offset] = colors[colorIndex & 0x1FF];
                                                }
                                            }
                                            else
                                            {
                                                // The coverage weight is fixed for the whole span,
                                                // so it is set before the loop.
                                                b = (byte)alpha;
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    sep += fy2;

                                                    // linear gradient color index
                                                    color = colors[colorIndex & 0x1FF];
                                                    // Weights of 254 or more overwrite the pixel;
                                                    // anything lower blends lane by lane.
                                                    if (b >= 254)
                                                        BufferData[offset] = color;
                                                    else
                                                    {
                                                        a1 = BufferData[offset];
                                                        a11 = a1 & 0xFF00FF;
                                                        a12 = (a1 >> 8) & 255u;
                                                        BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    cover += cur.Coverage;
                                    // This is the cell pixel's area-corrected coverage; e.g. cover
                                    // 200 and area 51200 give (102400 − 51200) >> 9 = 100.
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {
                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        // The cell pixel's x is measured from the absolute focus
                                        // x, the same origin the spans use.
                                        relativeX = cur.X - fx;
                                        sep = relativeX * fy2 - b2;
                                        colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        color = colors[colorIndex & 0x1FF];
                                        a = a > 255 ? 255 : a;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // The cover after this cell becomes the coverage of the
                                    // following gap.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
                else
                {
                    // Calcule gradient
                    startRowIndex--;
                    // In this Pad variant for the ellipse, indices clamp to 0..255 instead of
                    // wrapping.
                    while (++startRowIndex <= endRowIndex)
                    {
                        alpha = cover = x = 0;
                        relativeY = ((startRowIndex - cy) / rf) - fy2;
                        le = relativeY * relativeY;
                        b2 = relativeY * fx2;
                        a2 = relativeY * fy2;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * fy2 - b2;
                                            // A fully covered span writes clamped ramp entries
                                            // directly, without reading the destination.
                                            if (alpha >= 255)
                                            {
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    sep += fy2;
                                                    // linear gradient color index
                                                    BufferData[offset] = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                                }
                                            }
                                            else
                                            {
                                                b = (byte)alpha;
                                                for (; offset < a; offset++)
                                                {
                                                    // find the gradient color to apply
                                                    colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                    relativeX++;
                                                    sep += fy2;

                                                    // linear gradient color index
                                                    color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                                    if (b >= 254)
                                                        BufferData[offset] = color;
                                                    else
                                                    {
                                                        a1 = BufferData[offset];
                                                        a11 = a1 & 0xFF00FF;
                                                        a12 = (a1 >> 8) & 255u;
                                                        BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {

                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        relativeX = cur.X - fx;
                                        sep = relativeX * fy2 - b2;
                                        colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        // Outside the ellipse's rim the index exceeds 255 and
                                        // reads the last entry, so the final colour extends
                                        // outward.
                                        color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                        a = a > 255 ? 255 : a;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // The cover is handed on to the next gap.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
            }
            else
            {
                // This is the wrapped lookup with weighting by each colour's alpha, for the
                // ellipse.
                if (radial.Style != GradientStyle.Pad)
                {
                    // Calcule gradient
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        alpha = cover = x = 0;
                        relativeY = ((startRowIndex - cy) / rf) - fy2;
                        le = relativeY * relativeY;
                        b2 = relativeY * fx2;
                        a2 = relativeY * fy2;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * fy2 - b2;
                                            for (; offset < a; offset++)
                                            {
                                                // find the gradient color to apply
                                                colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                relativeX++;
                                                sep += fy2;

                                                // linear gradient color index
                                                color = colors[colorIndex & 0x1FF];
                                                b = (byte)(color >> 24);
                                                // The weight is colour alpha × gap coverage >> 8,
                                                // computed afresh for each pixel.
                                                b = (byte)(alpha * b >> 8);
                                                if (b >= 254)
                                                    BufferData[offset] = color;
                                                else
                                                {
                                                    a1 = BufferData[offset];
                                                    a11 = a1 & 0xFF00FF;
                                                    a12 = (a1 >> 8) & 255u;
                                                    BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {

                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        relativeX = cur.X - fx;
                                        sep = relativeX * fy2 - b2;
                                        colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        color = colors[colorIndex & 0x1FF];
                                        b = (byte)(color >> 24);
                                        // The cell pixel's weight combines its area-corrected
                                        // coverage with the colour's alpha.
                                        a = a * b >> 8;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // The cover is handed on to the next gap.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
                else
                {
                    // Calcule gradient
                    startRowIndex--;
                    // This is the clamped lookup with weighting by each colour's alpha, the last
                    // of the four ellipse variants.
                    while (++startRowIndex <= endRowIndex)
                    {
                        alpha = cover = x = 0;
                        relativeY = ((startRowIndex - cy) / rf) - fy2;
                        le = relativeY * relativeY;
                        b2 = relativeY * fx2;
                        a2 = relativeY * fy2;
                        if (rows[startRowIndex] != null)
                        {
                            cur = rows[startRowIndex].First;
                            if (cur != null)
                            {
                                do
                                {
                                    area = cur.Area;
                                    if ((cur.X > x + 1) && (alpha != 0))
                                    {
                                        alpha = (alpha ^ (alpha >> 31)) - (alpha >> 31);
                                        alpha = alpha > 255 ? 255 : alpha;
                                        if (alpha != 0)
                                        {
                                            offset = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            a = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                            relativeX = x + 1 - fx;
                                            sep = relativeX * fy2 - b2;
                                            for (; offset < a; offset++)
                                            {
                                                // find the gradient color to apply
                                                colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                                relativeX++;
                                                sep += fy2;

                                                // linear gradient color index
                                                color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                                b = (byte)(color >> 24);
                                                // Beyond the rim, entry 255's alpha together with
                                                // the coverage sets the weight of every pixel.
                                                b = (byte)(alpha * b >> 8);
                                                if (b >= 254)
                                                    BufferData[offset] = color;
                                                else
                                                {
                                                    a1 = BufferData[offset];
                                                    a11 = a1 & 0xFF00FF;
                                                    a12 = (a1 >> 8) & 255u;
                                                    BufferData[offset] =
                                                            AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                            ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                            ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cur.Coverage;
                                    a = (cover << 9) - area >> 9;

                                    if (a != 0)
                                    {
                                        a = (a ^ (a >> 31)) - (a >> 31);
                                        a = a > 255 ? 255 : a;
                                        relativeX = cur.X - fx;
                                        sep = relativeX * fy2 - b2;
                                        colorIndex = (int)((relativeX * fx2 + a2 + Math.Sqrt(Math.Abs(r2 * (relativeX * relativeX + le) - sep * sep))) * dhh);
                                        // The cell pixel's colour is clamped like the span's; its
                                        // weight is coverage × colour alpha >> 8.
                                        color = colors[colorIndex < 0 ? 0 : colorIndex > 254 ? 255 : colorIndex];
                                        b = (byte)(color >> 24);
                                        a = a * b >> 8;
                                        b = (byte)a;
                                        offset = BufferStartOffset + startRowIndex * BufferStride + cur.X;
                                        a1 = BufferData[offset];
                                        a11 = a1 & 0xFF00FF;
                                        a12 = (a1 >> 8) & 255u;
                                        BufferData[offset] =
                                                AlphaCache[((a1 >> 24 & 255) << 8) + b] |
                                                ((((((color & 0xFF00) >> 8) - a12) * b >> 8) + a12) << 8 & 0xFF00) |
                                                ((((color & 0xFF00FF) - a11) * b >> 8) + a11 & 0xFF00FF);
                                    }
                                    // The cover is handed on to the next gap, and the row ends
                                    // when Next is null.
                                    alpha = cover;
                                    x = cur.X;
                                    cur = cur.Next;
                                } while (cur != null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filling.
        /// </summary>
        /// <param name="paint">The paint.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="startRowIndex">Start row index.</param>
        /// <param name="endRowIndex">End row index.</param>
        /// <param name="gammaLutRed">The gamma lut red.</param>
        /// <param name="gammaLutGreen">The gamma lut green.</param>
        /// <param name="gammaLutBlue">The gamma lut blue.</param>
        protected override void OnFillingNonZero(
            PaintMaterial paint,
            RowData[] rows,
            int startRowIndex,
            int endRowIndex,
            byte[] gammaLutRed,
            byte[] gammaLutGreen,
            byte[] gammaLutBlue)
        {
            // A paint other than RadialGradient is reported through
            // NotMatchPaintTypeException.Publish, and nothing is drawn if Publish returns.
            if (!(paint.Paint is RadialGradient))
            {
                NotMatchPaintTypeException.Publish(typeof(RadialGradient), (paint.Paint.GetType()));
                return;
            }

            RadialGradient radial = paint.Paint as RadialGradient;

            // Equal radii choose the circular fills. Unequal radii choose the elliptical ones,
            // whose vertical scale is RadiusY / RadiusX.
            if (radial.RadiusX == radial.RadiusY)
            {
                // The comparisons are exact, so a focus off the centre by any amount, however
                // small, takes the focal path.
                if (radial.FocusX == radial.CenterX && radial.FocusY == radial.CenterY)
                    FillingRadial(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
                else
                    FillingRadialFocal(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
            }
            else
            {
                // Both elliptical variants receive paint.ScaledOpacity and the three gamma tables,
                // as the circular ones do.
                if (radial.FocusX == radial.CenterX && radial.FocusY == radial.CenterY)
                    FillingEllipse(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
                else
                    FillingEllipseFocal(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
            }
        }
    }
}
