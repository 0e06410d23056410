/*
 * Fills rows of coverage cells with a radial gradient whose focus is offset from its centre, under
 * the even-odd rule, and writes packed ARGB pixels into BufferData. OnFillingEvenOdd checks that
 * the paint is a RadialGradient and routes it by two tests: whether the radii are equal and
 * whether the focus is on the centre. FillingRadialFocalEvenOdd serves a circle, and
 * FillingEllipseFocalEvenOdd serves an ellipse, which it maps into circle space by dividing
 * vertical offsets by RadiusY / RadiusX. Each focal filler first derives one scale factor from the
 * radius and the focus offset. It then walks every row's cell list left to right with a running
 * cover, painting the gap between cells at the folded cover and each cell's own pixel at cover
 * minus area. A pixel's gradient index is its position between the focus and the circle in 256
 * steps, wrapped by & 511 for non-Pad styles or clamped to 0..255 for Pad, and each filler splits
 * this loop four ways by the ramp's NoBlendingColor flag and by Pad.
 */
using System;

namespace Teltania.Drawing.Rasterizers.Analytical
{
    public partial class RadialGradientRasterizer : GradientRasterizer
    {
        /// <summary>
        /// Paints rows startRowIndex to endRowIndex inclusive for a circular gradient, taking
        /// RadiusX as the radius, with the focus away from the centre. The only state carried along
        /// a row is x, y and cover, and it is reset for every row. Every other per-pixel value is
        /// recomputed from the row offset h and the column offset w, so rows do not depend on each
        /// other and each row writes only its own stretch of BufferData.
        /// </summary>
        private void FillingRadialFocalEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex)
        {
            // The colour table for this paint, with opacity already applied by GetLinearColors.
            // The non-Pad loops read indices 0 to 511 from it and the Pad loops read 0 to 255, so
            // its length must cover the range that the chosen branch uses.
            uint[] colors = radial.GetLinearColors(opacity);

            // cover is the running sum of cell coverage along the row. whole is the coverage of a
            // single cell's own pixel, derived from cover and that cell's area.
            int cover, whole;

            // Holds the cover left after the previous cell, which is the coverage of every pixel
            // in the gap before the next cell. It is folded in place before use and is set back to
            // cover at the end of each cell.
            int y = 0;
            // Column of the previous cell; the gap to fill starts at x + 1. Starting x at 0 with y
            // at 0 means no gap is painted before the first cell.
            int x = 0;
            // Area of the current cell, kept on a scale 512 times that of cover.
            int area = 0;

            // j walks buffer positions along a gap, and i marks the gap's exclusive end, which is
            // the position of the next cell's own pixel; the cell step paints that pixel.
            int i = 0;
            int j = 0;
            // Coverage as a byte from 0 to 255, used as the blend weight. In the blending branches
            // it is also scaled by the colour's alpha.
            byte opa = 0;

            // The centre is used only to derive the focus offset below.
            double cx = radial.CenterX;
            double cy = radial.CenterY;
            double r = radial.RadiusX;
            // Index steps per radius. Example: r = 100 gives 2.56; combined with D, this makes a
            // point on the circle's edge land on index 256.
            double ri = 256 / r;

            CellData cell;

            // Colour looked up for the pixel being painted.
            uint color = 0;

            // w and h are the pixel's column and row offsets from the focus. h2 is h squared and
            // stays fixed for a whole row.
            double w = 0;
            double h = 0;
            double h2 = 0;

            // The focus in pixel coordinates. Pixel columns and rows are measured from here as w
            // and h, not from the centre.
            double FocX = radial.FocusX;
            double FocY = radial.FocusY;

            // The focus offset from the centre, the vector f in the index formula. When its
            // squared length exceeds r * r, D turns negative.
            double fx = radial.FocusX - cx;
            double fy = radial.FocusY - cy;

            // D = r / (r² − |f|²). Example: r = 100 with the focus 50 to the right (fx = 50, fy =
            // 0) gives 100 / 7500, about 0.01333. D is infinite when |f|² equals r² exactly, which
            // puts the focus on the circle.
            double D = r / (r * r - (fx * fx + fy * fy)); //det
            // An infinite D is handled by moving each non-zero axis of the focus offset one
            // GradientAdjustment toward the centre and recomputing. An axis that is already zero
            // is left alone, so the move never flips its sign.
            if (double.IsInfinity(D))
            {
                if (fx != 0)
                {
                    if (fx < 0)
                        fx += GradientAdjustment;
                    else
                        fx -= GradientAdjustment;
                }
                if (fy != 0)
                {
                    if (fy < 0)
                        fy += GradientAdjustment;
                    else
                        fy -= GradientAdjustment;
                }
                D = r / (r * r - (fx * fx + fy * fy));//final det
            }

            // The single multiplier that turns the raw sum into an index: ri * D = 256 / (r² −
            // |f|²). Example: with r = 100 and fx = 50 it is 2.56 * 0.01333, about 0.03413.
            double rid = ri * D;
            // mx and my are the row-constant parts of the dot product d·f and the cross product
            // d×f: h * fy and h * fx. Here d = (w, h) is the pixel's offset from the focus.
            double mx = 0;
            double my = 0;
            // mxy is the cross product w * fy − h * fx for the current pixel. It is updated by
            // adding fy for each step to the right.
            double mxy = 0;
            // r squared, which multiplies |d|² under the square root.
            double rr = r * r;
            // Gradient index for the current pixel, before it is wrapped or clamped.
            int dist = 0;
            // The destination pixel and its red-blue and green parts, split so that two channels
            // can be blended with one multiply.
            uint dest, destRB, destG;

            // The ramp is flagged NoBlendingColor, and these loops never read a colour's alpha
            // byte, so coverage alone sets the blend weight.
            if (radial.Ramp.NoBlendingColor)
            {
                // Non-Pad styles: every index is wrapped with & 511, so the colour sequence
                // repeats every 512 steps out from the focus.
                if (radial.Style != GradientStyle.Pad)
                {
                    // The parameter doubles as the row counter. Stepping it back once lets the
                    // pre-increment in the loop test start on startRowIndex and stop after
                    // endRowIndex. If start is above end, no row is painted.
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        // Each row starts with no cover and no previous cell, so coverage never
                        // carries over from one row into the next.
                        x = y = cover = 0;
                        // Row offset from the focus. It is constant along the row, so h², h * fx
                        // and h * fy are computed once here rather than for every pixel.
                        h = (startRowIndex - FocY);
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;

                        // A null row, or a row whose list has no First cell, paints nothing; the h
                        // values computed for it are simply unused.
                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                // Cells are taken in list order, and the gap logic relies on X
                                // increasing along the list. A cell whose X is not past x + 1 gets
                                // no gap fill.
                                do
                                {
                                    // Area is read before cover is updated. Below, it is paired
                                    // with the new cover to give this cell's pixel coverage.
                                    area = cell.Area;
                                    // A gap is painted only when at least one whole pixel lies
                                    // between the previous cell and this one, and only when the
                                    // carried cover is non-zero. Example: a previous cell at 10
                                    // and this one at 11 leave no gap; with this one at 14, pixels
                                    // 11 to 13 are painted.
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        // Branchless absolute value, because winding direction
                                        // does not matter under even-odd. Example: y = −40 gives y
                                        // >> 31 = −1, y ^ −1 = 39, and 39 − (−1) = 40.
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        // Keeps the low nine bits, discarding whole pairs of
                                        // windings. Example: 600 becomes 88.
                                        y &= 511;

                                        // Values in the upper half are folded back down from
                                        // ColorIndexDoubleScale, so coverage falls again as the
                                        // count nears another full winding.
                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        // Folding can leave zero, in which case the gap is left
                                        // untouched.
                                        if (y != 0)
                                        {
                                            // First pixel of the gap, in buffer space: the column
                                            // after the previous cell.
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            // Exclusive end of the gap: this cell's own column,
                                            // which is painted later from whole.
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            // Column offset of the first gap pixel from the focus.
                                            // It then rises by one for each pixel.
                                            w = x + 1 - FocX;
                                            // Cross product d×f for the first gap pixel, built
                                            // from w and the row's my.
                                            mxy = w * fy - my;
                                            
                                            // Full coverage: colours are copied straight into the
                                            // buffer with no blending.
                                            if (y >= 255)
                                            {
                                                for (; j < i; j++)
                                                {
                                                    // Finds where the ray from the focus through the
                                                    // pixel meets the circle. The index is 256 * (d·f +
                                                    // sqrt(r²|d|² − (d×f)²)) / (r² − |f|²), which is the
                                                    // pixel's distance from the focus as a share of the
                                                    // focus-to-circle distance. Example: r = 100, fx =
                                                    // 50, fy = 0; the pixel at w = 50, h = 0 gives (2500
                                                    // + 5000) * 0.03413 = 256, and the focus itself
                                                    // gives 0. Math.Abs keeps Sqrt from getting a
                                                    // negative argument, which would yield NaN.
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                                    // Stepping right adds one to w and adds fy to the
                                                    // cross product, which avoids a multiply per pixel
                                                    // for mxy.
                                                    w++;
                                                    mxy += fy;
                                                    // & 511 also wraps negative indices: −1 becomes 511.
                                                    BufferData[j] = colors[dist & 511];
                                                }
                                            }
                                            else
                                            {
                                                // The folded cover is below 255 here, so it fits in
                                                // a byte unchanged.
                                                opa = (byte)y;
                                                for (; j < i; j++) 
                                                {
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                                    w++;
                                                    mxy += fy;
                                                    color = colors[dist & 511];
                                                    // Because y is below 255 in this branch, only an opa
                                                    // of 254 takes the direct copy; anything lower is
                                                    // blended.
                                                    if (opa >= 254)
                                                    {
                                                        BufferData[j] = color;
                                                    }
                                                    else
                                                    {
                                                        // Blends the colour over the destination. Each
                                                        // channel moves from the destination value toward
                                                        // the source by opa / 256 of the difference, with
                                                        // red and blue handled together in one word masked
                                                        // with 0xFF00FF and green handled alone. Example:
                                                        // destination green 100, source 200 and opa 128 give
                                                        // 150.
                                                        dest = BufferData[j];
                                                        destRB = dest & 0xFF00FF;
                                                        destG = (dest >> 8) & 0xFF;
                                                        // The alpha byte comes from AlphaCache, indexed by
                                                        // destination alpha times 256 plus opa. Example:
                                                        // destination alpha 255 and opa 128 read entry
                                                        // 65408.
                                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The running cover now includes this cell, ready for the
                                    // cell's own pixel and, through y, for the next gap.
                                    cover += cell.Coverage;
                                    // This cell's pixel coverage is cover less the area, where
                                    // area is on a scale 512 times that of cover. Example: cover
                                    // 256 and area 65536 give (131072 − 65536) >> 9 = 128.
                                    whole = ((cover << 9) - area) >> 9;
                                    // Zero coverage leaves the cell's pixel untouched.
                                    if (whole != 0)
                                    {
                                        // The same absolute value and nine-bit fold as for the
                                        // gap, so the cell's pixel follows the same even-odd rule.
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        // The cell's own column, unlike the gap, which starts one
                                        // past the previous cell. Its index is computed directly
                                        // rather than incrementally.
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                        color = colors[dist & 511];

                                        // Caps the value at 255 so that the cast to byte below
                                        // keeps it.
                                        if (whole > 255)
                                        {
                                            whole = 255;
                                        }
                                        opa = (byte)whole;
                                        // Unlike the gap, the cell's pixel is always blended, even
                                        // at full coverage.
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    // Carries this cell's cover and column forward to the next
                                    // cell, which uses them for the gap between the two.
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }
                }
                else
                {
                    // Pad style: this loop matches the one above except that indices are clamped
                    // instead of wrapped, so points at or beyond the circle keep the table's last
                    // colour.
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;
                        h = (startRowIndex - FocY);
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;

                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            w = x + 1 - FocX;
                                            mxy = w * fy - my;

                                            if (y >= 255)
                                            {
                                                for (; j < i; j++)
                                                {
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                                    w++;
                                                    mxy += fy;
                                                    // Clamp for Pad: negative indices give 0, and
                                                    // anything from 255 up gives 255. Example: 300
                                                    // becomes 255 and −3 becomes 0.
                                                    BufferData[j] = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                                }
                                            }
                                            else
                                            {
                                                opa = (byte)y;
                                                for (; j < i; j++)
                                                {
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                                    w++;
                                                    mxy += fy;
                                                    color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                                    // As in the wrapping loop, only an opa of 254
                                                    // reaches this direct copy.
                                                    if (opa >= 254)
                                                    {
                                                        BufferData[j] = color;
                                                    }
                                                    else
                                                    {
                                                        dest = BufferData[j];
                                                        destRB = dest & 0xFF00FF;
                                                        destG = (dest >> 8) & 0xFF;
                                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                        // The cell's pixel clamps its index the same way the gap
                                        // does.
                                        color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];

                                        if (whole > 255)
                                        {
                                            whole = 255;
                                        }
                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }

                }
            }
            else
            {
                // The ramp is not flagged NoBlendingColor, so each colour's own alpha byte scales
                // the coverage, and there is no separate loop for fully covered gaps.
                if (radial.Style != GradientStyle.Pad)
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;

                        if (rows[startRowIndex] != null)
                        {
                            // Here h and its products are computed only for rows that exist,
                            // unlike in the other loops; the values are the same.
                            h = (startRowIndex - FocY);
                            h2 = h * h;
                            my = h * fx;
                            mx = h * fy;


                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                                y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            w = x + 1 - FocX;
                                            mxy = w * fy - my;
                                            // Every gap pixel goes through the alpha product,
                                            // because colour alpha can differ from one pixel to
                                            // the next.
                                            for (; j < i; j++)
                                            {
                                                dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                                w++;
                                                mxy += fy;
                                                color = colors[dist & 511];
                                                // The blend weight is the colour's alpha scaled by
                                                // the folded cover. Example: cover 200 and alpha 128
                                                // give (200 * 128) >> 8 = 100.
                                                opa = (byte)(color >> 24);
                                                opa = (byte)((y * opa) >> 8);
                                                // The colour is copied, keeping its own alpha byte,
                                                // only when the product of alpha and cover comes out
                                                // at 254 or 255.
                                                if (opa >= 254)
                                                {
                                                    BufferData[j] = color;
                                                }
                                                else
                                                {
                                                    dest = BufferData[j];
                                                    destRB = dest & 0xFF00FF;
                                                    destG = (dest >> 8) & 0xFF;
                                                    BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                        color = colors[dist & 511];
                                        // The cell's own coverage is weighted by the colour's
                                        // alpha in the same way. Example: whole 128 and alpha 255
                                        // give 127.
                                        opa = (byte)(color >> 24);
                                        whole = (whole * opa) >> 8;

                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }
                }
                else
                {
                    // Pad style with colour alpha: the same as the loop above, with the index
                    // clamped to 0..255.
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;
                        h = (startRowIndex - FocY);
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;

                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            w = x + 1 - FocX;
                                            mxy = w * fy - my;
                                            for (; j < i; j++)
                                            {
                                                dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                                w++;
                                                mxy += fy;
                                                // The index is clamped as in the other Pad loop.
                                                color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                                // Colour alpha times cover, as in the wrapping loop.
                                                opa = (byte)(color >> 24);
                                                opa = (byte)((y * opa) >> 8);
                                                if (opa >= 254)
                                                {
                                                    BufferData[j] = color;
                                                }
                                                else
                                                {
                                                    dest = BufferData[j];
                                                    destRB = dest & 0xFF00FF;
                                                    destG = (dest >> 8) & 0xFF;
                                                    BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * rid));
                                        // The cell's pixel uses the clamped index and then the
                                        // same alpha-times-coverage weight.
                                        color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                        opa = (byte)(color >> 24);
                                        whole = (whole * opa) >> 8;

                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints rows for an elliptical gradient with an offset focus. Each row is mapped into the
        /// space of a circle of radius RadiusX by scaling vertical distances by 1 / ratio, while
        /// horizontal distances are left unscaled. After that mapping, the index formula, the
        /// four-way branching and the blending match FillingRadialFocalEvenOdd.
        /// </summary>
        private void FillingEllipseFocalEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex)
        {
            uint[] colors = radial.GetLinearColors(opacity);

            int cover, whole;

            int y = 0;
            int x = 0;
            int area = 0;

            int i = 0;
            int j = 0;
            byte opa = 0;

            double cx = radial.CenterX;
            // Centre; cy is also used for every row to measure that row in circle space.
            double cy = radial.CenterY;
            // Only RadiusX is used as the radius. The vertical axis is brought to the same scale
            // through ratio.
            double r = radial.RadiusX;
            // The axis ratio. Example: RadiusX 100 and RadiusY 50 give 0.5, so vertical offsets
            // double.
            double ratio = radial.RadiusY / radial.RadiusX;

            // Index steps per radius, as for the circle: RadiusX 100 gives 2.56.
            double ri = 256 / r;

            CellData cell;

            uint color = 0;

            double w = 0;
            double h = 0;
            double h2 = 0;

            // Only the horizontal focus is kept in pixel terms. The vertical focus enters each
            // row's h through cy and the scaled fy.
            double FocX = radial.FocusX;

            double fx = radial.FocusX - cx;
            // Focus offset from the centre, before its vertical part is scaled.
            double fy = radial.FocusY - cy;

            // Brings the vertical focus offset into circle space. Example: ratio 0.5 and fy 5 give
            // 10.
            fy = fy / ratio;

            // Same denominator as the circular case, but with the scaled fy. The infinity check and
            // nudge below follow the same rule.
            double D = r / (r * r - (fx * fx + fy * fy));
            if (double.IsInfinity(D))
            {
                if (fx != 0)
                {
                    if (fx < 0)
                        fx += GradientAdjustment;
                    else
                        fx -= GradientAdjustment;
                }
                if (fy != 0)
                {
                    if (fy < 0)
                        fy += GradientAdjustment;
                    else
                        fy -= GradientAdjustment;
                }
                D = r / (r * r - (fx * fx + fy * fy));
            }

            // Combined multiplier 256 / (r² − |f|²), with f in circle space; it plays the same
            // role as rid does for the circle.
            double ra = ri * D;
            double mx = 0;
            double my = 0;
            double mxy = 0;
            double rr = r * r;

            int dist = 0;
            uint dest, destRB, destG;

            // Four loops follow, split by NoBlendingColor and by Pad as for the circle.
            if(radial.Ramp.NoBlendingColor)
            {
                if (radial.Style != GradientStyle.Pad)
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;
                        // The row offset from the centre is scaled by 1/ratio, and the scaled focus
                        // offset is then subtracted, giving the row's distance from the focus in
                        // circle space. Example: cy = 0, ratio = 0.5, fy = 10, row 40 gives h = 70.
                        h = (startRowIndex - cy)/ratio - fy;
                        // h², h * fx and h * fy are taken in circle space, so the dot and cross
                        // products below match the circle's formula.
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;


                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            // Horizontal offset from the focus, left unscaled
                                            // because RadiusX is the reference radius.
                                            w = x + 1 - FocX;
                                            // Cross product using the scaled fy. It still grows by
                                            // fy for each step to the right.
                                            mxy = w * fy - my;
                                            
                                            if (y >= 255)
                                            {
                                                for (; j < i; j++)
                                                {
                                                    // The same ray-to-circle index as in the circular
                                                    // filler, applied in circle space. Example: RadiusX
                                                    // 100, RadiusY 50, fx 0 and the focus on row cy + 25
                                                    // (scaled fy 50). The pixel in the focus column on
                                                    // row cy + 50, the ellipse's lower edge, has h = 100
                                                    // − 50 = 50, a sum of 2500 + 5000, and index 7500 *
                                                    // 256 / 7500 = 256.
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                                    w++;
                                                    mxy += fy;
                                                    // & 511 wrap, as for the circle.
                                                    BufferData[j] = colors[dist & 511];
                                                }
                                            }
                                            else
                                            {
                                                opa = (byte)y;
                                                for (; j < i; j++) 
                                                {
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                                    w++;
                                                    mxy += fy;
                                                    color = colors[dist & 511];
                                                    if (opa >= 254)
                                                    {
                                                        BufferData[j] = color;
                                                    }
                                                    else
                                                    {
                                                        dest = BufferData[j];
                                                        destRB = dest & 0xFF00FF;
                                                        destG = (dest >> 8) & 0xFF;
                                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    // Cell coverage comes from cover and area as for the circle;
                                    // the ellipse mapping affects only the gradient index.
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                        color = colors[dist & 511];

                                        if (whole > 255)
                                        {
                                            // Capped at 255 so the byte cast keeps the value.
                                            whole = 255;
                                        }
                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }
                }
                else
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;
                        // The same circle-space row offset as in the wrapping loop above.
                        h = (startRowIndex - cy) / ratio - fy;
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;

                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            w = x + 1 - FocX;
                                            mxy = w * fy - my;

                                            if (y >= 255)
                                            {
                                                for (; j < i; j++)
                                                {
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                                    w++;
                                                    mxy += fy;
                                                    // Pad clamp: indices below 0 give 0, and indices
                                                    // from 255 up give 255.
                                                    BufferData[j] = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                                }
                                            }
                                            else
                                            {
                                                opa = (byte)y;
                                                for (; j < i; j++)
                                                {
                                                    dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                                    w++;
                                                    mxy += fy;
                                                    color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                                    if (opa >= 254)
                                                    {
                                                        BufferData[j] = color;
                                                    }
                                                    else
                                                    {
                                                        dest = BufferData[j];
                                                        destRB = dest & 0xFF00FF;
                                                        destG = (dest >> 8) & 0xFF;
                                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                        // The cell's pixel is clamped the same way.
                                        color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];

                                        if (whole > 255)
                                        {
                                            whole = 255;
                                        }
                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }

                }
            }
            else
            {
                if (radial.Style != GradientStyle.Pad)
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;
                        // Rows are mapped into circle space as in the other ellipse loops.
                        h = (startRowIndex - cy) / ratio - fy;
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;


                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            w = x + 1 - FocX;
                                            mxy = w * fy - my;
                                            for (; j < i; j++)
                                            {
                                                dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                                w++;
                                                mxy += fy;
                                                color = colors[dist & 511];
                                                // The colour's alpha scaled by the folded cover, as
                                                // in the circular blending loop.
                                                opa = (byte)(color >> 24);
                                                opa = (byte)((y * opa) >> 8);
                                                if (opa >= 254)
                                                {
                                                    BufferData[j] = color;
                                                }
                                                else
                                                {
                                                    dest = BufferData[j];
                                                    destRB = dest & 0xFF00FF;
                                                    destG = (dest >> 8) & 0xFF;
                                                    BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                        color = colors[dist & 511];
                                        opa = (byte)(color >> 24);
                                        // The cell's coverage is weighted by the colour's alpha
                                        // before blending.
                                        whole = (whole * opa) >> 8;

                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }
                }
                else
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        x = y = cover = 0;
                        // The same row mapping, for Pad with colour alpha.
                        h = (startRowIndex - cy) / ratio - fy;
                        h2 = h * h;
                        my = h * fx;
                        mx = h * fy;

                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                do
                                {
                                    area = cell.Area;
                                    if (cell.X > x + 1 && y != 0)
                                    {
                                        y = (y ^ (y >> 31)) - (y >> 31);
                                        y &= 511;

                                        if (y >= 256)
                                        {
                                            y = ColorIndexDoubleScale - y - 1;
                                        }
                                        if (y != 0)
                                        {
                                            j = BufferStartOffset + startRowIndex * BufferStride + x + 1;
                                            i = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            w = x + 1 - FocX;
                                            mxy = w * fy - my;
                                            for (; j < i; j++)
                                            {
                                                dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                                w++;
                                                mxy += fy;
                                                // The clamped index keeps pixels beyond the ellipse
                                                // on the table's last entry.
                                                color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                                opa = (byte)(color >> 24);
                                                opa = (byte)((y * opa) >> 8);
                                                if (opa >= 254)
                                                {
                                                    BufferData[j] = color;
                                                }
                                                else
                                                {
                                                    dest = BufferData[j];
                                                    destRB = dest & 0xFF00FF;
                                                    destG = (dest >> 8) & 0xFF;
                                                    BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                                }
                                            }
                                        }
                                    }
                                    cover += cell.Coverage;
                                    whole = ((cover << 9) - area) >> 9;
                                    if (whole != 0)
                                    {
                                        whole = (whole ^ (whole >> 31)) - (whole >> 31);
                                        whole &= 511;
                                        if (whole >= 256)
                                        {
                                            whole = ColorIndexDoubleScale - whole - 1;
                                        }
                                        w = (cell.X - FocX);
                                        mxy = w * fy - my;
                                        dist = (int)(((w * fx + mx + Math.Sqrt(Math.Abs(rr * (w * w + h2) - mxy * mxy))) * ra));
                                        color = colors[dist < 0 ? 0 : (dist > 254 ? 255 : dist)];
                                        opa = (byte)(color >> 24);
                                        // The cell weight is coverage times colour alpha, shifted
                                        // down by 8.
                                        whole = (whole * opa) >> 8;

                                        opa = (byte)whole;
                                        j = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        dest = BufferData[j];
                                        destRB = dest & 0xFF00FF;
                                        destG = (dest >> 8) & 0xFF;
                                        BufferData[j] = AlphaCache[(((dest >> 24) & 0xFF) << 8) + opa] | (((((((color & 0xFF00) >> 8) - destG) * opa) >> 8) + destG) << 8 & 0xFF00) | ((((((color & 0xFF00FF) - destRB) * opa) >> 8) + destRB) & 0xFF00FF);
                                    }
                                    y = cover;
                                    x = cell.X;
                                    cell = cell.Next;
                                } while (cell != null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for even-odd filling with a radial paint. It reads paint.Paint,
        /// paint.ScaledOpacity and the gamma tables and hands them to one of four fillers, drawing
        /// nothing itself.
        /// </summary>
        protected override void OnFillingEvenOdd(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex, byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // A paint of another type is reported through NotMatchPaintTypeException.Publish, and
            // the method then returns without painting.
            if (!(paint.Paint is RadialGradient))
            {
                NotMatchPaintTypeException.Publish(typeof(RadialGradient), paint.Paint.GetType());
                return;
            }
            RadialGradient radial = paint.Paint as RadialGradient;
            // Exact floating-point equality: radii that differ by any amount take the ellipse
            // path.
            if (radial.RadiusX == radial.RadiusY)
            {
                // The focus counts as centred only when both coordinates match exactly; otherwise
                // the focal path with its square-root index is used.
                if (radial.FocusX == radial.CenterX && radial.FocusY == radial.CenterY)
                {
                    FillingRadialEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
                }
                else
                {
                    // Offset focus on a circle.
                    FillingRadialFocalEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
                }
            }
            else
            {
                // The same focus test, for the ellipse.
                if (radial.FocusX == radial.CenterX && radial.FocusY == radial.CenterY)
                {
                    FillingEllipseEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
                }
                else
                {
                    // Offset focus on an ellipse, where vertical offsets are divided by RadiusY /
                    // RadiusX.
                    FillingEllipseFocalEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex, gammaLutRed, gammaLutGreen, gammaLutBlue);
                }
            }
        }
    }
}
