/*
 * Fills circular and elliptical gradients into BufferData from per-row linked lists of cells, each
 * giving a column, a coverage change and a partial area. Each method loads the colour table once.
 * Then, for every row in range, it walks the cells left to right: the cover summed from earlier
 * cells paints the gap before a cell, and that sum less the cell's area gives the alpha of the
 * cell's own pixel. A pixel's distance from the centre picks the table entry, wrapped with 511 for
 * non-Pad styles and clamped to 255 for Pad. Of shared state, only the pixels in BufferData are
 * written.
 */
namespace Teltania.Drawing.Rasterizers.Analytical
{
    /// <summary>
    /// Rasterizes radial and elliptical gradients over per-row cell lists using even-odd coverage.
    /// Output goes into BufferData as 32-bit pixels with alpha in the top byte, and partly covered
    /// pixels are blended with what is already there.
    /// </summary>
    public partial class RadialGradientRasterizer : GradientRasterizer
    {
        /// <summary>
        /// Fills rows startRowIndex through endRowIndex, both inclusive, with a circular gradient
        /// centred on CenterX, CenterY. rows must be indexable up to endRowIndex. Each row's cells
        /// are walked left to right, so every run and edge pixel reads the cover accumulated by the
        /// cells before it.
        /// </summary>
        private void FillingRadialEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex)
        {
            // This is the color lookup indexed by scaled distance. The repeating paths read
            // indices up to 511 and the Pad paths read up to 255.
            uint[] colors = radial.GetLinearColors(opacity);

            // lastX is the column of the previous cell on the row, so a run covers the columns
            // from lastX + 1 up to one before the current cell.
            int lastX = 0;
            // area is read at the top of each cell but used only after the cell's coverage has
            // been added, for the cell's own pixel.
            int area = 0;
            // cover is folded in place before a run, but it is reassigned from cellCover after
            // each cell, so the folding never reaches the running sum.
            int cover = 0;
            // cellStart and cellEnd first bound a run as buffer offsets. After the run, cellEnd is
            // reused for the edge pixel's cover and cellStart for its offset.
            int cellStart = 0;
            int cellEnd = 0;
            // cellCover is the running sum of cell coverage along the row. It is never folded, so
            // the winding count stays exact from cell to cell.
            int cellCover = 0;
            // alpha is the blend weight handed to AlphaCache and to the channel blends.
            byte alpha = 0;

            double centerX = radial.CenterX;
            double centerY = radial.CenterY;
            double radiusX = radial.RadiusX;
            // yy is refilled for each row before any pixel on that row is read.
            double yy = 0.0;
            // A pixel at distance d from the centre maps to index d * 256 / RadiusX, so the radius
            // itself lands on 256. With RadiusX 100, a distance of 50 gives 128. Only RadiusX is
            // read, so the gradient is circular.
            double scale = 256 / radiusX;

            CellData cell = null;

            // c holds the table colour of the current pixel, i its index before wrapping or
            // clamping, and x its column.
            uint c = 0;
            int i = 0, x = 0;

            // The method has four branches: the ramp is NoBlendingColor or not, and the style is
            // Pad or repeating. They share one scan and differ only in how the index is limited
            // and whether color alpha scales coverage. A change to the scan must be repeated in
            // all four branches and in FillingEllipseEvenOdd.
            if (radial.Ramp.NoBlendingColor)
            {
                // Every style other than Pad takes this path, so the same 511 wrap serves all of
                // them. Any difference between those styles has to come from the table itself.
                if (radial.Style != GradientStyle.Pad)
                {
                    // The pre-decrement followed by the pre-increment visits every row from
                    // startRowIndex through endRowIndex, inclusive.
                    startRowIndex--;
                    // The parameter serves as the loop counter and also as the pixel's y in the
                    // distance, so row index and vertical position are the same number.
                    while (++startRowIndex <= endRowIndex)
                    {
                        // Nothing carries over from the row above: the cover, the running sum and
                        // the previous column all start at zero on each row.
                        lastX = cover = cellCover = 0;
                        // The squared vertical distance from the centre is the same across a row,
                        // so it is computed once per row.
                        yy = (startRowIndex - centerY) * (startRowIndex - centerY);
                        // Rows with no cells may be null and are skipped.
                        if (rows[startRowIndex] != null)
                        {
                            // A row object whose First is null also has nothing to draw.
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                // The loop ends only at the break after the last cell, so each
                                // cell passes once through the gap test and once through the edge
                                // step.
                                for (; ; )
                                {
                                    area = cell.Area;
                                    // A run is drawn only when at least one pixel lies between the
                                    // previous cell and this one and the cover is nonzero. On the
                                    // first cell of a row, cover is 0, so nothing is drawn to its
                                    // left.
                                    if (cell.X > lastX + 1 && cover != 0)
                                    {
                                        // This is a branch-free absolute value. v >> 31 is 0 for
                                        // non-negative v and -1 for negative v, so the result is v
                                        // or -v, because the sign of the winding does not matter
                                        // under even-odd. The mask keeps the cover within one
                                        // even-odd cycle of 512, and the upper half of that cycle
                                        // is folded back through ColorIndexDoubleScale.
                                        cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                        // With cover 600, the mask gives 88, the same parity as a
                                        // cover of 88.
                                        cover &= 511;
                                        if (cover >= 256)
                                            cover = ColorIndexDoubleScale - cover - 1;

                                        // A cover of 512, two full windings, masks to zero, so
                                        // even-odd leaves the gap unpainted and the run is
                                        // skipped.
                                        if (cover != 0)
                                        {
                                            // Pixels strictly between the previous cell and this
                                            // cell share the cover accumulated so far. The pixel
                                            // at cell.X is handled after the cover is updated. A
                                            // pixel's offset is BufferStartOffset + row *
                                            // BufferStride + x.
                                            cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                            // cellEnd is exclusive. When cell.X is lastX + 2, the
                                            // run is exactly one pixel.
                                            cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            // x moves with cellStart column by column, so each
                                            // pixel's distance is taken without recovering the
                                            // column from the offset.
                                            x = lastX + 1;
                                            // A fully covered run stores the ramp color as it is.
                                            // In this NoBlendingColor branch the color's own alpha
                                            // is never consulted.
                                            if (cover >= 255)
                                            {
                                                // A fully covered run overwrites the old pixel with
                                                // the table entry, alpha byte included.
                                                while (cellStart < cellEnd)
                                                {
                                                    // On the centre row (yy 0) with centerX 10, column
                                                    // 40 is 30 away. RadiusX 60 gives a scale of 256 /
                                                    // 60, so the index is 128.
                                                    i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                                    // In repeating styles the index is masked with 511,
                                                    // so the ramp restarts every 512 steps, which is
                                                    // every two radii. colors must hold at least 512
                                                    // entries on these paths.
                                                    BufferData[cellStart] = colors[i & 511];
                                                    cellStart++;
                                                    x++;
                                                }
                                            }
                                            else
                                            {
                                                // Here the cover is below 255, so it serves directly
                                                // as the blend alpha.
                                                alpha = (byte)cover;
                                                while (cellStart < cellEnd)
                                                {
                                                    // The index is formed exactly as in the fully
                                                    // covered run above, so partly covered runs show the
                                                    // same ramp position.
                                                    i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                                    c = colors[i & 511];
                                                    // Runs with cover 255 or more took the branch above,
                                                    // so this write-through is reached for an alpha of
                                                    // 254.
                                                    if (alpha >= 254)
                                                    {
                                                        BufferData[cellStart] = c;
                                                    }
                                                    else
                                                    {
                                                        // The old pixel is read once and split into its
                                                        // red-blue pair and its green byte for the blend
                                                        // below.
                                                        uint destinationColor = BufferData[cellStart];
                                                        uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                                        uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                                        // AlphaCache supplies the whole alpha byte of the
                                                        // result. Its index is destination alpha * 256 +
                                                        // alpha, so it needs 65536 entries. Green, in bits 8
                                                        // to 15, is blended on its own. Red and blue share
                                                        // one multiply, because 0x00ff00ff leaves 8 spare
                                                        // bits above each of them. Source red 200 over
                                                        // destination red 100 at alpha 128 gives 100 + (100
                                                        // * 128 >> 8) = 150. The trailing masks clear any
                                                        // bits that spill outside their channels.
                                                        BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                            ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                            (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                                    }
                                                    cellStart++;
                                                    x++;
                                                }
                                            }
                                        }
                                    }
                                    // Adding the coverage before the edge step means the cell's
                                    // pixel sees the cover that includes its own change.
                                    cellCover += cell.Coverage;
                                    // This is the coverage of the cell's own pixel: the
                                    // accumulated cover minus the cell's partial area. C#
                                    // subtracts before it shifts, so this is ((cellCover << 9) -
                                    // area) >> 9. With cellCover 256 and area 65536, it gives
                                    // (131072 - 65536) >> 9 = 128.
                                    cellEnd = (cellCover << 9) - area >> 9;

                                    // A zero here leaves the cell's pixel untouched, for example
                                    // when the area cancels the whole cover.
                                    if (cellEnd != 0)
                                    {
                                        // The edge cover goes through the same absolute value, 511
                                        // mask and fold as the runs, so both agree on even-odd
                                        // parity.
                                        cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                        cellEnd &= 511;
                                        if (cellEnd >= 256)
                                            cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                        // The edge pixel's distance is taken at the cell's own
                                        // column.
                                        x = cell.X;
                                        i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                        // The index wraps with 511 here too, so edge and run
                                        // pixels read from the same repeat of the ramp.
                                        c = colors[i & 511];
                                        // This keeps the alpha within one byte before the cast.
                                        if (cellEnd > 0xFF)
                                            cellEnd = 0xFF;
                                        alpha = (byte)cellEnd;

                                        // Unlike run pixels, the cell's pixel is blended at every
                                        // alpha, with no write-through for full cover.
                                        cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        uint destinationColor = BufferData[cellStart];
                                        uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                        uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                        BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                            ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                            (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                    }
                                    // The cover including this cell carries into the run that ends
                                    // at the next cell.
                                    cover = cellCover;
                                    // lastX moves to this cell, so the next run starts just right
                                    // of it.
                                    lastX = cell.X;

                                    // Cells form a singly linked list per row, and the row ends
                                    // after the last cell.
                                    if (cell.Next != null)
                                        cell = cell.Next;
                                    else
                                        break;
                                }

                            }
                        }
                    }
                    // Returning here keeps the Pad code that follows for Pad style only.
                    return;
                }

                // This is the Pad branch of NoBlendingColor. It matches the scan above except that
                // indices are clamped to 255 instead of wrapped.
                startRowIndex--;
                while (++startRowIndex <= endRowIndex)
                {
                    // Each row again starts from zero cover and column zero.
                    lastX = cover = cellCover = 0;
                    yy = (startRowIndex - centerY) * (startRowIndex - centerY);
                    // Rows without cells are skipped here as well.
                    if (rows[startRowIndex] != null)
                    {
                        cell = rows[startRowIndex].First;
                        if (cell != null)
                        {
                            for (; ; )
                            {
                                area = cell.Area;
                                // This is the same gap test as in the repeating branch: at least
                                // one pixel between cells and a nonzero carried cover.
                                if (cell.X > lastX + 1 && cover != 0)
                                {
                                    cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                    // A cover of -256, from the opposite winding, becomes 256
                                    // before this mask and then takes the folded branch.
                                    cover &= 511;
                                    if (cover >= 256)
                                        cover = ColorIndexDoubleScale - cover - 1;

                                    if (cover != 0)
                                    {
                                        cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                        cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        x = lastX + 1;
                                        // A fully covered run again writes table entries straight
                                        // into the buffer.
                                        if (cover >= 255)
                                        {
                                            while (cellStart < cellEnd)
                                            {
                                                // With RadiusX 100, a pixel 150 from the centre
                                                // gives 384, which the next line clamps to 255.
                                                i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                                // In Pad style every index past 255, meaning every
                                                // pixel beyond the radius, takes entry 255, so the
                                                // last color is held.
                                                BufferData[cellStart] = colors[i < 255 ? i : 255];
                                                cellStart++;
                                                x++;
                                            }
                                        }
                                        else
                                        {
                                            // cover is below 255 on this path, as in the repeating
                                            // branch.
                                            alpha = (byte)cover;
                                            while (cellStart < cellEnd)
                                            {
                                                i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                                // Partly covered runs use the same clamp as fully
                                                // covered ones.
                                                c = colors[i < 255 ? i : 255];
                                                // As above, runs of cover 255 or more went the other
                                                // way, so the write-through here is reached for an
                                                // alpha of 254.
                                                if (alpha >= 254)
                                                {
                                                    BufferData[cellStart] = c;
                                                }
                                                else
                                                {
                                                    uint destinationColor = BufferData[cellStart];
                                                    uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                                    uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                                    BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                        ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                        (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                                }
                                                cellStart++;
                                                x++;
                                            }
                                        }
                                    }
                                }
                                // The running sum again includes this cell before its pixel's
                                // cover is formed.
                                cellCover += cell.Coverage;
                                // With area 0, the pixel's cover equals cellCover; with cellCover
                                // 256, it gets 256 before folding.
                                cellEnd = (cellCover << 9) - area >> 9;

                                if (cellEnd != 0)
                                {
                                    cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                    cellEnd &= 511;
                                    if (cellEnd >= 256)
                                        cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                    x = cell.X;
                                    i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                    // The edge pixel clamps its index too, so a cell past the
                                    // radius takes entry 255 like the run pixels beside it.
                                    c = colors[i < 255 ? i : 255];
                                    if (cellEnd > 0xFF)
                                        cellEnd = 0xFF;
                                    alpha = (byte)cellEnd;

                                    // This is the offset where the run just drawn stopped.
                                    cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                    uint destinationColor = BufferData[cellStart];
                                    uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                    uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                    BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                        ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                        (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                }
                                // The unfolded sum carries into the next gap.
                                cover = cellCover;
                                lastX = cell.X;

                                if (cell.Next != null)
                                    cell = cell.Next;
                                else
                                    break;
                            }

                        }
                    }
                }
                // This ends the NoBlendingColor case. The code below handles tables whose entries
                // are not all opaque.
                return;
            }
            // This is the repeating branch for ramps with per-color alpha. Coverage is scaled by
            // each color's alpha before blending.
            if (radial.Style != GradientStyle.Pad)
            {
                // The row range and the per-row reset are the same as in the NoBlendingColor
                // branches.
                startRowIndex--;
                while (++startRowIndex <= endRowIndex)
                {
                    lastX = cover = cellCover = 0;
                    yy = (startRowIndex - centerY) * (startRowIndex - centerY);
                    if (rows[startRowIndex] != null)
                    {
                        cell = rows[startRowIndex].First;
                        if (cell != null)
                        {
                            for (; ; )
                            {
                                area = cell.Area;
                                // Gaps are found by the same test as before.
                                if (cell.X > lastX + 1 && cover != 0)
                                {
                                    cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                    cover &= 511;
                                    if (cover >= 256)
                                        cover = ColorIndexDoubleScale - cover - 1;

                                    // There is no split on full cover here. Even a cover of 255 is
                                    // scaled by the colour's alpha, so every pixel goes through
                                    // the per-pixel test.
                                    if (cover != 0)
                                    {
                                        cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                        cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        x = lastX + 1;
                                        // Each pixel reads its own colour alpha, since alpha can
                                        // change from entry to entry along a run.
                                        while (cellStart < cellEnd)
                                        {
                                            i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                            // The 511 wrap is the same as in the opaque repeating
                                            // branch.
                                            c = colors[i & 511];
                                            // The colour's top byte is its alpha.
                                            alpha = (byte)(c >> 24);
                                            // Ramp colors can carry their own alpha here, so
                                            // coverage and color alpha are multiplied. Cover 128
                                            // with color alpha 255 gives 127. The product never
                                            // exceeds 254, since 255 * 255 >> 8 = 254. That is why
                                            // 254, not 255, marks a pixel that is written without
                                            // blending.
                                            alpha = (byte)((cover * alpha) >> 8);
                                            // A colour with alpha 0 gives a blend weight of 0,
                                            // which leaves the old pixel's red, green and blue
                                            // unchanged.
                                            if (alpha >= 254)
                                            {
                                                BufferData[cellStart] = c;
                                            }
                                            else
                                            {
                                                uint destinationColor = BufferData[cellStart];
                                                uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                                uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                                BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                    ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                    (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                            }

                                            cellStart++;
                                            x++;
                                        }
                                    }
                                }
                                // The running sum is updated exactly as in the other branches.
                                cellCover += cell.Coverage;
                                cellEnd = (cellCover << 9) - area >> 9;

                                if (cellEnd != 0)
                                {
                                    cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                    cellEnd &= 511;
                                    if (cellEnd >= 256)
                                        cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                    x = cell.X;
                                    i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                    c = colors[i & 511];
                                    // The edge pixel also takes its alpha from the table colour.
                                    alpha = (byte)(c >> 24);
                                    // The edge pixel is scaled by color alpha in the same way as
                                    // run pixels, so its alpha also stays at or below 254.
                                    cellEnd = (cellEnd * alpha) >> 8;

                                    // With an edge cover of 128 and colour alpha 200, the pixel's
                                    // alpha is 128 * 200 >> 8 = 100.
                                    alpha = (byte)cellEnd;

                                    cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                    uint destinationColor = BufferData[cellStart];
                                    uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                    uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                    // As in the other branches, the edge pixel is blended at every
                                    // alpha.
                                    BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                        ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                        (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                }
                                cover = cellCover;
                                lastX = cell.X;

                                if (cell.Next != null)
                                    cell = cell.Next;
                                else
                                    break;
                            }

                        }
                    }
                }
                // This return leaves only Pad style for the last branch.
                return;
            }

            // This is the Pad branch for ramps with per-color alpha. It clamps indices to 255 and
            // scales coverage by color alpha.
            startRowIndex--;
            // startRowIndex again counts through the inclusive range of rows.
            while (++startRowIndex <= endRowIndex)
            {
                lastX = cover = cellCover = 0;
                yy = (startRowIndex - centerY) * (startRowIndex - centerY);
                if (rows[startRowIndex] != null)
                {
                    cell = rows[startRowIndex].First;
                    if (cell != null)
                    {
                        for (; ; )
                        {
                            area = cell.Area;
                            // Gaps are found by the same test as in the other three branches.
                            if (cell.X > lastX + 1 && cover != 0)
                            {
                                cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                cover &= 511;
                                if (cover >= 256)
                                    cover = ColorIndexDoubleScale - cover - 1;

                                if (cover != 0)
                                {
                                    cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                    cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                    x = lastX + 1;
                                    // There is no full-cover shortcut here. Each pixel is weighed
                                    // by both the cover and its colour's alpha.
                                    while (cellStart < cellEnd)
                                    {
                                        i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                        // Entries past 255 clamp to 255, as in the opaque Pad
                                        // branch.
                                        c = colors[i < 255 ? i : 255];
                                        alpha = (byte)(c >> 24);
                                        // Cover 200 and colour alpha 128 give 200 * 128 >> 8 =
                                        // 100.
                                        alpha = (byte)((cover * alpha) >> 8);
                                        // Only cover 255 with an opaque colour reaches 254 and is
                                        // written directly.
                                        if (alpha >= 254)
                                        {
                                            BufferData[cellStart] = c;
                                        }
                                        else
                                        {
                                            uint destinationColor = BufferData[cellStart];
                                            uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                            uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                            BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                        }
                                        cellStart++;
                                        x++;
                                    }
                                }
                            }
                            cellCover += cell.Coverage;
                            // With cellCover 512 and area 131072, the pixel's cover is (262144 -
                            // 131072) >> 9 = 256.
                            cellEnd = (cellCover << 9) - area >> 9;

                            if (cellEnd != 0)
                            {
                                cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                cellEnd &= 511;
                                if (cellEnd >= 256)
                                    cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                x = cell.X;
                                i = (int)(System.Math.Sqrt(yy + (x - centerX) * (x - centerX)) * scale);
                                // The edge pixel's index is clamped the same way as the run
                                // pixels'.
                                c = colors[i < 255 ? i : 255];
                                alpha = (byte)(c >> 24);
                                // An opaque colour scales an edge cover of 255 down to 254.
                                cellEnd = (cellEnd * alpha) >> 8;

                                alpha = (byte)cellEnd;

                                cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                uint destinationColor = BufferData[cellStart];
                                uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                    ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                    (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                            }
                            cover = cellCover;
                            // lastX moves to this cell before the walk goes on to the next one.
                            lastX = cell.X;

                            if (cell.Next != null)
                                cell = cell.Next;
                            else
                                break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Fills rows startRowIndex through endRowIndex, both inclusive, with an elliptical
        /// gradient centred on CenterX, CenterY. It uses RadiusX horizontally and RadiusY
        /// vertically. The scan, the even-odd folding and the blending are the same as in
        /// FillingRadialEvenOdd. Only the distance-to-index mapping differs.
        /// </summary>
        private void FillingEllipseEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex)
        {
            // The table is loaded once per call, so the opacity is fixed for the whole range of
            // rows.
            uint[] colors = radial.GetLinearColors(opacity);

            int lastX = 0;
            int area = 0;
            int cover = 0;
            // cellStart and cellEnd serve the same double use as in FillingRadialEvenOdd: first
            // run offsets, then edge offset and edge cover.
            int cellStart = 0;
            int cellEnd = 0;
            int cellCover = 0;
            byte alpha = 0;

            double centerX = radial.CenterX;
            double centerY = radial.CenterY;
            // Here yy holds the vertical term already divided by RadiusY squared.
            double yy = 0.0;
            double radiusY = radial.RadiusY;
            // yScale holds 1 / RadiusY² and scales the vertical term. xScale holds 1 / RadiusX²
            // and scales the horizontal term.
            double radiusX = radial.RadiusX;
            // A RadiusY of 50 gives a yScale of 0.0004.
            double yScale = 1 / (radiusY * radiusY);
            // A RadiusX of 100 gives an xScale of 0.0001, so a pixel 50 columns out on the centre
            // row reaches sqrt(0.25) * 256 = 128.
            double xScale = 1 / (radiusX * radiusX);

            CellData cell = null;

            // c, i and x play the same parts as in FillingRadialEvenOdd.
            uint c = 0;
            int i = 0, x = 0;
            // There are four branches, as in FillingRadialEvenOdd: NoBlendingColor or not, and Pad
            // or repeating. A change to the scan must be made in all of them.
            if (radial.Ramp.NoBlendingColor)
            {
                // Every non-Pad style wraps indices with 511 here as well.
                if (radial.Style != GradientStyle.Pad)
                {
                    startRowIndex--;
                    while (++startRowIndex <= endRowIndex)
                    {
                        // Each row again starts from zero cover and column zero.
                        lastX = cover = cellCover = 0;
                        // The vertical term is already divided by RadiusY², once per row.
                        yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
                        // Rows with no cells are skipped.
                        if (rows[startRowIndex] != null)
                        {
                            cell = rows[startRowIndex].First;
                            if (cell != null)
                            {
                                for (; ; )
                                {
                                    area = cell.Area;
                                    // A run needs at least one pixel between cells and a nonzero
                                    // carried cover.
                                    if (cell.X > lastX + 1 && cover != 0)
                                    {
                                        cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                        // A cover of 1023 masks to 511 and then takes the folded
                                        // branch.
                                        cover &= 511;
                                        if (cover >= 256)
                                            cover = ColorIndexDoubleScale - cover - 1;

                                        if (cover != 0)
                                        {
                                            // Runs are bounded by buffer offsets, exactly as in
                                            // the circular gradient.
                                            cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                            cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                            x = lastX + 1;
                                            // A fully covered run writes the table entries without
                                            // blending.
                                            if (cover >= 255)
                                            {
                                                while (cellStart < cellEnd)
                                                {
                                                    // sqrt(dx² / RadiusX² + dy² / RadiusY²) is 1 on the
                                                    // ellipse edge, so multiplying by 256 puts the edge
                                                    // on index 256. With RadiusY 50, a pixel on the
                                                    // centre column 25 rows away gives sqrt(0.25) * 256
                                                    // = 128. The result is then wrapped with 511 for
                                                    // repeating styles.
                                                    i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                                    BufferData[cellStart] = colors[i & 511];
                                                    cellStart++;
                                                    x++;
                                                }
                                            }
                                            else
                                            {
                                                // cover is below 255 on this path.
                                                alpha = (byte)cover;
                                                while (cellStart < cellEnd)
                                                {
                                                    // The index uses the same sum of scaled squares as
                                                    // the fully covered run.
                                                    i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                                    c = colors[i & 511];
                                                    // Runs of cover 255 or more went the other way, so
                                                    // this write-through is reached for an alpha of 254.
                                                    if (alpha >= 254)
                                                    {
                                                        BufferData[cellStart] = c;
                                                    }
                                                    else
                                                    {
                                                        uint destinationColor = BufferData[cellStart];
                                                        uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                                        uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                                        BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                            ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                            (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                                    }
                                                    cellStart++;
                                                    x++;
                                                }
                                            }
                                        }
                                    }
                                    // The running sum includes this cell before the edge cover is
                                    // formed.
                                    cellCover += cell.Coverage;
                                    cellEnd = (cellCover << 9) - area >> 9;

                                    // A zero edge cover leaves the cell's pixel as it was.
                                    if (cellEnd != 0)
                                    {
                                        cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                        cellEnd &= 511;
                                        if (cellEnd >= 256)
                                            cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                        x = cell.X;
                                        // The cell's pixel takes its index from its own column and
                                        // the row's yy.
                                        i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                        c = colors[i & 511];
                                        // This 0xFF clamp matches the one in the opaque circular
                                        // branch.
                                        if (cellEnd > 0xFF)
                                            cellEnd = 0xFF;
                                        alpha = (byte)cellEnd;

                                        // The cell's pixel is always blended, with no
                                        // write-through.
                                        cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        uint destinationColor = BufferData[cellStart];
                                        uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                        uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                        BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                            ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                            (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                    }
                                    // The unfolded sum carries into the next gap.
                                    cover = cellCover;
                                    lastX = cell.X;

                                    if (cell.Next != null)
                                        cell = cell.Next;
                                    else
                                        break;
                                }

                            }
                        }
                    }
                    // Returning here keeps the Pad code below for Pad style only.
                    return;
                }
                // In the NoBlendingColor Pad branch, indices past 255, meaning pixels outside the
                // ellipse, all take entry 255.
                startRowIndex--;
                while (++startRowIndex <= endRowIndex)
                {
                    lastX = cover = cellCover = 0;
                    // yy is recomputed for each row exactly as in the repeating branch above.
                    yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
                    if (rows[startRowIndex] != null)
                    {
                        cell = rows[startRowIndex].First;
                        if (cell != null)
                        {
                            for (; ; )
                            {
                                area = cell.Area;
                                if (cell.X > lastX + 1 && cover != 0)
                                {
                                    cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                    cover &= 511;
                                    if (cover >= 256)
                                        cover = ColorIndexDoubleScale - cover - 1;

                                    if (cover != 0)
                                    {
                                        cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                        cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        x = lastX + 1;
                                        if (cover >= 255)
                                        {
                                            while (cellStart < cellEnd)
                                            {
                                                // On the centre row, a pixel 150 columns out with
                                                // RadiusX 100 gives sqrt(2.25) * 256 = 384, which is
                                                // clamped to 255.
                                                i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                                BufferData[cellStart] = colors[i < 255 ? i : 255];
                                                cellStart++;
                                                x++;
                                            }
                                        }
                                        else
                                        {
                                            alpha = (byte)cover;
                                            while (cellStart < cellEnd)
                                            {
                                                i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                                // Partly covered runs clamp the same way.
                                                c = colors[i < 255 ? i : 255];
                                                if (alpha >= 254)
                                                {
                                                    BufferData[cellStart] = c;
                                                }
                                                else
                                                {
                                                    uint destinationColor = BufferData[cellStart];
                                                    uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                                    uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                                    BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                        ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                        (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                                }
                                                cellStart++;
                                                x++;
                                            }
                                        }
                                    }
                                }
                                cellCover += cell.Coverage;
                                // The edge cover is formed from the running sum and the area as in
                                // every branch.
                                cellEnd = (cellCover << 9) - area >> 9;

                                if (cellEnd != 0)
                                {
                                    cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                    cellEnd &= 511;
                                    if (cellEnd >= 256)
                                        cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                    x = cell.X;
                                    i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                    // The edge pixel's index is clamped like the run pixels'.
                                    c = colors[i < 255 ? i : 255];
                                    if (cellEnd > 0xFF)
                                        cellEnd = 0xFF;
                                    alpha = (byte)cellEnd;

                                    cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                    uint destinationColor = BufferData[cellStart];
                                    uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                    uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                    BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                        ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                        (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                }
                                cover = cellCover;
                                lastX = cell.X;

                                if (cell.Next != null)
                                    cell = cell.Next;
                                else
                                    break;
                            }

                        }
                    }
                }
                // This ends the NoBlendingColor case for ellipses.
                return;
            }

            // In the repeating branch with per-color alpha, indices wrap with 511 and coverage is
            // scaled by the color's alpha.
            if (radial.Style != GradientStyle.Pad)
            {
                startRowIndex--;
                while (++startRowIndex <= endRowIndex)
                {
                    lastX = cover = cellCover = 0;
                    // yy is recomputed for each row, already divided by RadiusY squared.
                    yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
                    if (rows[startRowIndex] != null)
                    {
                        cell = rows[startRowIndex].First;
                        if (cell != null)
                        {
                            for (; ; )
                            {
                                area = cell.Area;
                                if (cell.X > lastX + 1 && cover != 0)
                                {
                                    cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                    cover &= 511;
                                    if (cover >= 256)
                                        cover = ColorIndexDoubleScale - cover - 1;

                                    if (cover != 0)
                                    {
                                        cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                        cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                        x = lastX + 1;
                                        // Every pixel of the run goes through the alpha multiply.
                                        while (cellStart < cellEnd)
                                        {
                                            i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                            // Indices wrap with 511, as in the opaque repeating
                                            // branch.
                                            c = colors[i & 511];
                                            // The colour's top byte gives its alpha.
                                            alpha = (byte)(c >> 24);
                                            // Cover times color alpha, shifted right by 8, never
                                            // exceeds 254, so only full cover with an opaque color
                                            // skips blending.
                                            alpha = (byte)((cover * alpha) >> 8);
                                            if (alpha >= 254)
                                            {
                                                BufferData[cellStart] = c;
                                            }
                                            else
                                            {
                                                uint destinationColor = BufferData[cellStart];
                                                uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                                uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                                BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                    ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                    (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                            }
                                            cellStart++;
                                            x++;
                                        }
                                    }
                                }
                                cellCover += cell.Coverage;
                                cellEnd = (cellCover << 9) - area >> 9;

                                if (cellEnd != 0)
                                {
                                    cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                    cellEnd &= 511;
                                    if (cellEnd >= 256)
                                        cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                    x = cell.X;
                                    i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                    // The edge pixel reads its colour with the same wrap.
                                    c = colors[i & 511];
                                    alpha = (byte)(c >> 24);
                                    // An edge cover of 64 with colour alpha 255 gives 64 * 255 >>
                                    // 8 = 63.
                                    cellEnd = (cellEnd * alpha) >> 8;

                                    alpha = (byte)cellEnd;

                                    cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                    uint destinationColor = BufferData[cellStart];
                                    uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                    uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                    BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                        ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                        (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                }
                                cover = cellCover;
                                lastX = cell.X;

                                if (cell.Next != null)
                                    cell = cell.Next;
                                else
                                    break;
                            }

                        }
                    }
                }
                // This return leaves only Pad style for the last branch.
                return;
            }

            // In the Pad branch with per-color alpha, indices are clamped to 255 and coverage is
            // scaled by the color's alpha.
            startRowIndex--;
            // The row range is walked once more, inclusive at both ends.
            while (++startRowIndex <= endRowIndex)
            {
                lastX = cover = cellCover = 0;
                yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
                if (rows[startRowIndex] != null)
                {
                    cell = rows[startRowIndex].First;
                    if (cell != null)
                    {
                        for (; ; )
                        {
                            area = cell.Area;
                            if (cell.X > lastX + 1 && cover != 0)
                            {
                                cover = (cover ^ (cover >> 31)) - (cover >> 31);
                                cover &= 511;
                                if (cover >= 256)
                                    cover = ColorIndexDoubleScale - cover - 1;

                                if (cover != 0)
                                {
                                    cellStart = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
                                    cellEnd = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                    x = lastX + 1;
                                    while (cellStart < cellEnd)
                                    {
                                        i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                        // Entry 255 is held for every pixel on or beyond the
                                        // ellipse edge.
                                        c = colors[i < 255 ? i : 255];
                                        alpha = (byte)(c >> 24);
                                        // Cover 100 and colour alpha 0 give an alpha of 0, so the
                                        // colour channels keep the old pixel's values.
                                        alpha = (byte)((cover * alpha) >> 8);
                                        if (alpha >= 254)
                                        {
                                            BufferData[cellStart] = c;
                                        }
                                        else
                                        {
                                            uint destinationColor = BufferData[cellStart];
                                            uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                            uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                            BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                                ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                                (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                                        }
                                        cellStart++;
                                        x++;
                                    }
                                }
                            }
                            cellCover += cell.Coverage;
                            cellEnd = (cellCover << 9) - area >> 9;

                            if (cellEnd != 0)
                            {
                                cellEnd = (cellEnd ^ (cellEnd >> 31)) - (cellEnd >> 31);
                                cellEnd &= 511;
                                if (cellEnd >= 256)
                                    cellEnd = ColorIndexDoubleScale - cellEnd - 1;
                                x = cell.X;
                                i = (int)(System.Math.Sqrt((x - centerX) * (x - centerX) * xScale + yy) * 256);
                                // The edge pixel clamps its index to 255 as well.
                                c = colors[i < 255 ? i : 255];
                                alpha = (byte)(c >> 24);
                                // An opaque colour scales an edge cover of 128 to 127.
                                cellEnd = (cellEnd * alpha) >> 8;

                                alpha = (byte)cellEnd;

                                cellStart = BufferStartOffset + startRowIndex * BufferStride + cell.X;
                                uint destinationColor = BufferData[cellStart];
                                uint destinationRedBlue = destinationColor & 0x00ff00ff;
                                uint destinationAlphaGreen = (destinationColor >> 8) & 0xff;

                                BufferData[cellStart] = AlphaCache[(((destinationColor >> 24) & 0xFF) << 8) + alpha] |
                                    ((((((c & 0xFF00) >> 8) - destinationAlphaGreen) * alpha) >> 8) + destinationAlphaGreen) << 8 & 0xff00 |
                                    (((c & 0xFF00FF) - destinationRedBlue) * alpha >> 8) + destinationRedBlue & 0xFF00FF;
                            }
                            cover = cellCover;
                            // lastX moves to this cell so the next gap starts just right of it.
                            lastX = cell.X;

                            if (cell.Next != null)
                                cell = cell.Next;
                            else
                                break;
                        }

                    }
                }
            }
        }
    }
}
