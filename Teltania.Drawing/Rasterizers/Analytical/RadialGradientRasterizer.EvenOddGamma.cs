/*
 * Paints radial and elliptical gradients into the BufferData pixel array under the even-odd fill
 * rule, one row of accumulated cells at a time. Each method walks rows startRowIndex to
 * endRowIndex and, within a row, follows the cell list from First. It sums Coverage to get both
 * the coverage of each cell and the coverage of the run of empty columns before the next cell.
 * That coverage is folded with a 511 mask so overlapping windings alternate between filled and
 * empty. Each pixel's distance from the center picks a color from the opacity-adjusted ramp table,
 * wrapped for repeating styles and clamped for Pad. The color is then written directly when nearly
 * opaque, or blended with the existing pixel through the three gamma tables and AlphaCache.
 */
using System;


namespace Teltania.Drawing.Rasterizers.Analytical
{
    #region Radial Gradient Rasterizer
    public partial class RadialGradientRasterizer : GradientRasterizer
    {
        /// <summary>
        /// Fills a circular gradient of radius RadiusX around CenterX, CenterY; RadiusY is not read
        /// here. rows needs an entry for every index from startRowIndex to endRowIndex, and null
        /// entries are skipped. Each pixel is addressed as BufferStartOffset + y * BufferStride +
        /// x. The gamma tables are indexed with byte values, so each needs 256 entries, and
        /// AlphaCache is indexed up to 255 * 256 + 255, so it needs 65536 entries.
        /// </summary>
        private void FillingRadialEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex,
            byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // The repeating branches index this table with colorIndex & 511, so it must hold at
            // least 512 entries. The Pad branches read only entries 0 to 255.
            uint[] lut = radial.GetLinearColors(opacity);

            // cover is the running sum of Coverage along a row. After each cell, coverbuff holds
            // that sum as the coverage of the gap before the next cell; while a cell is handled,
            // it holds the cell's own coverage. lastcover is the X of the previous cell.
            int cover = 0, lastcover = 0, cell_area = 0;
            int coverbuff = 0;
            // bufferEndOffset is the write cursor of a gap run, and bufferOffset is where that run
            // stops (exclusive) or the index of the current cell's pixel.
            int y = startRowIndex, bufferOffset = 0, bufferEndOffset = 0;
            // buffer_alpha is the byte alpha used for cell pixels, and in the blending branches
            // for gap pixels as well.
            byte buffer_alpha = 0;

            // The center stays in doubles while pixel coordinates are whole numbers, so every
            // column is measured from its integer x and every row from its integer y.
            double cx = radial.CenterX;
            double cy = radial.CenterY;
            double py = 0, distance, rx = radial.RadiusX;

            // Scales distance so the radius lands on index 256: with rx = 100 a pixel 50 away gets
            // index 128, and one 25 away gets 64.
            double factor = 256d / rx;

            CellData currentCell = null;
            uint newColor = 0;
            int colorIndex = 0, xoffset = 0;
            uint rb;
            // In the NoBlendingColor branches coverage alone is the alpha; in the other two
            // branches coverage is multiplied by each ramp color's own alpha.
            if (radial.Ramp.NoBlendingColor)
            {
                //actually no blending is needed        
                if (radial.Style != GradientStyle.Pad)
                {
                    // Styles other than Pad repeat the ramp. The index is wrapped with & 511, so
                    // colors cycle every 2 * rx of distance: with rx = 100, distance 260 gives 665
                    // & 511 = 153. The pre-decrement lets the loop header's ++y start at
                    // startRowIndex.
                    --y;
                    while (++y <= endRowIndex)
                    {
                        // All coverage state restarts at zero on each row, so the first cell of a
                        // row never triggers a gap fill.
                        cover = lastcover = coverbuff = 0;
                        // The squared vertical distance is the same for every pixel in the row, so
                        // only the horizontal term is recomputed per pixel.
                        py = (y - cy) * (y - cy);
                        // A null row has no cells and leaves its buffer row untouched.
                        if (rows[y] != null)
                        {
                            // The walk expects cells in increasing X; a cell no more than one
                            // column right of the previous one gets no gap fill.
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    // Columns strictly between the previous cell and this one have
                                    // no cell of their own and take the coverage carried from the
                                    // previous cell, but only when that carried value is nonzero.
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {
                                        //fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        // Even-odd fold: after masking to 0..511, values of 256 or
                                        // more are mapped through ColorIndexDoubleScale - value -
                                        // 1, which makes the coverage alternate with each extra
                                        // winding instead of growing.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        // A carried cover that masks to zero, such as 512, leaves
                                        // the whole gap unpainted.
                                        if (coverbuff != 0)
                                        {
                                            // The run covers columns lastcover + 1 up to, but not
                                            // including, currentCell.X; lastcover 10 and X 15
                                            // paint columns 11 to 14.
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;
                                            // A fully covered run needs no blending, so each pixel
                                            // simply takes its ramp color.
                                            if (coverbuff >= 255)
                                            {
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    // With the center at (100, 100), pixel (103, 104)
                                                    // gives sqrt(16 + 9) = 5.
                                                    distance = Math.Sqrt((py + (xoffset - cx) * (xoffset - cx)));
                                                    // The cast truncates, so distance 49.9 with factor
                                                    // 2.56 gives 127.744 and index 127.
                                                    colorIndex = (int)(distance * factor);
                                                    BufferData[bufferEndOffset++] = lut[(colorIndex & 511)];
                                                    xoffset++;
                                                }
                                            }
                                            else
                                            {
                                                // Every pixel in the gap shares the same coverage,
                                                // so the alpha is taken once before the loop.
                                                byte runAlpha = (byte)coverbuff;
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    distance = Math.Sqrt((py + (xoffset - cx) * (xoffset - cx)));
                                                    colorIndex = (int)(distance * factor);
                                                    newColor = lut[(colorIndex & 511)];
                                                    // A run alpha of 254 is treated as opaque and
                                                    // written without blending.
                                                    if (runAlpha >= 254)
                                                        BufferData[bufferEndOffset] = newColor;
                                                    else
                                                    {
                                                        // bkc is the pixel already in the buffer: alpha in
                                                        // bits 24 to 31, red 16 to 23, green 8 to 15, blue 0
                                                        // to 7.
                                                        uint bkc = BufferData[bufferEndOffset];
                                                        uint bkg = bkc >> 8 & 0xFFu;
                                                        // Red and blue are blended together in one packed
                                                        // word by scaling the difference of the 0xFF00FF
                                                        // lanes by alpha / 256. Over a black pixel, new red
                                                        // 200 and blue 100 at alpha 128 give red 100 and
                                                        // blue 50.
                                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * runAlpha >> 8) + (bkc & 0xFF00FFu);
                                                        // Green is blended on its own: new 200 over 100 at
                                                        // alpha 128 gives 150. Each channel then goes
                                                        // through its gamma table, and the alpha comes from
                                                        // AlphaCache at background alpha * 256 + run alpha.
                                                        BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * runAlpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + runAlpha]);

                                                    }
                                                    bufferEndOffset++;
                                                    xoffset++;
                                                }
                                            }
                                        }
                                    }

                                    // Coverage accumulates along the row, so each cell's value
                                    // includes the effect of every cell to its left.
                                    cover += currentCell.Coverage;
                                    // The cell's area is taken off cover at 9 extra bits of
                                    // precision, which are then dropped: cover 256 with area 65536
                                    // gives (131072 - 65536) >> 9 = 128.
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    // Zero cell coverage leaves this pixel alone, but cover is
                                    // still carried into the gap that follows.
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        // This is the same even-odd fold as in the gap, applied to
                                        // this cell's own coverage.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        // The cell pixel gets its color from its own column, using
                                        // the same distance and 511 wrap as the gap pixels.
                                        distance = Math.Sqrt(py + (xoffset - cx) * (xoffset - cx));
                                        colorIndex = (int)(distance * factor);
                                        newColor = lut[(colorIndex & 511)];
                                        // Keeps the byte cast below from wrapping a large coverage
                                        // down to a small alpha.
                                        if (coverbuff > 255) coverbuff = 255;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;
                                        // Unlike the gap, the cell path has no separate fully
                                        // covered case; both 254 and 255 write the ramp color
                                        // directly.
                                        if (buffer_alpha >= 254)
                                            BufferData[bufferOffset] = newColor;
                                        else
                                        {
                                            // Same packed red/blue and separate green blend as for
                                            // gap pixels, using the cell's alpha.
                                            uint bkc = BufferData[bufferOffset];
                                            uint bkg = bkc >> 8 & 0xFFu;
                                            rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);
                                            BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);
                                        }

                                    }
                                    // The unshifted running cover becomes the coverage of the gap
                                    // before the next cell.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    // The loop stops after the row's last cell, so columns to its
                                    // right are never written.
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                else//no blending background
                {
                    // Pad style clamps indices above 254 to 255, so everything at or beyond the
                    // radius takes the last ramp color.
                    --y;
                    // Same row walk as the repeating branch; only the ramp lookups change from
                    // wrapping to clamping.
                    while (++y <= endRowIndex)
                    {
                        cover = lastcover = coverbuff = 0;
                        // Per-row squared vertical distance shared by every pixel in the row.
                        py = (y - cy) * (y - cy);
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    // The gap test and even-odd fold below match the repeating
                                    // branch exactly.
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {//fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        if (coverbuff != 0)
                                        {
                                            // A previous cell at X 40 and this cell at X 44 paint
                                            // columns 41, 42 and 43.
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;
                                            // A fully covered run copies clamped ramp colors with
                                            // no read of the background.
                                            if (coverbuff >= 255)
                                            {
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    distance = Math.Sqrt((py + (xoffset - cx) * (xoffset - cx)));
                                                    colorIndex = (int)(distance * factor);
                                                    // Distance at or past the radius reads entry 255:
                                                    // with rx = 100, distance 300 gives 768 and still
                                                    // reads entry 255.
                                                    BufferData[bufferEndOffset++] = lut[colorIndex > 254 ? 255 : colorIndex];
                                                    xoffset++;
                                                }
                                            }
                                            else
                                            {
                                                // A partial run blends each pixel with one shared
                                                // coverage alpha.
                                                byte runAlpha = (byte)coverbuff;
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    distance = Math.Sqrt((py + (xoffset - cx) * (xoffset - cx)));
                                                    colorIndex = (int)(distance * factor);
                                                    // Clamping keeps every read within entries 0 to 255
                                                    // of the table.
                                                    newColor = lut[colorIndex > 254 ? 255 : colorIndex];
                                                    if (runAlpha >= 254)
                                                        BufferData[bufferEndOffset] = newColor;
                                                    else
                                                    {
                                                        // Blend into the existing pixel with gamma-corrected
                                                        // channels and AlphaCache alpha.
                                                        uint bkc = BufferData[bufferEndOffset];
                                                        uint bkg = bkc >> 8 & 0xFFu;
                                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * runAlpha >> 8) + (bkc & 0xFF00FFu);
                                                        BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * runAlpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + runAlpha]);

                                                    }
                                                    bufferEndOffset++;
                                                    xoffset++;
                                                }
                                            }
                                        }
                                    }

                                    // Add this cell's coverage to the row total before deriving
                                    // its own alpha.
                                    cover += currentCell.Coverage;
                                    // The area is subtracted at 9 extra bits of precision, then
                                    // the extra bits are dropped.
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        distance = Math.Sqrt(py + (xoffset - cx) * (xoffset - cx));
                                        colorIndex = (int)(distance * factor);
                                        // Pad lookup for the cell pixel, so entry 255 is the
                                        // highest index read.
                                        newColor = lut[colorIndex > 254 ? 255 : colorIndex];

                                        // Caps coverage at 255 before the byte cast.
                                        if (coverbuff > 255) coverbuff = 255;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;
                                        if (buffer_alpha >= 254)
                                            BufferData[bufferOffset] = newColor;
                                        else
                                        {
                                            // Partial cell coverage blends the clamped color over
                                            // the existing pixel.
                                            uint bkc = BufferData[bufferOffset];
                                            uint bkg = bkc >> 8 & 0xFFu;
                                            rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);
                                            BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                        }

                                    }
                                    // Carries the running cover forward as the next gap's
                                    // coverage.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                return;
            }
            else //with blending background
            {
                // The ramp holds colors that are not fully opaque, so every write scales coverage
                // by the color's alpha.
                if (radial.Style != GradientStyle.Pad)
                {
                    --y;
                    while (++y <= endRowIndex)
                    {
                        cover = lastcover = coverbuff = 0;
                        // Vertical term computed once for the row.
                        py = (y - cy) * (y - cy);
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    // A gap run uses the carried cover, folded with the even-odd
                                    // rule as in the opaque branches.
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {
                                        //fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        if (coverbuff != 0)
                                        {
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            // Painting starts at the first column after the
                                            // previous cell.
                                            xoffset = lastcover + 1;

                                            // Alpha now depends on each pixel's color, so there is
                                            // no separate loop for fully covered runs.
                                            while (bufferEndOffset < bufferOffset)
                                            {
                                                distance = Math.Sqrt((py + (xoffset - cx) * (xoffset - cx)));
                                                colorIndex = (int)(distance * factor);
                                                newColor = lut[(colorIndex & 511)];
                                                // The effective alpha is coverage times the color's
                                                // alpha over 256. Coverage 255 with color alpha 255
                                                // gives 254, which still counts as opaque below;
                                                // coverage 128 with color alpha 200 gives 100.
                                                buffer_alpha = (byte)(newColor >> 24);
                                                buffer_alpha = (byte)(coverbuff * buffer_alpha >> 8);
                                                if (buffer_alpha >= 254)
                                                    BufferData[bufferEndOffset] = newColor;
                                                else
                                                {
                                                    // Background pixel read for the blend, holding alpha
                                                    // in its top byte.
                                                    uint bkc = BufferData[bufferEndOffset];

                                                    uint bkg = bkc >> 8 & 0xFFu;

                                                    // Packed red/blue blend with the effective alpha.
                                                    rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);


                                                    // Gamma-corrected channels and the AlphaCache alpha
                                                    // for background alpha and effective alpha.
                                                    BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);
                                                }

                                                bufferEndOffset++;
                                                xoffset++;
                                            }
                                        }


                                    }

                                    // Running cover for the row, then this cell's coverage with
                                    // its area removed.
                                    cover += currentCell.Coverage;
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        distance = Math.Sqrt(py + (xoffset - cx) * (xoffset - cx));
                                        colorIndex = (int)(distance * factor);
                                        // Wrapped ramp lookup for the cell's own column.
                                        newColor = lut[(colorIndex & 511)];

                                        buffer_alpha = (byte)(newColor >> 24);
                                        // coverbuff is reused here to hold the scaled alpha; it is
                                        // reset to cover after the cell.
                                        coverbuff = coverbuff * buffer_alpha >> 8;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;

                                        // Cell pixels in the blending branches are always blended,
                                        // even when the effective alpha is high.
                                        uint bkc = BufferData[bufferOffset];

                                        uint bkg = bkc >> 8 & 0xFFu;

                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);

                                        // The same per-channel gamma blend as the gap pixels.
                                        BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                    }
                                    // The row's running cover carries into the next gap.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                else
                {
                    // Pad style with blending: indices clamp to 255, and alpha is coverage times
                    // color alpha.
                    --y;
                    while (++y <= endRowIndex)
                    {
                        // Row state resets and the vertical term is recomputed.
                        cover = lastcover = coverbuff = 0;
                        py = (y - cy) * (y - cy);
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    // A gap fill needs at least one empty column and nonzero
                                    // carried coverage.
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {//fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        if (coverbuff != 0)
                                        {
                                            // The run spans lastcover + 1 up to, but not
                                            // including, the current cell's X.
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;

                                            // Per pixel: clamped color, then alpha scaled by that
                                            // color's alpha.
                                            while (bufferEndOffset < bufferOffset)
                                            {
                                                distance = Math.Sqrt((py + (xoffset - cx) * (xoffset - cx)));
                                                colorIndex = (int)(distance * factor);
                                                // Indices 255 and above read the last ramp entry.
                                                newColor = lut[colorIndex > 254 ? 255 : colorIndex];
                                                buffer_alpha = (byte)(newColor >> 24);
                                                // Coverage 200 with color alpha 128 gives an
                                                // effective alpha of 100.
                                                buffer_alpha = (byte)(coverbuff * buffer_alpha >> 8);
                                                if (buffer_alpha >= 254)
                                                    BufferData[bufferEndOffset] = newColor;
                                                else
                                                {
                                                    // Blend with the existing pixel using the gamma
                                                    // tables.
                                                    uint bkc = BufferData[bufferEndOffset];

                                                    uint bkg = bkc >> 8 & 0xFFu;

                                                    rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);


                                                    BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);
                                                }

                                                bufferEndOffset++;
                                                xoffset++;
                                            }
                                        }


                                    }

                                    // Accumulate cover and derive this cell's coverage.
                                    cover += currentCell.Coverage;
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        distance = Math.Sqrt(py + (xoffset - cx) * (xoffset - cx));
                                        colorIndex = (int)(distance * factor);
                                        // Clamped lookup for the cell pixel.
                                        newColor = lut[colorIndex > 254 ? 255 : colorIndex];

                                        buffer_alpha = (byte)(newColor >> 24);
                                        // Scale cell coverage by the color's alpha; coverage 255
                                        // and alpha 255 give 254.
                                        coverbuff = coverbuff * buffer_alpha >> 8;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;

                                        // Cell pixel is blended with no opaque shortcut.
                                        uint bkc = BufferData[bufferOffset];

                                        uint bkg = bkc >> 8 & 0xFFu;

                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);

                                        BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                    }
                                    // Advance to the next cell, carrying the running cover.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                return;
            }

        }

        /// <summary>
        /// Fills an elliptical gradient with radii RadiusX and RadiusY around CenterX, CenterY. The
        /// row and cell walk, alpha handling and table size requirements are the same as in
        /// FillingRadialEvenOdd; only the distance changes to the normalized elliptical one.
        /// </summary>
        private void FillingEllipseEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex, byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // Opacity-adjusted ramp; the repeating branches read up to entry 511 and the Pad
            // branches up to 255.
            uint[] lut = radial.GetLinearColors(opacity);

            int cover = 0, lastcover = 0, cell_area = 0;
            int coverbuff = 0;
            int y = startRowIndex, bufferOffset = 0, bufferEndOffset = 0;
            byte buffer_alpha = 0;

            double cx = radial.CenterX;
            double cy = radial.CenterY;
            double py = 0, distance, rx = radial.RadiusX, ry = radial.RadiusY;
            // fy divides the vertical term by ry squared and fx divides the horizontal term by rx
            // squared. The distance is then 1 on the ellipse boundary and maps to index 256. With
            // rx = 200 and ry = 100, a pixel 100 to the side or 50 above the center gives 0.5 and
            // index 128. Both radii must be nonzero.
            double fy = 1 / (ry * ry), fx = 1 / (rx * rx);


            CellData currentCell = null;
            uint newColor = 0;
            int colorIndex = 0, xoffset = 0;
            uint rb;
            if (radial.Ramp.NoBlendingColor)
            {
                //actually no blending is needed        
                if (radial.Style != GradientStyle.Pad)
                {
                    --y;
                    while (++y <= endRowIndex)
                    {
                        cover = lastcover = coverbuff = 0;
                        // py already carries the fy scale, so each pixel adds only its scaled
                        // horizontal term.
                        py = (y - cy) * (y - cy) * fy;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    // Same gap rule as the radial fill: fill only when empty
                                    // columns lie between cells and the carried coverage is
                                    // nonzero.
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {
                                        //fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        // Values of 256 or more after the mask are folded through
                                        // ColorIndexDoubleScale for the even-odd alternation.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        if (coverbuff != 0)
                                        {
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;
                                            if (coverbuff >= 255)
                                            {
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    // Normalized distance is 1 on the ellipse, so index
                                                    // 256 on the boundary. With rx = 200, a pixel 300 to
                                                    // the side on the center row gives 1.5 and index
                                                    // 384, and one 400 away gives 512, which & 511 wraps
                                                    // back to 0.
                                                    distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                                    colorIndex = (int)(distance * 256);
                                                    BufferData[bufferEndOffset++] = lut[(colorIndex & 511)];
                                                    xoffset++;
                                                }
                                            }
                                            else
                                            {
                                                // One alpha for the whole partial run.
                                                byte runAlpha = (byte)coverbuff;
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                                    colorIndex = (int)(distance * 256);
                                                    newColor = lut[(colorIndex & 511)];
                                                    if (runAlpha >= 254)
                                                        BufferData[bufferEndOffset] = newColor;
                                                    else
                                                    {
                                                        uint bkc = BufferData[bufferEndOffset];
                                                        uint bkg = bkc >> 8 & 0xFFu;
                                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * runAlpha >> 8) + (bkc & 0xFF00FFu);
                                                        // Gamma-corrected blend of the wrapped color over
                                                        // the existing pixel.
                                                        BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * runAlpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + runAlpha]);

                                                    }
                                                    bufferEndOffset++;
                                                    xoffset++;
                                                }
                                            }
                                        }
                                    }

                                    cover += currentCell.Coverage;
                                    // Coverage is derived from cover minus area at 9 extra bits of
                                    // precision.
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        // The cell pixel uses the same normalized distance as the
                                        // gap pixels.
                                        distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                        colorIndex = (int)(distance * 256);
                                        newColor = lut[(colorIndex & 511)];
                                        // Caps coverage at 255 before it becomes a byte alpha.
                                        if (coverbuff > 255) coverbuff = 255;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;
                                        if (buffer_alpha >= 254)
                                            BufferData[bufferOffset] = newColor;
                                        else
                                        {
                                            uint bkc = BufferData[bufferOffset];
                                            uint bkg = bkc >> 8 & 0xFFu;
                                            rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);
                                            // Partial cell coverage blends with gamma tables and
                                            // AlphaCache.
                                            BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                        }

                                    }
                                    // The running cover becomes the next gap's coverage; columns
                                    // after the last cell stay untouched.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                else//no blending background
                {
                    // Pad style: the index clamps to 255, so outside the ellipse the last ramp
                    // color is used.
                    --y;
                    while (++y <= endRowIndex)
                    {
                        cover = lastcover = coverbuff = 0;
                        // Vertical term scaled by fy for this row.
                        py = (y - cy) * (y - cy) * fy;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {//fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        if (coverbuff != 0)
                                        {
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;
                                            // A fully covered run copies clamped colors directly.
                                            if (coverbuff >= 255)
                                            {
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                                    // A pixel at 1.5 times the radius gives index 384,
                                                    // clamped to 255.
                                                    colorIndex = (int)(distance * 256);
                                                    BufferData[bufferEndOffset++] = lut[colorIndex > 254 ? 255 : colorIndex];
                                                    xoffset++;
                                                }
                                            }
                                            else
                                            {
                                                byte runAlpha = (byte)coverbuff;
                                                while (bufferEndOffset < bufferOffset)
                                                {
                                                    distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                                    colorIndex = (int)(distance * 256);
                                                    newColor = lut[colorIndex > 254 ? 255 : colorIndex];
                                                    // Run alpha 254 counts as opaque.
                                                    if (runAlpha >= 254)
                                                        BufferData[bufferEndOffset] = newColor;
                                                    else
                                                    {
                                                        uint bkc = BufferData[bufferEndOffset];
                                                        uint bkg = bkc >> 8 & 0xFFu;
                                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * runAlpha >> 8) + (bkc & 0xFF00FFu);
                                                        BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * runAlpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + runAlpha]);

                                                    }
                                                    bufferEndOffset++;
                                                    xoffset++;
                                                }
                                            }
                                        }
                                    }

                                    // Cover accumulates across the row, then the cell's area is
                                    // removed.
                                    cover += currentCell.Coverage;
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                        colorIndex = (int)(distance * 256);
                                        // Clamped lookup for the cell pixel.
                                        newColor = lut[colorIndex > 254 ? 255 : colorIndex];

                                        if (coverbuff > 255) coverbuff = 255;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;
                                        // Direct write for alpha 254 or 255, blend otherwise.
                                        if (buffer_alpha >= 254)
                                            BufferData[bufferOffset] = newColor;
                                        else
                                        {
                                            uint bkc = BufferData[bufferOffset];
                                            uint bkg = bkc >> 8 & 0xFFu;
                                            rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);
                                            BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                        }

                                    }
                                    // Carry the cover and move to the next cell.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                return;
            }
            else //with blending background
            {
                // Ramp with partly transparent colors and a repeating style: wrapped lookups,
                // alpha scaled per color.
                if (radial.Style != GradientStyle.Pad)
                {
                    --y;
                    while (++y <= endRowIndex)
                    {
                        cover = lastcover = coverbuff = 0;
                        // Vertical term shared by the row's pixels.
                        py = (y - cy) * (y - cy) * fy;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {
                                        //fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        // A cover that masks to zero, such as 512, paints nothing.
                                        if (coverbuff != 0)
                                        {
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;

                                            // Alpha is recomputed per pixel because each ramp
                                            // color has its own alpha.
                                            while (bufferEndOffset < bufferOffset)
                                            {
                                                distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                                colorIndex = (int)(distance * 256);
                                                newColor = lut[(colorIndex & 511)];
                                                // Effective alpha is coverage times color alpha over
                                                // 256; coverage 255 with color alpha 255 gives 254.
                                                buffer_alpha = (byte)(newColor >> 24);
                                                buffer_alpha = (byte)(coverbuff * buffer_alpha >> 8);
                                                if (buffer_alpha >= 254)
                                                    BufferData[bufferEndOffset] = newColor;
                                                else
                                                {
                                                    // Existing pixel for the blend.
                                                    uint bkc = BufferData[bufferEndOffset];

                                                    uint bkg = bkc >> 8 & 0xFFu;

                                                    rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);


                                                    // Per-channel gamma blend and AlphaCache alpha.
                                                    BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);
                                                }

                                                bufferEndOffset++;
                                                xoffset++;
                                            }
                                        }


                                    }

                                    cover += currentCell.Coverage;
                                    // Cell coverage uses the same 9-bit precision step as the
                                    // other branches.
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                        colorIndex = (int)(distance * 256);
                                        // Wrapped lookup for the cell pixel.
                                        newColor = lut[(colorIndex & 511)];

                                        buffer_alpha = (byte)(newColor >> 24);
                                        // coverbuff temporarily holds the scaled alpha until it is
                                        // reset to cover below.
                                        coverbuff = coverbuff * buffer_alpha >> 8;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;

                                        uint bkc = BufferData[bufferOffset];

                                        uint bkg = bkc >> 8 & 0xFFu;

                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);

                                        // Cell pixels are blended unconditionally in this branch.
                                        BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                    }
                                    // Advance along the row, carrying the running cover.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                else
                {
                    // Pad style with blending: the index clamps to 255 and alpha is scaled by the
                    // color's alpha.
                    --y;
                    while (++y <= endRowIndex)
                    {
                        cover = lastcover = coverbuff = 0;
                        // Vertical term for this row, already divided by ry squared.
                        py = (y - cy) * (y - cy) * fy;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                                do
                                {
                                    cell_area = currentCell.Area;
                                    if (currentCell.X > lastcover + 1 && coverbuff != 0)
                                    {//fill the buffer column by column.
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511; //make it between 0-255; 256 becomes 255 as well.
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;

                                        // Gap fill only for nonzero folded coverage.
                                        if (coverbuff != 0)
                                        {
                                            bufferEndOffset = BufferStartOffset + y * BufferStride + lastcover + 1;
                                            bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                            xoffset = lastcover + 1;

                                            while (bufferEndOffset < bufferOffset)
                                            {
                                                distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                                colorIndex = (int)(distance * 256);
                                                // Clamped lookup: every pixel on or outside the
                                                // ellipse reads entry 255.
                                                newColor = lut[colorIndex > 254 ? 255 : colorIndex];
                                                buffer_alpha = (byte)(newColor >> 24);
                                                // Coverage 128 with color alpha 255 gives 127.
                                                buffer_alpha = (byte)(coverbuff * buffer_alpha >> 8);
                                                if (buffer_alpha >= 254)
                                                    BufferData[bufferEndOffset] = newColor;
                                                else
                                                {
                                                    // Existing pixel read for blending.
                                                    uint bkc = BufferData[bufferEndOffset];

                                                    uint bkg = bkc >> 8 & 0xFFu;

                                                    rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);


                                                    BufferData[bufferEndOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);
                                                }

                                                bufferEndOffset++;
                                                xoffset++;
                                            }
                                        }


                                    }

                                    cover += currentCell.Coverage;
                                    // Running cover minus the cell's area, then the 9 extra bits
                                    // are dropped.
                                    coverbuff = (cover << 9) - cell_area;
                                    coverbuff >>= 9;
                                    if (coverbuff != 0)//fill the current cell.
                                    {
                                        coverbuff = coverbuff < 0 ? -coverbuff : coverbuff;
                                        coverbuff &= 511;
                                        if (coverbuff >= 256)
                                            coverbuff = ColorIndexDoubleScale - coverbuff - 1;
                                        xoffset = currentCell.X;
                                        distance = Math.Sqrt(((xoffset - cx) * (xoffset - cx) * (fx) + py));
                                        colorIndex = (int)(distance * 256);
                                        // Clamped lookup for the cell's column.
                                        newColor = lut[colorIndex > 254 ? 255 : colorIndex];

                                        buffer_alpha = (byte)(newColor >> 24);
                                        // Scale cell coverage by the color's alpha before the byte
                                        // cast.
                                        coverbuff = coverbuff * buffer_alpha >> 8;
                                        bufferOffset = BufferStartOffset + y * BufferStride + currentCell.X;
                                        buffer_alpha = (byte)coverbuff;

                                        uint bkc = BufferData[bufferOffset];

                                        uint bkg = bkc >> 8 & 0xFFu;

                                        rb = (((newColor & 0xFF00FFu) - (bkc & 0xFF00FFu)) * buffer_alpha >> 8) + (bkc & 0xFF00FFu);

                                        // Cell pixel blended with the gamma tables and AlphaCache,
                                        // with no opaque shortcut.
                                        BufferData[bufferOffset] = (uint)(gammaLutBlue[rb & 0xFF] | (gammaLutGreen[((((newColor & 0xFF00u) >> 8) - bkg) * buffer_alpha >> 8) + bkg & 0xFF]) << 8 | gammaLutRed[(rb & 0xFF0000u) >> 16] << 16 | AlphaCache[((bkc >> 24 & 0xFFu) << 8) + buffer_alpha]);

                                    }
                                    // The running cover carries to the next cell; nothing is
                                    // written after the row's last cell.
                                    coverbuff = cover;
                                    lastcover = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                        }
                    }
                }
                return;
            }
        }
    }
    #endregion
}
