/*
 * Paints radial gradients into a packed 32-bit pixel buffer, one row at a time, from the per-row
 * cell lists an area-coverage rasterizer leaves in rows. Both methods read a colour table from the
 * gradient once. For each row in the inclusive range they precompute the vertical distance term,
 * then walk the row's cells left to right: first the span between the previous cell and this one
 * is painted at the coverage summed so far, then the cell's own pixel is blended at its partial
 * coverage. The pixel writes go through the shared members BufferData, BufferStartOffset,
 * BufferStride and AlphaCache, plus the three gamma tables passed in. FillingRadial turns distance
 * into a table index with one radius; FillingEllipse scales each axis by its own radius.
 */
using System;

namespace Teltania.Drawing.Rasterizers.Analytical
{
    public partial class RadialGradientRasterizer : GradientRasterizer
    {
        /// <summary>
        /// Fills rows startRowIndex through endRowIndex with a circular gradient centred on
        /// (CenterX, CenterY). Each row's cells are walked left to right, and every covered pixel
        /// gets the table colour for its distance from the centre. The gradient style and the
        /// ramp's NoBlendingColor flag pick one of four near-identical loops, so a change to one
        /// loop must be repeated in the other three.
        /// </summary>
        private void FillingRadial(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex, 
            byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // Wrapped styles index this table up to 511 and Pad up to 255, so it must hold at
            // least 512 entries for the wrapped styles.
            uint[] gradientcolors = radial.GetLinearColors(opacity);

            // Declared once for the whole method and reused by every row. x is the column of the
            // previous cell, x1 is the column being shaded, and bufferOffset and endBufferOffset
            // bound the span being written. Each row loop resets the running values at its top,
            // and x1 is set again before each use.
            int coverageArea, lastCoverageArea, coverage = 0, cellCoverage, x, x1 = 0, bufferOffset, endBufferOffset;

            // The blend weight for the pixel being written. Being a byte keeps it within 0 to 255,
            // which is the range of the low part of the AlphaCache index and of the multiplier in
            // the channel blend.
            byte currentCoverage = 0;

            // Only RadiusX is read, so the distance is circular even when RadiusY differs.
            double cx = radial.CenterX, cy = radial.CenterY, r = radial.RadiusX, dn = 0;
            // Converts a pixel distance to a table index: with r = 100 this is 2.56, so a pixel 50
            // away maps to 128 and one on the radius maps to 256.
            double ratioRadius = 256 / r;

            // Walks the row's linked cell list from First through Next until null.
            CellData cur;
            uint pixelColor = 0;
            int gradientIndex = 0;

            // In this branch the colour's own alpha byte is not used for blending; only the cell
            // coverage decides how much of the gradient colour replaces the pixel.
            if (radial.Ramp.NoBlendingColor)
            {
                // Any style other than Pad takes the wrapping loop; Pad falls through to the
                // clamping loop below.
                if (radial.Style != GradientStyle.Pad)
                {
                    // Pre-increment in the condition visits startRowIndex through endRowIndex
                    // inclusive.
                    for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
                    {
                        // Coverage is a running sum along one row, so it must start at zero on
                        // every row. With lastCoverageArea at zero, no gap is filled before the
                        // first cell.
                        x = x1 = coverage = lastCoverageArea = 0;

                        // The vertical term is the same for the whole row, so it is squared once
                        // here. Rows and columns are sampled at their integer coordinates.
                        dn = (currentRow - cy) * (currentRow - cy);

                        // A row with no cell data is left untouched.
                        if (rows[currentRow] != null)
                        {
                            // Cells are taken in list order. The gap step runs only when cur.X is
                            // past x + 1, so a cell at or before the previous one paints no gap.
                            cur = rows[currentRow].First;

                            // A row object with no first cell paints nothing.
                            if (cur != null)
                                do
                                {
                                    // Read before coverage is updated, because the cell step below
                                    // subtracts this area from the new running sum.
                                    coverageArea = cur.Area;

                                    // Fills the pixels strictly between the previous cell and this
                                    // one. This must run before this cell's Coverage is added,
                                    // because the gap is inside the shape only to the extent of
                                    // the coverage summed up to the previous cell.
                                    if (cur.X > x + 1 && lastCoverageArea != 0)
                                    {
                                        // The absolute value lets either winding direction fill;
                                        // coverage beyond one full pixel is capped at 255.
                                        lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                        // A running sum of -300 becomes 300 here and is then
                                        // capped to 255, so that gap takes the fully covered path.
                                        if (lastCoverageArea > 255) lastCoverageArea = 255;

                                        // Taking the absolute value of a nonzero sum leaves it
                                        // nonzero, so this normally passes whenever the outer test
                                        // did.
                                        if (lastCoverageArea != 0)
                                        {
                                            // BufferData holds one uint per pixel and BufferStride
                                            // counts pixels. The span runs from x + 1 up to, but
                                            // not including, cur.X, which is drawn by the cell
                                            // step below.
                                            bufferOffset = BufferStartOffset + currentRow * BufferStride + x + 1;
                                            // Exclusive end of the span. With x = 10 and cur.X =
                                            // 14, columns 11, 12 and 13 are written.
                                            endBufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;
                                            // x1 advances in step with bufferOffset, so it is
                                            // always the column of the pixel being written.
                                            x1 = x + 1;

                                            // A fully covered span copies table colours straight
                                            // in, with no read of the destination.
                                            if (lastCoverageArea >= 255)
                                            {
                                                // If cur.X were not past x + 1 the outer test would
                                                // already have skipped this, so the loop writes at
                                                // least one pixel.
                                                while (bufferOffset < endBufferOffset)
                                                {
                                                    // The & 511 makes the gradient repeat every two
                                                    // radii: with r = 100, a pixel 300 away gives 768,
                                                    // which wraps to 256.
                                                    gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));
                                                    // The cast truncates, so a product of 255.9 gives
                                                    // index 255. Because the distance is never negative,
                                                    // the & 511 keeps every index within 0 to 511 when r
                                                    // is positive.
                                                    BufferData[bufferOffset] = gradientcolors[(gradientIndex & 511)];
                                                    // The buffer offset and column move together by one
                                                    // pixel.
                                                    bufferOffset++;
                                                    x1++;
                                                }
                                            }
                                            else
                                            {
                                                // Here lastCoverageArea is between 1 and 254, so the
                                                // test below catches only 254.
                                                currentCoverage = (byte)lastCoverageArea;

                                                // Every pixel of this span shares one weight, taken
                                                // from the coverage summed through the previous
                                                // cell.
                                                while (bufferOffset < endBufferOffset)
                                                {
                                                    // Only the horizontal term changes along the row, so
                                                    // each pixel costs one subtraction, one multiply and
                                                    // one square root.
                                                    gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));

                                                    // The colour is looked up before the weight test,
                                                    // because both the direct write and the blend need
                                                    // it.
                                                    pixelColor = gradientcolors[(gradientIndex & 511)];
                                                    // At 254 or above the colour is written as is, alpha
                                                    // byte included, and the destination is not read.
                                                    if (currentCoverage >= 254)
                                                        BufferData[bufferOffset] = pixelColor;
                                                    else
                                                    {
                                                        // rb holds the destination green byte. g blends red
                                                        // and blue together in one multiply, by the packed
                                                        // form ((src - dst) * cov >> 8) + dst, and each
                                                        // channel is masked out of it below.
                                                        uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                                        // AlphaCache is indexed by destination alpha times
                                                        // 256 plus coverage, so it needs 256 * 256 entries.
                                                        // Its entry is ORed in unshifted, so any bits it has
                                                        // below bit 24 would mix into the colour channels.
                                                        // The & 255 keeps the green result a valid byte
                                                        // index even though the difference is computed in
                                                        // unsigned arithmetic. Each blended channel goes
                                                        // through its own gamma table.
                                                        BufferData[bufferOffset] =
                                                            (uint)
                                                                (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                                 gammaLutGreen[
                                                                    (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) +
                                                                     rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                                 gammaLutBlue[g & 0xff]);
                                                    }
                                                    // Both counters advance by one per pixel so the
                                                    // distance and the write stay on the same column.
                                                    bufferOffset++;
                                                    x1++;
                                                }
                                            }
                                        }
                                    }

                                    // Running coverage after this cell; it applies to this cell's
                                    // pixel and to the gap before the next cell.
                                    coverage += cur.Coverage;

                                    // Removes the part of the cell's area that lies outside the
                                    // shape: with coverage 100 and Area 25600, (51200 - 25600) >>
                                    // 9 gives 50. The >> 9 is arithmetic, so the sign survives
                                    // until the next step.
                                    cellCoverage = (coverage << 9) - coverageArea >> 9;
                                    // A zero result means the cell's pixel has no coverage, so the
                                    // destination pixel is left as it is.
                                    if (cellCoverage != 0)
                                    {
                                        // Branch-free absolute value: for -5, (-5 ^ -1) - (-1)
                                        // gives 5.
                                        cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                        // Cell coverage example: a running sum of 300 with Area 0
                                        // gives (153600 - 0) >> 9 = 300, which is capped here to
                                        // 255.
                                        if (cellCoverage > 255) cellCoverage = 255;

                                        // The cell's own column is the sample point for the
                                        // distance.
                                        x1 = cur.X;

                                        // Same distance-to-index step as in the gap, evaluated at
                                        // the cell column.
                                        gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));

                                        pixelColor = gradientcolors[(gradientIndex & 511)];

                                        if (cellCoverage > 255) cellCoverage = 255;

                                        // The cap above keeps the value within a byte, so this
                                        // cast does not wrap.
                                        currentCoverage = (byte)cellCoverage;

                                        // The cell's own pixel sits at cur.X and is blended with
                                        // the partial coverage just computed.
                                        bufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;

                                        // A weight of 254 or 255 replaces the pixel with the table
                                        // colour, alpha included.
                                        if (currentCoverage >= 254)
                                            BufferData[bufferOffset] = pixelColor;
                                        else
                                        {
                                            // Worked blend for red: source red 255 over
                                            // destination red 0 at weight 128 gives (255 - 0) *
                                            // 128 >> 8 = 127, so gammaLutRed[127] is stored.
                                            uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                            // The final pixel is assembled from four lookups:
                                            // alpha from AlphaCache and each colour channel from
                                            // its gamma table, shifted back to its byte position.
                                            BufferData[bufferOffset] =
                                                (uint)
                                                    (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                     gammaLutGreen[
                                                         (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) &
                                                         255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                     gammaLutBlue[g & 0xff]);

                                        }

                                    }
                                    // Saved for the gap test at the next cell. It stays signed
                                    // here, and the gap step takes the absolute value.
                                    lastCoverageArea = coverage;
                                    // The next cell's gap starts one column after this one.
                                    x = cur.X;
                                    // A null Next ends the row.
                                    cur = cur.Next;

                                } while (cur != null);
                        }

                    }

                    // Returning here keeps the Pad loop below from painting these rows a second
                    // time.
                    return;
                }

            
                // Pad style: distances past the radius hold the last table colour instead of
                // wrapping.
                for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
                {
                    // The running sum and gap start are reset at the top of each row, so nothing
                    // carries over from the row above.
                    x = x1 = coverage = lastCoverageArea = 0;

                    // With cy = 10.5, row 13 gives (13 - 10.5) squared = 6.25, used for every
                    // pixel in the row.
                    dn = (currentRow - cy) * (currentRow - cy);

                    // A null entry skips the row, but rows must still have an element for every
                    // index up to endRowIndex.
                    if (rows[currentRow] != null)
                    {
                        // The list head for this row; cells after it are reached through Next.
                        cur = rows[currentRow].First;

                        // An empty list leaves the row untouched.
                        if (cur != null)
                            do
                            {
                                // Area is taken before the running sum changes because the cell
                                // step measures it against the new sum.
                                coverageArea = cur.Area;

                                // On a row's first cell lastCoverageArea is still 0, so nothing is
                                // painted to its left even when its X is large.
                                if (cur.X > x + 1 && lastCoverageArea != 0)
                                {
                                    // The winding sign is dropped here: a sum of -255 fills
                                    // exactly like +255.
                                    lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                    // Capped so the sum fits the 0 to 255 weight range used by the
                                    // blend.
                                    if (lastCoverageArea > 255) lastCoverageArea = 255;

                                    // Guards the span against a zero weight after the clamp.
                                    if (lastCoverageArea != 0)
                                    {
                                        // Offset example: BufferStartOffset 0, BufferStride 640,
                                        // row 3 and x = 20 give 1941, the pixel just after the
                                        // previous cell.
                                        bufferOffset = BufferStartOffset + currentRow * BufferStride + x + 1;
                                        // With cur.X = 25 this is 1945, so columns 21 through 24
                                        // are written.
                                        endBufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;
                                        // Starts the column counter at the first gap pixel.
                                        x1 = x + 1;

                                        // A full-coverage span skips reading the destination.
                                        if (lastCoverageArea >= 255)
                                        {
                                            // Loops over the gap pixels only; the cell pixel
                                            // itself is handled below.
                                            while (bufferOffset < endBufferOffset)
                                            {
                                                // A product of 254.9 truncates to 254 and is still
                                                // read as is; the clamp below takes over from 255
                                                // up.
                                                gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));
                                                // Any index above 254 uses entry 255: with r = 100,
                                                // a pixel 150 away gives 384, which becomes 255.
                                                BufferData[bufferOffset] = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex)];
                                                // Moves to the next pixel of the span.
                                                bufferOffset++;
                                                // Keeps the sampled column equal to the written
                                                // pixel.
                                                x1++;
                                            }
                                        }
                                        else
                                        {
                                            // The whole span is weighted by the coverage carried
                                            // from the previous cell.
                                            currentCoverage = (byte)lastCoverageArea;

                                            // Each gap pixel is blended in turn with the same
                                            // weight.
                                            while (bufferOffset < endBufferOffset)
                                            {
                                                // Distance index for this column; the clamp on the
                                                // next line keeps Pad lookups within 0 to 255.
                                                gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));

                                                // In Pad style only table entries 0 through 255 are
                                                // ever read.
                                                pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex)];
                                                // A weight of 254 or more writes the colour
                                                // directly.
                                                if (currentCoverage >= 254)
                                                    BufferData[bufferOffset] = pixelColor;
                                                else
                                                {
                                                    // Green wraps in unsigned arithmetic but still lands
                                                    // right: source 0 over destination 200 at weight 128
                                                    // gives a huge wrapped product that, shifted, plus
                                                    // 200 and masked with 255, comes out as 100.
                                                    uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                                    // AlphaCache example: destination alpha 255 with
                                                    // weight 128 reads entry 255 * 256 + 128 = 65408.
                                                    BufferData[bufferOffset] =
                                                        (uint)
                                                            (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                             gammaLutGreen[
                                                                (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) +
                                                                 rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                             gammaLutBlue[g & 0xff]);
                                                }
                                                // Advances along the span.
                                                bufferOffset++;
                                                // Column follows the buffer offset.
                                                x1++;
                                            }
                                        }
                                    }
                                }

                                // The running sum keeps its sign here; one winding direction
                                // produces negative values.
                                coverage += cur.Coverage;

                                // Subtraction binds tighter than >>, so the shift applies to the
                                // difference. With coverage -100 and Area -25600: (-51200 + 25600)
                                // >> 9 = -50, made positive below.
                                cellCoverage = (coverage << 9) - coverageArea >> 9;
                                // Zero partial coverage leaves the cell pixel unchanged.
                                if (cellCoverage != 0)
                                {
                                    // Shift binds tighter than ^, so this is cellCoverage ^
                                    // (cellCoverage >> 31); for a positive value the mask is 0 and
                                    // nothing changes.
                                    cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                    // Caps sums beyond one full pixel.
                                    if (cellCoverage > 255) cellCoverage = 255;

                                    // Distance is sampled at the cell's own column.
                                    x1 = cur.X;

                                    // Same truncating index as in the span.
                                    gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));

                                    // Clamped as in the span, so an edge cell outside the radius
                                    // also gets entry 255.
                                    pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex)];

                                    if (cellCoverage > 255) cellCoverage = 255;

                                    // Already within 0 to 255, so the cast keeps the value.
                                    currentCoverage = (byte)cellCoverage;

                                    // Points at the cell pixel, which the span loop stopped short
                                    // of.
                                    bufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;

                                    // Nearly full coverage writes the colour without a blend.
                                    if (currentCoverage >= 254)
                                        BufferData[bufferOffset] = pixelColor;
                                    else
                                    {
                                        // Packed red and blue example: source red 255 and blue 0
                                        // over black at weight 128 gives 0xFF0000 * 128 >> 8 =
                                        // 0x7F8000; the red mask takes 0x7F = 127 and the blue
                                        // mask takes 0, dropping the bits that fell between them.
                                        uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                        // Blended channels are written through the gamma tables,
                                        // so even an unchanged channel value is remapped by its
                                        // table.
                                        BufferData[bufferOffset] =
                                            (uint)
                                                (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                 gammaLutGreen[
                                                     (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) &
                                                     255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                 gammaLutBlue[g & 0xff]);

                                    }

                                }
                                // Saved signed; the gap step at the next cell makes it positive.
                                lastCoverageArea = coverage;
                                // Marks where the next gap begins.
                                x = cur.X;
                                // Advances to the next cell on the row.
                                cur = cur.Next;

                            } while (cur != null);
                    }

                }

                // Ends before the alpha-weighted loops, which would otherwise paint the same rows
                // again.
                return;
            }

            // In these two loops the colour's alpha byte is scaled by coverage, so translucent
            // ramp colours blend even where coverage is full.
            if (radial.Style != GradientStyle.Pad)
            {
                // Runs when NoBlendingColor is false and the style is not Pad.
                for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
                {
                    // Resets the running sum and gap start for each row.
                    x = x1 = coverage = lastCoverageArea = 0;

                    // Vertical term, squared once per row.
                    dn = (currentRow - cy) * (currentRow - cy);

                    // Rows without a list are skipped.
                    if (rows[currentRow] != null)
                    {
                        // Starts at the leftmost cell in list order.
                        cur = rows[currentRow].First;

                        // An empty list paints nothing.
                        if (cur != null)
                            do
                            {
                                // Taken before the sum is updated.
                                coverageArea = cur.Area;

                                // The span is painted with the coverage summed through the
                                // previous cell.
                                if (cur.X > x + 1 && lastCoverageArea != 0)
                                {
                                    // Either winding direction fills.
                                    lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                    // Caps the span weight at one full pixel.
                                    if (lastCoverageArea > 255) lastCoverageArea = 255;

                                    // A zero weight paints nothing.
                                    if (lastCoverageArea != 0)
                                    {
                                        // First pixel after the previous cell.
                                        bufferOffset = BufferStartOffset + currentRow * BufferStride + x + 1;
                                        // Stops before the current cell's pixel.
                                        endBufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;
                                        // Starts the column at the first gap pixel.
                                        x1 = x + 1;

                                        // There is no fully covered fast path here, because each
                                        // pixel's weight also depends on its own colour's alpha.
                                        while (bufferOffset < endBufferOffset)
                                        {
                                            // Wraps like the other non-Pad loop through the & 511
                                            // on the next line.
                                            gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx)*(x1 - cx))*ratioRadius));

                                            // The table colour carries the alpha that weights this
                                            // pixel.
                                            pixelColor = gradientcolors[(gradientIndex & 511)];

                                            // The gradient colour's alpha is the starting weight
                                            // before coverage is applied.
                                            currentCoverage = (byte)(pixelColor >> 24);

                                            // With both full, 255 * 255 >> 8 is 254, which is why
                                            // the direct write below tests for 254 and above
                                            // rather than 255. Alpha 128 at full coverage gives
                                            // 127.
                                            currentCoverage = (byte)((lastCoverageArea * currentCoverage) >> 8);
                                            if (currentCoverage >= 254)
                                                BufferData[bufferOffset] = pixelColor;
                                            else
                                            {
                                                // With a weight of 0 the colour channels come out as
                                                // the destination's own values passed through the
                                                // gamma tables, and the alpha comes from AlphaCache
                                                // at weight 0.
                                                uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                                // Alpha comes from AlphaCache; the three colour
                                                // channels from their gamma tables.
                                                BufferData[bufferOffset] =
                                                    (uint)
                                                        (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                         gammaLutGreen[
                                                            (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) +
                                                             rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                         gammaLutBlue[g & 0xff]);
                                            }
                                            // Next pixel of the span.
                                            bufferOffset++;
                                            // Keeps the sample column in step.
                                            x1++;
                                        }
                                    }
                                }

                                // Adds this cell's contribution to the signed running sum.
                                coverage += cur.Coverage;

                                // Partial coverage of the cell's own pixel, signed until the next
                                // step.
                                cellCoverage = (coverage << 9) - coverageArea >> 9;
                                // Nothing is written for a cell pixel with no coverage.
                                if (cellCoverage != 0)
                                {
                                    // Branch-free absolute value.
                                    cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                    // Caps at one full pixel.
                                    if (cellCoverage > 255) cellCoverage = 255;

                                    // Samples the distance at the cell column.
                                    x1 = cur.X;

                                    // Index for the cell pixel, wrapped below.
                                    gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx)*(x1 - cx))*ratioRadius));

                                    // Wraps every two radii like the span.
                                    pixelColor = gradientcolors[(gradientIndex & 511)];

                                    // The top byte of the packed colour is taken as its alpha.
                                    currentCoverage = (byte)(pixelColor >> 24);

                                    // The cell pixel always goes through the blend, even at 254 or
                                    // more.
                                    currentCoverage = (byte)(cellCoverage * currentCoverage >> 8);

                                    // Points at the cell's own pixel.
                                    bufferOffset = BufferStartOffset + currentRow*BufferStride + cur.X;

                                    // Even an opaque colour at full coverage is blended here:
                                    // weight 254 puts source red 255 over destination red 0 at 255
                                    // * 254 >> 8 = 253.
                                    uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                    // Result is packed as alpha in the top byte, then red, green
                                    // and blue.
                                    BufferData[bufferOffset] =
                                        (uint)
                                            (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                             gammaLutGreen[
                                                 (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) &
                                                 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                             gammaLutBlue[g & 0xff]);

                                }
                                // Carried to the next cell's gap test with its sign.
                                lastCoverageArea = coverage;
                                // The next gap starts after this column.
                                x = cur.X;
                                // Moves to the next cell.
                                cur = cur.Next;

                            } while (cur != null);
                    }

                }

                // Stops before the final Pad loop below.
                return;
            }

            // Pad style with alpha-weighted blending: the index is clamped at 255 as in the other
            // Pad loop.
            for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
            {
                // Per-row reset of the running sum and the gap start.
                x = x1 = coverage = lastCoverageArea = 0;

                // Squared vertical distance, shared by every pixel of the row.
                dn = (currentRow - cy) * (currentRow - cy);

                // Skips rows with no list.
                if (rows[currentRow] != null)
                {
                    // Leftmost cell of the row.
                    cur = rows[currentRow].First;

                    // An empty list leaves the row as it is.
                    if (cur != null)
                        do
                        {
                            // Cell area, read before the sum changes.
                            coverageArea = cur.Area;

                            // Skips the gap at the row's first cell and between adjacent cells.
                            if (cur.X > x + 1 && lastCoverageArea != 0)
                            {
                                // Sign is dropped for the gap weight.
                                lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                // Weight capped at 255.
                                if (lastCoverageArea > 255) lastCoverageArea = 255;

                                // Zero weight means no gap pixels are written.
                                if (lastCoverageArea != 0)
                                {
                                    // First gap pixel offset.
                                    bufferOffset = BufferStartOffset + currentRow * BufferStride + x + 1;
                                    // Exclusive end at the current cell.
                                    endBufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;
                                    // Column counter for the distance.
                                    x1 = x + 1;

                                    // Each gap pixel is weighted by its own colour alpha.
                                    while (bufferOffset < endBufferOffset)
                                    {
                                        // The truncated distance index, clamped on the next line.
                                        gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));

                                        // Pixels at or past the radius keep entry 255 instead of
                                        // wrapping.
                                        pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];

                                        // Colour alpha as the starting weight.
                                        currentCoverage = (byte)(pixelColor >> 24);

                                        // Alpha 255 over a gap weight of 128 gives 127.
                                        currentCoverage = (byte)((lastCoverageArea*currentCoverage) >> 8);
                                        // Only an opaque colour over a fully covered gap reaches
                                        // 254 and is written directly.
                                        if (currentCoverage >= 254)
                                            BufferData[bufferOffset] = pixelColor;
                                        else
                                        {
                                            // The same packed blend as the other loops, with the
                                            // alpha-scaled weight.
                                            uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                            // Gamma tables remap each blended channel.
                                            BufferData[bufferOffset] =
                                                (uint)
                                                    (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                     gammaLutGreen[
                                                        (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) +
                                                         rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                     gammaLutBlue[g & 0xff]);
                                        }
                                        // Next pixel in the gap.
                                        bufferOffset++;
                                        // Column follows.
                                        x1++;
                                    }
                                }
                            }

                            // Signed running sum after this cell.
                            coverage += cur.Coverage;

                            // Subtraction happens before the shift.
                            cellCoverage = (coverage << 9) - coverageArea >> 9;
                            // A zero result leaves the pixel untouched.
                            if (cellCoverage != 0)
                            {
                                // Makes negative winding positive.
                                cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                // Caps at one full pixel.
                                if (cellCoverage > 255) cellCoverage = 255;

                                // Cell column is the sample point.
                                x1 = cur.X;

                                // Index for the cell pixel before the Pad clamp.
                                gradientIndex = (int)((Math.Sqrt(dn + (x1 - cx) * (x1 - cx)) * ratioRadius));

                                // At or past the radius the last table entry is used.
                                pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];

                                // The alpha byte starts the weight.
                                currentCoverage = (byte)(pixelColor >> 24);

                                // Alpha 200 at cell coverage 64 gives 200 * 64 >> 8 = 50.
                                currentCoverage = (byte)(cellCoverage * currentCoverage >> 8);

                                // The cell's own pixel.
                                bufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;

                                // The cell pixel always goes through the blend in this loop.
                                uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff)) * (currentCoverage) >> 8) + (p & 0xff00ff);
                                    // Packs the AlphaCache alpha with the three gamma-mapped
                                    // channels.
                                    BufferData[bufferOffset] =
                                        (uint)
                                            (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                             gammaLutGreen[
                                                 (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) &
                                                 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                             gammaLutBlue[g & 0xff]);

                            }
                            // Kept signed for the next gap test.
                            lastCoverageArea = coverage;
                            // Next gap starts after this column.
                            x = cur.X;
                            // Advances; null ends the row.
                            cur = cur.Next;

                        } while (cur != null);
                }

            }
        }

        /// <summary>
        /// Fills rows startRowIndex through endRowIndex with an elliptical gradient. The distance
        /// is normalised by RadiusX horizontally and RadiusY vertically, so the ellipse edge maps
        /// to index 256. The style and NoBlendingColor pick one of four copies of the row loop, and
        /// edits must be kept in step across them, and with the circular fill above.
        /// </summary>
        private void FillingEllipse(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex,
            byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // Wrapped styles read indices up to 511 and Pad up to 255 from this table, as in the
            // circular fill.
            uint[] gradientcolors = radial.GetLinearColors(opacity);

            // Shared across all rows; each row loop resets its running values at the top.
            int coverageArea, lastCoverageArea, coverage = 0, cellCoverage, x, x1 = 0, bufferOffset, endBufferOffset;

            // Per-pixel blend weight, kept within a byte.
            byte currentCoverage = 0;

            // Both radii are read here, unlike the circular fill, which reads only RadiusX.
            double cx = radial.CenterX, cy = radial.CenterY, rx = radial.RadiusX, dn = 0, ry = radial.RadiusY;
            // Squared radii, so the per-pixel loop needs only multiplications.
            double sry = ry*ry, srx = rx*rx;
            // nry holds 1 / (ry * ry) and scales the vertical term; nrx holds 1 / (rx * rx) and
            // scales the horizontal term.
            double nry = 1/sry, nrx = 1/srx;
            // Walks the row's cell list.
            CellData cur;
            // Colour of the pixel being written.
            uint pixelColor = 0;
            // Distance index before wrapping or clamping.
            int gradientIndex = 0;

            // As in the circular fill, these two loops ignore the colour's alpha and blend by
            // coverage only.
            if (radial.Ramp.NoBlendingColor)
            {
                // Non-Pad styles wrap; Pad falls through below.
                if (radial.Style != GradientStyle.Pad)
                {
                    // Visits startRowIndex through endRowIndex inclusive.
                    for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
                    {
                        // Running sum and gap start restart on each row.
                        x = x1 = coverage = lastCoverageArea = 0;

                        // Vertical share of the normalised squared distance, constant along the
                        // row: with ry = 100, a row 50 from the centre gives 0.25.
                        dn = (currentRow - cy)*(currentRow - cy)*nry;
                        // A row with no list is left untouched.
                        if (rows[currentRow] != null)
                        {
                            // List head for the row.
                            cur = rows[currentRow].First;

                            // An empty list paints nothing.
                            if (cur != null)
                                do
                                {
                                    // Area is read before the sum is updated.
                                    coverageArea = cur.Area;

                                    // The gap between cells must be filled before this cell's
                                    // Coverage is added, since the gap's coverage is the sum up to
                                    // the previous cell.
                                    if (cur.X > x + 1 && lastCoverageArea != 0)
                                    {
                                        // Either winding direction gives a positive gap weight.
                                        lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                        // Caps at one full pixel.
                                        if (lastCoverageArea > 255) lastCoverageArea = 255;

                                        // Zero weight paints no gap.
                                        if (lastCoverageArea != 0)
                                        {
                                            // First pixel after the previous cell.
                                            bufferOffset = BufferStartOffset + currentRow*BufferStride + x + 1;
                                            // Exclusive end at the current cell.
                                            endBufferOffset = BufferStartOffset + currentRow*BufferStride + cur.X;
                                            // Starts the column for the distance.
                                            x1 = x + 1;

                                            // Full coverage copies table colours without reading
                                            // the destination.
                                            if (lastCoverageArea >= 255)
                                            {
                                                // Each gap pixel is looked up separately.
                                                while (bufferOffset < endBufferOffset)
                                                {
                                                    // The normalised distance times 256 gives the index:
                                                    // with rx = 200 and dn = 0, a pixel 100 away gives
                                                    // sqrt(0.25) * 256 = 128. The & 511 repeats the
                                                    // gradient every two normalised radii.
                                                    gradientIndex = (int) (Math.Sqrt((x1 - cx)*(x1 - cx)*nrx + dn)*256);
                                                    // Wraps the index into 0 to 511.
                                                    BufferData[bufferOffset] = gradientcolors[(gradientIndex & 511)];
                                                    // Next pixel.
                                                    bufferOffset++;
                                                    // Column in step with the offset.
                                                    x1++;
                                                }
                                            }
                                            else
                                            {
                                                // Every pixel of the partly covered span shares this
                                                // weight.
                                                currentCoverage = (byte) lastCoverageArea;

                                                // Per-pixel blend over the gap.
                                                while (bufferOffset < endBufferOffset)
                                                {
                                                    // With rx = 200 and ry = 100, a pixel 100 across on
                                                    // a row 50 from the centre gives sqrt(0.25 + 0.25) *
                                                    // 256 = 181.
                                                    gradientIndex =
                                                        (int) (Math.Sqrt((x1 - cx)*(x1 - cx)*nrx + dn)*256);

                                                    // Wraps every two normalised radii.
                                                    pixelColor = gradientcolors[(gradientIndex & 511)];
                                                    // At 254 or above the colour is copied as is.
                                                    if (currentCoverage >= 254)
                                                        BufferData[bufferOffset] = pixelColor;
                                                    else
                                                    {
                                                        // rb is the destination green byte; g blends red and
                                                        // blue in a single packed multiply.
                                                        uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) +
                                                                                 (p & 0xff00ff);
                                                        // AlphaCache takes destination alpha times 256 plus
                                                        // coverage. The gamma tables are indexed by the
                                                        // blended channel values.
                                                        BufferData[bufferOffset] =
                                                            (uint)
                                                                (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                                 gammaLutGreen[
                                                                    (((((pixelColor & 0xff00) >> 8) - rb)*currentCoverage >> 8) +
                                                                     rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                                 gammaLutBlue[g & 0xff]);
                                                    }
                                                    // Next pixel.
                                                    bufferOffset++;
                                                    // Column in step.
                                                    x1++;
                                                }
                                            }
                                        }
                                    }

                                    // Signed running sum after this cell.
                                    coverage += cur.Coverage;

                                    // Partial coverage of the cell pixel itself, from the running
                                    // coverage minus the cell's area, in the same 9-bit scale as
                                    // above.
                                    cellCoverage = (coverage << 9) - coverageArea >> 9;
                                    // A zero result leaves the cell pixel unchanged.
                                    if (cellCoverage != 0)
                                    {
                                        // Absolute value without a branch, so either winding
                                        // direction fills.
                                        cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                        // Caps the partial coverage at 255.
                                        if (cellCoverage > 255) cellCoverage = 255;

                                        // The cell column is the sample point.
                                        x1 = cur.X;

                                        // The index reaches 256 where the horizontal term plus dn
                                        // equals 1, which is on the ellipse.
                                        gradientIndex = (int) (Math.Sqrt((x1 - cx)*(x1 - cx)*nrx + dn)*256);

                                        // Same wrap as the span.
                                        pixelColor = gradientcolors[(gradientIndex & 511)];

                                        if (cellCoverage > 255) cellCoverage = 255;

                                        // Already capped, so the cast keeps the value.
                                        currentCoverage = (byte) cellCoverage;

                                        // The cell's own pixel.
                                        bufferOffset = BufferStartOffset + currentRow*BufferStride + cur.X;

                                        // Nearly full coverage writes the colour directly.
                                        if (currentCoverage >= 254)
                                            BufferData[bufferOffset] = pixelColor;
                                        else
                                        {
                                            // Packed red and blue blend plus the separate green
                                            // term.
                                            uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) + (p & 0xff00ff);
                                            // Alpha from AlphaCache, channels through their gamma
                                            // tables.
                                            BufferData[bufferOffset] =
                                                (uint)
                                                    (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                     gammaLutGreen[
                                                         (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb)
                                                         & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                     gammaLutBlue[g & 0xff]);

                                        }

                                    }
                                    // Running coverage carried to the next cell's gap test.
                                    lastCoverageArea = coverage;
                                    // Next gap starts one column after this.
                                    x = cur.X;
                                    // Advances; null ends the row.
                                    cur = cur.Next;

                                } while (cur != null);
                        }

                    }

                    // Keeps the Pad loop below from running on the same rows.
                    return;
                
                }


                // Pad style: indices above 254 are held at entry 255, so everything on or outside
                // the ellipse edge gets the last colour.
                for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
                {
                    // Per-row reset.
                    x = x1 = coverage = lastCoverageArea = 0;

                    // With ry = 100, a row 100 from the centre gives 1.0, so every pixel on it is
                    // at or past the edge.
                    dn = (currentRow - cy)*(currentRow - cy)*nry;
                    // Rows with no list are skipped.
                    if (rows[currentRow] != null)
                    {
                        // Leftmost cell.
                        cur = rows[currentRow].First;

                        // An empty list leaves the row unchanged.
                        if (cur != null)
                            do
                            {
                                // Area taken before the sum changes.
                                coverageArea = cur.Area;

                                // No gap before the row's first cell, since lastCoverageArea
                                // starts at 0.
                                if (cur.X > x + 1 && lastCoverageArea != 0)
                                {
                                    // Winding sign dropped for the gap.
                                    lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                    // Caps at 255.
                                    if (lastCoverageArea > 255) lastCoverageArea = 255;

                                    // Zero weight skips the span.
                                    if (lastCoverageArea != 0)
                                    {
                                        // First gap pixel.
                                        bufferOffset = BufferStartOffset + currentRow * BufferStride + x + 1;
                                        // Exclusive end.
                                        endBufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;
                                        // Column counter starts at x + 1.
                                        x1 = x + 1;

                                        // Full coverage writes colours directly.
                                        if (lastCoverageArea >= 255)
                                        {
                                            // One lookup per gap pixel.
                                            while (bufferOffset < endBufferOffset)
                                            {
                                                gradientIndex = (int)(Math.Sqrt((x1 - cx) * (x1 - cx) * nrx + dn) * 256);
                                                // With rx = 200 and dn = 0, a pixel 300 away gives
                                                // 384, clamped to 255.
                                                BufferData[bufferOffset] = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];
                                                // Next pixel.
                                                bufferOffset++;
                                                // Column in step.
                                                x1++;
                                            }
                                        }
                                        else
                                        {
                                            // One weight for the whole span.
                                            currentCoverage = (byte)lastCoverageArea;

                                            // Blends each gap pixel.
                                            while (bufferOffset < endBufferOffset)
                                            {
                                                // Normalised distance times 256, truncated.
                                                gradientIndex = (int)(Math.Sqrt((x1 - cx) * (x1 - cx) * nrx + dn) * 256);

                                                // Indices from 255 up all read entry 255.
                                                pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];
                                                // Direct write at 254 or more.
                                                if (currentCoverage >= 254)
                                                    BufferData[bufferOffset] = pixelColor;
                                                else
                                                {
                                                    // Packed red and blue, separate green.
                                                    uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) + (p & 0xff00ff);
                                                    // Alpha from AlphaCache and channels through the
                                                    // gamma tables.
                                                    BufferData[bufferOffset] =
                                                        (uint)
                                                            (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                             gammaLutGreen[
                                                                (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb)
                                                                & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                             gammaLutBlue[g & 0xff]);
                                                }
                                                // Next pixel.
                                                bufferOffset++;
                                                // Column in step.
                                                x1++;
                                            }
                                        }
                                    }
                                }

                                // Running sum carries this cell's coverage.
                                coverage += cur.Coverage;

                                // Subtract then shift; sign kept.
                                cellCoverage = (coverage << 9) - coverageArea >> 9;
                                // Zero coverage leaves the pixel.
                                if (cellCoverage != 0)
                                {
                                    // Branch-free absolute value.
                                    cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                    // Caps at 255.
                                    if (cellCoverage > 255) cellCoverage = 255;

                                    // Sample at the cell column.
                                    x1 = cur.X;

                                    // Index for the cell pixel.
                                    gradientIndex = (int)(Math.Sqrt((x1 - cx) * (x1 - cx) * nrx + dn) * 256);

                                    // Clamped as in the span.
                                    pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];

                                    if (cellCoverage > 255) cellCoverage = 255;

                                    // Fits a byte after the cap.
                                    currentCoverage = (byte) cellCoverage;

                                    // The cell's own pixel.
                                    bufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;

                                    // Nearly full coverage writes directly.
                                    if (currentCoverage >= 254)
                                        BufferData[bufferOffset] = pixelColor;
                                    else
                                    {
                                        // Blend terms for the cell pixel.
                                        uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) +
                                                                 (p & 0xff00ff);
                                        // Packs alpha and the gamma-mapped channels.
                                        BufferData[bufferOffset] =
                                            (uint)
                                                (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                 gammaLutGreen[
                                                     (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) &
                                                     255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                 gammaLutBlue[g & 0xff]);

                                    }

                                }
                                // Kept signed for the next gap.
                                lastCoverageArea = coverage;
                                // Gap start for the next cell.
                                x = cur.X;
                                // Advances; null ends the row.
                                cur = cur.Next;

                            } while (cur != null);
                    }

                }

                // Ends before the alpha-weighted loops.
                return;
                
            }

            // Wrapped style with the colour's alpha byte weighting the blend.
            if (radial.Style != GradientStyle.Pad)
            {
                // Runs when NoBlendingColor is false and the style is not Pad.
                for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
                {
                    // Per-row reset.
                    x = x1 = coverage = lastCoverageArea = 0;

                    // Vertical share of the normalised distance.
                    dn = (currentRow - cy)*(currentRow - cy)*nry;
                    // Skips rows with no list.
                    if (rows[currentRow] != null)
                    {
                        // Leftmost cell.
                        cur = rows[currentRow].First;

                        // Empty list paints nothing.
                        if (cur != null)
                            do
                            {
                                // Area before the sum update.
                                coverageArea = cur.Area;

                                // Gap is painted before this cell's coverage is added.
                                if (cur.X > x + 1 && lastCoverageArea != 0)
                                {
                                    // Positive weight for either winding.
                                    lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                    // Caps at 255.
                                    if (lastCoverageArea > 255) lastCoverageArea = 255;

                                    // Zero weight skips the gap.
                                    if (lastCoverageArea != 0)
                                    {
                                        // First gap pixel.
                                        bufferOffset = BufferStartOffset + currentRow*BufferStride + x + 1;
                                        // Exclusive end at the cell.
                                        endBufferOffset = BufferStartOffset + currentRow*BufferStride + cur.X;
                                        // Column counter.
                                        x1 = x + 1;

                                        // No fast path here; each pixel's weight depends on its
                                        // colour's alpha.
                                        while (bufferOffset < endBufferOffset)
                                        {
                                            // Distance index for this column, wrapped on the next
                                            // line.
                                            gradientIndex =
                                                (int) (Math.Sqrt((x1 - cx)*(x1 - cx)*nrx + dn)*256);

                                            // Table colour whose alpha weights this pixel.
                                            pixelColor = gradientcolors[(gradientIndex & 511)];

                                            // Starting weight is the gradient colour's own alpha
                                            // before coverage scales it.
                                            currentCoverage = (byte) (pixelColor >> 24);

                                            // Full coverage with an opaque colour gives 255 * 255
                                            // >> 8 = 254, which the direct-write test below
                                            // accepts.
                                            currentCoverage = (byte) ((lastCoverageArea*currentCoverage) >> 8);
                                            // Only an opaque colour over a fully covered gap
                                            // reaches the direct write.
                                            if (currentCoverage >= 254)
                                                BufferData[bufferOffset] = pixelColor;
                                            else
                                            {
                                                // Blend terms with the alpha-scaled weight.
                                                uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) +
                                                                         (p & 0xff00ff);
                                                // Alpha from AlphaCache; channels through the gamma
                                                // tables.
                                                BufferData[bufferOffset] =
                                                    (uint)
                                                        (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                         gammaLutGreen[
                                                             (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb)
                                                             & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                         gammaLutBlue[g & 0xff]);
                                            }
                                            // Next pixel.
                                            bufferOffset++;
                                            // Column in step.
                                            x1++;
                                        }
                                    }
                                }

                                // Signed running sum.
                                coverage += cur.Coverage;

                                // Partial coverage of the cell pixel.
                                cellCoverage = (coverage << 9) - coverageArea >> 9;
                                // Zero leaves the pixel as is.
                                if (cellCoverage != 0)
                                {
                                    // Branch-free absolute value.
                                    cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                    // Caps at 255.
                                    if (cellCoverage > 255) cellCoverage = 255;

                                    // Cell column is the sample point.
                                    x1 = cur.X;

                                    // Index for the cell pixel.
                                    gradientIndex = (int) (Math.Sqrt((x1 - cx)*(x1 - cx)*nrx + dn)*256);

                                    // Wraps like the span.
                                    pixelColor = gradientcolors[(gradientIndex & 511)];

                                    // Colour alpha as the starting weight.
                                    currentCoverage = (byte) (pixelColor >> 24);

                                    // The cell pixel is always blended; there is no direct-write
                                    // path here.
                                    currentCoverage = (byte) (cellCoverage*currentCoverage >> 8);

                                    // The cell's own pixel.
                                    bufferOffset = BufferStartOffset + currentRow*BufferStride + cur.X;

                                    // Blend terms for the cell pixel.
                                    uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) +
                                                             (p & 0xff00ff);
                                    // Packs alpha and channels.
                                    BufferData[bufferOffset] =
                                        (uint)
                                            (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                             gammaLutGreen[
                                                 (((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) &
                                                 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                             gammaLutBlue[g & 0xff]);

                                }
                                // Kept signed for the next gap.
                                lastCoverageArea = coverage;
                                // Next gap starts after this column.
                                x = cur.X;
                                // Advances to the next cell.
                                cur = cur.Next;

                            } while (cur != null);
                    }

                }

                // Stops before the final Pad loop.
                return;
            }

            // Pad style with alpha-weighted blending; the index is clamped at 255.
            for (var currentRow = startRowIndex - 1; ++currentRow <= endRowIndex;)
            {
                // Per-row reset.
                x = x1 = coverage = lastCoverageArea = 0;

                // Vertical share, constant along the row.
                dn = (currentRow - cy) * (currentRow - cy) * nry;
                // Skips rows with no list.
                if (rows[currentRow] != null)
                {
                    // Leftmost cell.
                    cur = rows[currentRow].First;

                    // Empty list paints nothing.
                    if (cur != null)
                        do
                        {
                            // Area before the sum update.
                            coverageArea = cur.Area;

                            // No gap before the first cell or between adjacent cells.
                            if (cur.X > x + 1 && lastCoverageArea != 0)
                            {
                                // Drops the winding sign.
                                lastCoverageArea = lastCoverageArea >= 0 ? lastCoverageArea : -lastCoverageArea;
                                // Caps at 255.
                                if (lastCoverageArea > 255) lastCoverageArea = 255;

                                // Zero weight skips the span.
                                if (lastCoverageArea != 0)
                                {
                                    // First gap pixel.
                                    bufferOffset = BufferStartOffset + currentRow * BufferStride + x + 1;
                                    // Exclusive end.
                                    endBufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;
                                    // Column counter.
                                    x1 = x + 1;

                                    // Per-pixel blend, weighted by each colour's alpha.
                                    while (bufferOffset < endBufferOffset)
                                    {
                                        // Normalised distance index.
                                        gradientIndex = (int)(Math.Sqrt((x1 - cx) * (x1 - cx) * nrx + dn) * 256);

                                        // Clamped to entry 255 at or past the edge.
                                        pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];

                                        // Colour alpha as the starting weight.
                                        currentCoverage = (byte)(pixelColor >> 24);

                                        // Alpha 200 at coverage 128 gives 200 * 128 >> 8 = 100.
                                        currentCoverage = (byte)((lastCoverageArea * currentCoverage) >> 8);
                                        // Direct write only when alpha and coverage are both full.
                                        if (currentCoverage >= 254)
                                            BufferData[bufferOffset] = pixelColor;
                                        else
                                        {
                                            // Blend terms with the scaled weight.
                                            uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) +
                                                                     (p & 0xff00ff);
                                            // Packs alpha and gamma-mapped channels.
                                            BufferData[bufferOffset] =
                                                (uint)
                                                    (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                                     gammaLutGreen[(((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                                     gammaLutBlue[g & 0xff]);
                                        }
                                        // Next pixel.
                                        bufferOffset++;
                                        // Column in step.
                                        x1++;
                                    }
                                }
                            }

                            // Signed running sum.
                            coverage += cur.Coverage;

                            // Partial coverage, subtraction before shift.
                            cellCoverage = (coverage << 9) - coverageArea >> 9;
                            // Zero leaves the pixel.
                            if (cellCoverage != 0)
                            {
                                // Absolute value without a branch.
                                cellCoverage = (cellCoverage ^ cellCoverage >> 31) - (cellCoverage >> 31);
                                // Caps at 255.
                                if (cellCoverage > 255) cellCoverage = 255;

                                // Cell column sample.
                                x1 = cur.X;

                                // Index for the cell pixel.
                                gradientIndex = (int)(Math.Sqrt((x1 - cx) * (x1 - cx) * nrx + dn) * 256);

                                // Clamped at the edge.
                                pixelColor = gradientcolors[(gradientIndex > 254 ? 255 : gradientIndex )];

                                // Alpha byte starts the weight.
                                currentCoverage = (byte)(pixelColor >> 24);

                                // Scales the colour's alpha by the cell's partial coverage before
                                // the blend.
                                currentCoverage = (byte)(cellCoverage * currentCoverage >> 8);

                                // The cell's own pixel.
                                bufferOffset = BufferStartOffset + currentRow * BufferStride + cur.X;

                                // The cell pixel is always blended here.
                                uint p = BufferData[bufferOffset], rb = (p >> 8) & 0xff, g = (((pixelColor & 0xff00ff) - (p & 0xff00ff))*(currentCoverage) >> 8) +
                                                         (p & 0xff00ff);
                                    // Packs alpha and the three gamma-mapped channels.
                                    BufferData[bufferOffset] =
                                        (uint)
                                            (AlphaCache[(((p >> 24) & 255) << 8) + currentCoverage] |
                                             gammaLutGreen[(((((pixelColor & 0xff00) >> 8) - rb) * currentCoverage >> 8) + rb) & 255] << 8 | gammaLutRed[(g & 0xff0000) >> 16] << 16 |
                                             gammaLutBlue[g & 0xff]);

                            }
                            // Kept signed for the next gap test.
                            lastCoverageArea = coverage;
                            // Next gap starts after this column.
                            x = cur.X;
                            // Advances; null ends the row.
                            cur = cur.Next;

                        } while (cur != null);
                }

            }
        }

    }
}
