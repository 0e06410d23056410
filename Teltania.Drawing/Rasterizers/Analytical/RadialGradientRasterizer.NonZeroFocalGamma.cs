/*
 * Paints gradients into the packed 32-bit BufferData, one row of coverage cells at a time. Each
 * pixel's colour index is 256 times the ratio of two distances along the ray from the focus
 * through the pixel: the pixel's distance from the focus, and the distance at which that ray meets
 * the circle. Both fill routines keep a running coverage sum along each row. That sum gives each
 * cell's own pixel, and the whole-pixel run between cells, an opacity for writing or for blending
 * through the gamma tables and AlphaCache. The elliptical routine rescales vertical distances so
 * that the same circular formula applies. OnFillingEvenOdd picks one of four even-odd routines by
 * comparing the radii, and the focus with the centre.
 */
using System;

namespace Teltania.Drawing.Rasterizers.Analytical
{
    #region RadialGradientRasterizer class
    public partial class RadialGradientRasterizer : GradientRasterizer
    {
        /// <summary>
        /// Fills one circular gradient whose focus is off-centre, for rows startRowIndex to
        /// endRowIndex inclusive. Each cell in a row's cell list is blended onto BufferData. The
        /// gap of whole pixels between one cell and the next is filled using the coverage carried
        /// from the cells to its left. Four loops differ only in two choices. The first is whether
        /// the ramp colours carry their own alpha (NoBlendingColor). The second is whether the ramp
        /// index is clamped (Pad) or wrapped.
        /// </summary>
        private void FillingRadialFocal(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex,
                                        int endRowIndex, byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // initiate 
            uint[] lineargrad = radial.GetLinearColors(opacity);
            // cov is the coverage of the current cell's own pixel. lastCov is the coverage of the
            // whole-pixel gap that ends at the current cell. It is copied from lastVal after each
            // cell, and only inside the gap test is it made absolute and clamped, so lastVal
            // itself keeps its sign and its full size.
            int cov, lastCov;
            // lastX holds the x of the previous cell on the row. Because it starts at 0 and
            // lastCov starts at 0, nothing is painted before the first cell, wherever that cell
            // lies.
            int lastX = 0;
            // lastVal accumulates the Coverage of every cell seen so far on the row and is never
            // clamped. area is the current cell's Area. It is read before lastVal changes and
            // affects only that cell's own pixel.
            int lastVal, area;
            // ex is the BufferData index of the current cell's own pixel. For example, with
            // BufferStartOffset 0, BufferStride 640, row 3 and cell X 10, ex is 3 * 640 + 10 =
            // 1930.
            int ex;
            // opacityN is the blend factor for one pixel. It is the multiplier in the channel
            // blend, where >> 8 divides by 256. It is also the low byte of the AlphaCache index.
            // The byte type keeps it within 0–255, which both uses require.
            byte opacityN = 0;
            // The centre is read only to derive the focus offset below. The per-pixel terms never
            // use it again.
            double cX = radial.CenterX;
            double cY = radial.CenterY;
            // Only RadiusX is read here, so this routine shades a circle and RadiusY takes no part
            // in it.
            double radiusX = radial.RadiusX;
            // This scale maps a distance of radiusX onto 256 ramp steps, so the rim of the circle
            // lands on index 256. For example, with radiusX 50, a point 25 pixels out along a
            // centred gradient gives 25 * 256 / 50 = 128.
            double scale = 256/radiusX;
            // currentCell walks the row's linked list from First through Next. The gap logic opens
            // a gap only when a cell's X is more than one past the previous cell's X, so a cell
            // that is not to the right of its predecessor paints no gap.
            CellData currentCell = null;
            // clr holds one ramp entry. The blend reads alpha from bits 24–31, red from 16–23,
            // green from 8–15 and blue from 0–7, so lineargrad entries must use that layout.
            uint clr = 0;
            // _dr is the current row's vertical offset from the focus. It is fixed for the whole
            // row and set before any cell is visited.
            double _dr = 0;
            // vX is the current pixel's horizontal offset from the focus. In gap loops it is set
            // once and then incremented per pixel, so it must always move in step with dy.
            double vX = 0;
            // dxy is _dr squared. vX * vX + dxy is then the squared distance from the focus to the
            // pixel, which is |v|² under the square root.
            double dxy = 0;
            // The focus coordinates share the pixel space of y and the cell X values, because vX
            // and _dr subtract them directly.
            double fX = radial.FocusX;
            double fY = radial.FocusY;
            // dxf and dyf are the focus offset from the centre. Every per-pixel term below is
            // measured relative to the focus, not the centre.
            double dxf = (radial.FocusX - cX);
            double dyf = (radial.FocusY - cY);
            // This is the constant divisor of the focal gradient solution, t = (v·f + sqrt(r²|v|²
            // - (v×f)²)) / (r² - |f|²). Here v is the pixel offset from the focus, f is the focus
            // offset from the centre, and r is radiusX. Multiplying by scale turns t into a ramp
            // index.
            double k = radiusX/(radiusX*radiusX - (dxf*dxf + dyf*dyf));

            // When k comes out infinite, both focus offset components are pulled toward the
            // centre by GradientAdjustment and k is recomputed. Zero offsets are left untouched.
            if (double.IsInfinity(k))
            {
                // Each non-zero component moves by GradientAdjustment toward zero: a negative
                // offset is increased and a positive one is decreased.
                if (dxf != 0)
                    dxf = dxf < 0 ? dxf += GradientAdjustment : dxf -= GradientAdjustment;
                if (dyf != 0)
                    dyf = dyf < 0 ? dyf += GradientAdjustment : dyf -= GradientAdjustment;
                // k becomes infinite when r² - |f|² is exactly 0 with a non-zero radius, which
                // puts the focus on the rim. For example, radiusX 10 with offsets 6 and 8 gives
                // 100 - (36 + 64) = 0. From here the per-pixel terms use the moved dxf and dyf,
                // while vX and _dr are still measured from the unmoved FocusX and FocusY.
                k = radiusX / ( radiusX * radiusX - (dxf * dxf + dyf * dyf) );
            }
            // Folding both constant factors into one product leaves a single multiply per pixel.
            double scale_k = scale * k;
            // yk is the row's share of the dot product v·f, that is _dr * dyf. The pixel's share,
            // vX * dxf, is added inside the index expression.
            double yk = 0;
            // yx is _dr * dxf, the term subtracted in the cross product v×f = vX * dyf - _dr *
            // dxf.
            double yx = 0;
            // dy holds the cross product for the pixel being shaded. Gap loops step it by dyf per
            // pixel, and each edge pixel sets it afresh from currentCell.X.
            double dy = 0;
            // This is r², which is reused inside the square root for every pixel.
            double radiusX2 = radiusX * radiusX;
            // index is the ramp position truncated toward zero, so any value between -1 and 1
            // becomes 0. Take radiusX 100 with the focus 50 right of the centre (dxf 50, dyf 0): k
            // is 100 / 7500 and scale_k is about 0.0341. The focus pixel gives 0. The rim pixel 50
            // to its right gives (2500 + 5000) * 0.0341 = 256, and the rim pixel 150 to its left
            // gives (-7500 + 15000) * 0.0341 = 256 too.
            int index = 0;

            // In this branch the ramp colours are written without consulting their alpha byte.
            // Only cell coverage decides how much of the colour is blended.
            if (radial.Ramp.NoBlendingColor)
            {
                // Pad clamps the ramp: indices below 0 read entry 0, and indices above 254 read
                // entry 255. The other style wraps with index & 511, so lineargrad must hold at
                // least 512 entries for it.
                if (radial.Style == GradientStyle.Pad)
                {
                    // The pre-decrement followed by ++y <= endRowIndex visits every row from
                    // startRowIndex to endRowIndex, both ends included.
                    for (int y = --startRowIndex; ++y <= endRowIndex; )
                    {
                        // Coverage accumulation restarts on every row. The first cell therefore
                        // never opens a gap span, because lastCov is 0.
                        lastVal = lastCov = 0;
                        // lastX is reset together with the coverage. Otherwise the first cell of
                        // this row could be treated as closing a gap left over from the previous
                        // row.
                        lastX = 0;

                        // These terms depend only on the row. _dr is the row's vertical distance
                        // from the focus. yx and yk are its cross and dot products with the focus
                        // offset, so the inner loops only add the x-dependent parts.
                        _dr = y - fY;
                        // dxy is computed once per row because the vertical offset is fixed across
                        // the row. Inside the cell loop only vX * vX changes under the root.
                        dxy = _dr * _dr;
                        yx = _dr * dxf;
                        yk = _dr*dyf;
                        // A null row, or a row with no first cell, has nothing to paint and is
                        // skipped.
                        if (rows[y] != null)
                        {
                            // First is where this row's walk begins. Cells are visited only in
                            // list order, never sorted here.
                            currentCell = rows[y].First;
                            // A row object that holds no cells leaves that buffer row untouched,
                            // just as a null row does.
                            if (currentCell != null)
                            {
                                // A do-while fits here because currentCell is known to be non-null
                                // on entry. The walk ends when Next returns null.
                                do
                                {
                                    // area must be read for the current cell before lastVal is
                                    // updated below. It shapes only this cell's pixel and never
                                    // the gap that follows the cell.
                                    area = currentCell.Area;

                                    // A gap exists only when at least one whole pixel lies between
                                    // the previous cell and this one. The carried coverage must
                                    // also be non-zero; otherwise the gap is outside the shape.
                                    if (currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        // This is the branch-free absolute value: v >> 31 is -1
                                        // for negatives and 0 otherwise. For example, -5: (-5 ^
                                        // -1) = 4, and 4 - (-1) = 5. Negative winding therefore
                                        // paints like positive winding, and the result is then
                                        // clamped to 255.
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        // Clamping to 255 keeps the coverage in the byte range
                                        // that opacityN and AlphaCache need. For example, a
                                        // winding sum of 512 paints the same as 255.
                                        if (lastCov > 255)
                                            lastCov = 255;

                                        if (lastCov != 0)
                                        {
                                            // Buffer index of the first gap pixel (just right of
                                            // the previous cell) and the exclusive end (the
                                            // current cell's pixel), using BufferStartOffset + y *
                                            // BufferStride + x.
                                            int x = BufferStartOffset + y*BufferStride + lastX + 1;
                                            // ox is exclusive. With lastX 10 and currentCell.X 15,
                                            // the loop covers x 11 to 14, four pixels. The cell's
                                            // own pixel at 15 is left to the edge step below, and
                                            // its index equals ox.
                                            int ox = BufferStartOffset + y*BufferStride + currentCell.X;
                                            // vX is the gap's first pixel x relative to the focus.
                                            // dy = vX*dyf - yx is the cross product v×f for that
                                            // pixel. Both are stepped per pixel instead of being
                                            // recomputed.
                                            vX = lastX + 1 - fX;
                                            // For example, with dyf 3, yx 10 and vX 2, dy starts
                                            // at 2 * 3 - 10 = -4. After one step vX is 3 and dy is
                                            // -1, which matches 3 * 3 - 10.
                                            dy = vX*dyf - yx;

                                            // A fully covered gap copies ramp colours straight
                                            // into the buffer with no blending.
                                            if (lastCov >= 255)
                                            {
                                                // The copy loop runs ox - x times. It writes every
                                                // gap pixel straight from the ramp, including the
                                                // entry's own alpha byte.
                                                for (; x < ox; x++)
                                                {
                                                    // Math.Abs keeps Math.Sqrt from receiving a negative
                                                    // argument, which would return NaN. A negative
                                                    // discriminant uses its magnitude instead.
                                                    index = (int) (
                                                                      (
                                                                          vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                                          )
                                                                      *scale_k);
                                                    // Moving one pixel right adds 1 to vX and dyf to the
                                                    // cross product. This keeps dy equal to vX*dyf - yx
                                                    // for the next pixel.
                                                    vX++;
                                                    // Both updates come after index has been computed,
                                                    // so each index uses the offsets of the pixel being
                                                    // written, not of the next one.
                                                    dy += dyf;
                                                    // Under Pad, index 300 reads entry 255, index -3
                                                    // reads entry 0 and index 128 reads entry 128.
                                                    // Clamped reads never go past the first 256 entries
                                                    // of lineargrad.
                                                    BufferData[x] = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                                }
                                            }
                                            else
                                            {
                                                // Every pixel in the gap shares the same coverage,
                                                // so the opacity is fixed once before the loop.
                                                opacityN = (byte) lastCov;
                                                // This branch is reached only with lastCov between 1
                                                // and 254, so opacityN is never 0 here. Of these
                                                // values, only 254 takes the direct write below.
                                                for (; x < ox; x++)
                                                {
                                                    index = (int) (
                                                                      (
                                                                          vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                                          )
                                                                      *scale_k);
                                                    vX++;
                                                    dy += dyf;
                                                    // In this branch the alpha byte in clr is not used
                                                    // by the blend. The result's alpha comes only from
                                                    // AlphaCache, indexed by the destination alpha and
                                                    // opacityN.
                                                    clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                                    // Opacity of 254 or more counts as opaque and is
                                                    // written without blending.
                                                    if (opacityN >= 254)
                                                    {
                                                        // In a gap, only opacity 254 reaches this write,
                                                        // because a lastCov of 255 already took the copy
                                                        // loop above.
                                                        BufferData[x] = clr;
                                                    }
                                                    else
                                                    {
                                                        // The destination pixel is read once. All channels
                                                        // are blended from that value, and the pixel is then
                                                        // stored in a single write.
                                                        uint organgb = BufferData[x];

                                                        // Green is blended separately because its 8-bit lane
                                                        // sits between red and blue.
                                                        uint green = (organgb >> 8) & 255;
                                                        // Red and blue are blended in one multiply. Masking
                                                        // with 0xFF00FF leaves 8 spare bits above each lane
                                                        // for the product, and >> 8 scales by opacity/256.
                                                        // For example, with destination red 100, source red
                                                        // 200 and opacity 128: (200 - 100) * 128 >> 8 = 50,
                                                        // plus 100 gives 150. A negative difference wraps in
                                                        // uint, and only the low 8 bits of each lane are
                                                        // read afterwards.
                                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                                        // AlphaCache is indexed by destination alpha * 256 +
                                                        // opacity, so it must hold 65536 entries. Its value
                                                        // is ORed in unshifted, so entries must already
                                                        // carry the alpha in bits 24–31. Each blended
                                                        // channel passes through its gamma table before
                                                        // being packed.
                                                        BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                                       gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                                       gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                                       gammaLutBlue[redBlue & 255]));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // lastVal is the running sum of cell coverage along the row.
                                    // The cell's own pixel also subtracts its partial area, which
                                    // carries 9 fractional bits. For example, lastVal 200 and area
                                    // 51200 give ((200 << 9) - 51200) >> 9 = 100.
                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    // When cov is 0, the cell's own pixel is left unchanged, but
                                    // lastVal is still carried forward for the next gap.
                                    if (cov != 0)
                                    {
                                        // Only cov is made absolute and clamped here. lastVal
                                        // keeps the signed sum, so the running total for later
                                        // cells is not disturbed.
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if (cov > 255)
                                            cov = 255;

                                        // The edge pixel is computed directly from currentCell.X
                                        // rather than stepped, because it does not follow a gap.
                                        vX = currentCell.X - fX;
                                        // The cross product is rebuilt from currentCell.X.
                                        // Whatever the gap loop left in vX and dy is discarded,
                                        // and the edge pixel gets exact offsets.
                                        dy = vX*dyf - yx;
                                        // This is the same focal expression as in the gap,
                                        // evaluated once for the edge pixel at currentCell.X.
                                        index = (int) (
                                                          (
                                                              vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                              )
                                                          *scale_k);

                                        clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                        if (cov > 255) 
                                            cov = 255;
                                        // cov is already within 1–255 at this point, so the byte
                                        // cast keeps its value.
                                        opacityN = (byte) cov;

                                        // Buffer index of the single partially covered edge pixel.
                                        ex = BufferStartOffset + y*BufferStride + currentCell.X;

                                        if (opacityN >= 254)
                                        {
                                            // A coverage of 254 or 255 writes the ramp colour
                                            // outright, alpha byte included, with no gamma lookup.
                                            BufferData[ex] = clr;
                                        }
                                        else
                                        {
                                            uint organgb = BufferData[ex];

                                            // For green, take destination 200, source 100 and
                                            // opacity 128. The uint difference wraps, but (wrapped
                                            // * 128 >> 8) + 200, masked with 255, still gives 150,
                                            // the halfway value.
                                            uint green = (organgb >> 8) & 255;
                                            uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                            // The gamma tables are indexed with values masked to
                                            // 0–255, so each must hold at least 256 entries. Each
                                            // channel is corrected once, after blending.
                                            BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                           gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                           gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                           gammaLutBlue[redBlue & 255]));
                                        }
                                    }
                                    // The next gap uses the accumulated coverage without this
                                    // cell's area term. That is the full coverage of pixels lying
                                    // wholly to the right of this cell.
                                    lastCov = lastVal;
                                    // lastX is updated after the gap test, so the next cell's gap
                                    // starts one pixel right of this cell.
                                    lastX = currentCell.X;
                                    // The walk advances along the list, and the row ends when Next
                                    // is null.
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                            }
                        }
                    }
                }
                else
                {
                    // Repeating style: same walk as above, but the ramp index wraps modulo 512.
                    for (int y = --startRowIndex; ++y <= endRowIndex; )
                    {
                        lastVal = lastCov = 0;
                        lastX = 0;

                        // The row terms are the same as in the Pad branch, and only the ramp
                        // lookup differs. A change to the geometry has to be made in all four
                        // loops of this routine.
                        _dr = y - fY;
                        dxy = _dr * _dr;
                        yx = _dr * dxf;
                        yk = _dr*dyf;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                            {
                                do
                                {
                                    area = currentCell.Area;

                                    if (currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if (lastCov > 255)
                                            lastCov = 255;

                                        if (lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y*BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y*BufferStride + currentCell.X;
                                            // vX starts at the first gap pixel, lastX + 1,
                                            // measured from the focus, exactly as in the Pad loop.
                                            vX = lastX + 1 - fX;
                                            dy = vX*dyf - yx;

                                            if (lastCov >= 255)
                                            {
                                                for (; x < ox; x++)
                                                {
                                                    // Truncation happens before masking. For example,
                                                    // -0.7 becomes 0 and reads entry 0, while -1.3
                                                    // becomes -1 and reads entry 511.
                                                    index = (int)(
                                                        (
                                                             vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))

                                                        )
                                                        *scale_k);
                                                    vX++;
                                                    dy += dyf;
                                                    // index & 511 also maps negative indices into 0–511,
                                                    // using two's complement. For example, -1 reads
                                                    // entry 511.
                                                    BufferData[x] = lineargrad[index & 511];
                                                }
                                            }
                                            else
                                            {
                                                // Here lastCov is between 1 and 254 as well, since
                                                // the value 255 took the copy loop.
                                                opacityN = (byte) lastCov;
                                                for (; x < ox; x++)
                                                {
                                                    index = (int)(
                                                        (
                                                            vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                            )
                                                        *scale_k);
                                                    vX++;
                                                    dy += dyf;
                                                    // Wrapping needs lineargrad to cover indices 0–511.
                                                    // For example, index 600 reads entry 88, because 600
                                                    // - 512 = 88.
                                                    clr = lineargrad[index & 511];
                                                    if (opacityN >= 254)
                                                    {
                                                        BufferData[x] = clr;
                                                    }
                                                    else
                                                    {
                                                        uint organgb = BufferData[x];

                                                        uint green = (organgb >> 8) & 255;
                                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                                        BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                                       gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                                       gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                                       gammaLutBlue[redBlue & 255]));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if (cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if (cov > 255)
                                            cov = 255;

                                        // The edge pixel's offset is again computed directly, so
                                        // the wrapped and padded loops shade edges from the same
                                        // geometry.
                                        vX = currentCell.X - fX;
                                        dy = vX * dyf - yx;
                                        index = (int)(
                                                          (
                                                              vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                              )
                                                          * scale_k);

                                        // The edge wraps the same way as the gap does. For
                                        // example, an index of 512 at a cell reads entry 0, the
                                        // same entry as index 0.
                                        clr = lineargrad[index & 511];
                                        if (cov > 255)
                                            cov = 255;
                                        opacityN = (byte) cov;

                                        // ex uses the same stride formula as the gap bounds. The
                                        // edge pixel therefore sits exactly at the exclusive end
                                        // ox of the gap that just closed.
                                        ex = BufferStartOffset + y*BufferStride + currentCell.X;

                                        if (opacityN >= 254)
                                        {
                                            BufferData[ex] = clr;
                                        }
                                        else
                                        {
                                            uint organgb = BufferData[ex];

                                            uint green = (organgb >> 8) & 255;
                                            uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                            BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                           gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                           gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                           gammaLutBlue[redBlue & 255]));
                                        }
                                    }
                                    // lastCov takes the signed running sum. Its absolute value and
                                    // its clamp are applied only when the next gap is painted.
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                            }
                        }
                    }
                }
            }
            else
            {
                // In this branch each ramp colour carries its own alpha. That alpha is multiplied
                // by cell coverage before blending, so even fully covered pixels may blend.
                if (radial.Style == GradientStyle.Pad)
                {
                    for (int y = --startRowIndex; ++y <= endRowIndex; )
                    {
                        // The row setup here is identical to the loops that ignore ramp alpha.
                        // Only the rule for opacity changes.
                        lastVal = lastCov = 0;
                        lastX = 0;

                        _dr = y - fY;
                        dxy = _dr * _dr;
                        yx = _dr * dxf;
                        yk = _dr*dyf;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                            {
                                do
                                {
                                    area = currentCell.Area;

                                    if (currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if (lastCov > 255)
                                            lastCov = 255;

                                        if (lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y*BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y*BufferStride + currentCell.X;
                                            vX = lastX + 1 - fX;
                                            dy = vX*dyf - yx;

                                            // There is no copy shortcut here. Even full coverage
                                            // goes through the per-pixel opacity test, because the
                                            // colour's own alpha may be below 255.
                                            for (; x < ox; x++)
                                            {
                                                index = (int) (
                                                                  (
                                                                      vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                                      )
                                                                  *scale_k);
                                                vX++;
                                                dy += dyf;
                                                // The Pad clamp is the same as before: entries 0 to
                                                // 255 only.
                                                clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                                // This combines colour alpha with coverage. For
                                                // example, coverage 255 and alpha 255 give 255 * 255
                                                // >> 8 = 254, which the opaque test below accepts.
                                                // Alpha 128 at full coverage gives 127.
                                                opacityN = (byte) (clr >> 24);
                                                // The product reaches the opaque threshold of 254
                                                // only when both lastCov and the colour alpha are
                                                // 255. For example, 255 * 255 >> 8 is 254, while 254
                                                // * 255 >> 8 is 253.
                                                opacityN = (byte) (lastCov*opacityN >> 8);
                                                if (opacityN >= 254)
                                                {
                                                    // An opaque write copies clr whole, so the colour's
                                                    // alpha byte goes to the buffer unchanged.
                                                    BufferData[x] = clr;
                                                }
                                                else
                                                {
                                                    // A colour alpha of 0 gives opacityN 0, but the
                                                    // pixel is still rewritten. Each channel passes back
                                                    // through its gamma table, and the alpha comes from
                                                    // AlphaCache at destination alpha * 256.
                                                    uint organgb = BufferData[x];

                                                    uint green = (organgb >> 8) & 255;
                                                    uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                                    BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                                   gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                                   gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                                   gammaLutBlue[redBlue & 255]));
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if (cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if (cov > 255)
                                            cov = 255;

                                        vX = currentCell.X - fX;
                                        dy = vX*dyf - yx;
                                        index = (int) (
                                                          (
                                                              vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                              )
                                                          *scale_k);

                                        // The edge pixel always takes the blend path in this
                                        // branch, even at opacity 254 or more.
                                        clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                        // The colour's alpha is taken from bits 24–31 of the ramp
                                        // entry.
                                        opacityN = (byte) (clr >> 24);
                                        // Coverage has already been clamped to 255 above, so the
                                        // product fits in a byte.
                                        cov = cov*opacityN >> 8;
                                        opacityN = (byte) cov;

                                        // The edge index uses the same formula as in the other
                                        // branches.
                                        ex = BufferStartOffset + y*BufferStride + currentCell.X;

                                        uint organgb = BufferData[ex];

                                        uint green = (organgb >> 8) & 255;
                                        // The blend arithmetic is the same as for gap pixels, with
                                        // the combined opacity in place of plain coverage.
                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                        BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                       gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                       gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                       gammaLutBlue[redBlue & 255]));
                                    }
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                            }
                        }
                    }
                }
                else
                {
                    // Repeating style with per-colour alpha: the ramp index wraps modulo 512.
                    for (int y = --startRowIndex; ++y <= endRowIndex; )
                    {
                        lastVal = lastCov = 0;
                        lastX = 0;

                        // The row's vertical terms are the same as in every other circular loop,
                        // so the four loops stay geometrically identical.
                        _dr = y - fY;
                        dxy = _dr * _dr;
                        yx = _dr * dxf;
                        yk = _dr*dyf;
                        if (rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if (currentCell != null)
                            {
                                do
                                {
                                    area = currentCell.Area;

                                    if (currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if (lastCov > 255)
                                            lastCov = 255;

                                        if (lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y*BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y*BufferStride + currentCell.X;
                                            vX = lastX + 1 - fX;
                                            dy = vX*dyf - yx;

                                            for (; x < ox; x++)
                                            {
                                                index = (int) (
                                                                  (
                                                                      vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                                      )
                                                                  *scale_k);
                                                vX++;
                                                dy += dyf;
                                                // This is the wrapped lookup. The colour's alpha
                                                // then scales the coverage exactly as in the Pad
                                                // loop above.
                                                clr = lineargrad[index & 511];
                                                opacityN = (byte) (clr >> 24);
                                                // For example, lastCov 200 with colour alpha 128
                                                // gives 200 * 128 >> 8 = 100.
                                                opacityN = (byte) (lastCov*opacityN >> 8);
                                                if (opacityN >= 254)
                                                {
                                                    BufferData[x] = clr;
                                                }
                                                else
                                                {
                                                    uint organgb = BufferData[x];

                                                    uint green = (organgb >> 8) & 255;
                                                    uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                                    BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                                   gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                                   gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                                   gammaLutBlue[redBlue & 255]));
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if (cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if (cov > 255)
                                            cov = 255;

                                        vX = currentCell.X - fX;
                                        dy = vX*dyf - yx;
                                        index = (int) (
                                                          (
                                                              vX*dxf + yk + Math.Sqrt(Math.Abs(radiusX2*(vX*vX + dxy) - dy*dy))
                                                              )
                                                          *scale_k);

                                        clr = lineargrad[index & 511];
                                        opacityN = (byte) (clr >> 24);
                                        // For example, cov 128 with alpha 255 gives 127, so a
                                        // half-covered edge of an opaque colour blends at 127/256.
                                        cov = cov*opacityN >> 8;
                                        opacityN = (byte) cov;

                                        ex = BufferStartOffset + y*BufferStride + currentCell.X;

                                        uint organgb = BufferData[ex];

                                        uint green = (organgb >> 8) & 255;
                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF))*opacityN) >> 8) + (organgb & 0xFF00FF);

                                        // Each gamma table and AlphaCache are indexed exactly as
                                        // in the other loops, so the same size rules hold.
                                        BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                                       gammaLutGreen[((((clr & 0xFF00) >> 8) - green)*opacityN >> 8) + green & 255] << 8 |
                                                                       gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                                       gammaLutBlue[redBlue & 255]));
                                    }
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while (currentCell != null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills an elliptical gradient whose focus is off-centre. The y axis is scaled by RadiusX
        /// / RadiusY, which turns the ellipse into a circle of radius RadiusX. The circular focal
        /// formula then applies unchanged. The branch layout matches the circular version.
        /// </summary>
        private void FillingEllipseFocal(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex,
                                         int endRowIndex, byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue)
        {
            // initiate 
            uint[] lineargrad = radial.GetLinearColors(opacity);
            int cov, lastCov;
            int lastX = 0;
            int lastVal, area;
            int ex;
            byte opacityN = 0;
            double cX = radial.CenterX ;
            double cY = radial.CenterY;
            double radiusX = radial.RadiusX;
            // radiusRatio is RadiusY / RadiusX. Dividing a vertical distance by it maps the ellipse
            // onto a circle of radius RadiusX. For example, RadiusX 100 and RadiusY 50 give 0.5,
            // so a point 25 pixels below the centre maps to 50.
            double radiusRatio = radial.RadiusY/radial.RadiusX;
            // scale uses RadiusX because, after rescaling, the rim lies at distance RadiusX in
            // every direction. For example, RadiusX 100 gives a scale of 2.56.
            double scale = 256/radiusX;
            CellData currentCell = null;
            uint clr = 0;
            double _dr = 0;
            double vX = 0;
            double dxy = 0;
            // Only FocusX is kept as a coordinate. The focus's vertical position enters only
            // through dyf, because rows are measured from CenterY.
            double fX = radial.FocusX;
            double dxf = (radial.FocusX - cX);
            // Only the vertical focus offset is scaled. The horizontal axis is already in circle
            // units.
            double dyf = (radial.FocusY - cY) / radiusRatio;

            // k is built from the scaled offsets. For example, RadiusX 100, RadiusY 50 and a focus
            // 10 pixels below the centre give dyf = 10 / 0.5 = 20, so k = 100 / (10000 - 400).
            double k = (radiusX/(radiusX*radiusX - (dxf*dxf + dyf*dyf)));

            // The infinity guard works on the scaled offsets. It therefore triggers when the focus
            // lies exactly on the ellipse's rim: dxf² / RadiusX² plus the squared vertical offset
            // / RadiusY² equals 1.
            if (double.IsInfinity(k))
            {
                if (dxf != 0)
                    dxf = dxf < 0 ? dxf += GradientAdjustment : dxf -= GradientAdjustment;
                if (dyf != 0)
                    dyf = dyf < 0 ? dyf += GradientAdjustment : dyf -= GradientAdjustment;
                k = (radiusX/(radiusX*radiusX - (dxf*dxf + dyf*dyf)));
            }
            double scale_k = scale * k;
            double yk = 0;
            double yx = 0;
            double dy = 0;
            double radiusX2 = radiusX * radiusX;
            int index = 0;

            if(radial.Ramp.NoBlendingColor)
            {
                if (radial.Style == GradientStyle.Pad)
                {
                    for(int y = --startRowIndex; ++y <= endRowIndex; ) 
                    {
                        lastVal = lastCov = 0;
                        lastX = 0;

                        // dy here is the row's scaled height relative to the focus: the scaled
                        // distance from the centre minus the scaled focus offset. It is used to
                        // build the row terms before being reused as the per-pixel cross product.
                        _dr = y - cY;
                        dy = (_dr / radiusRatio) - dyf;
                        // For example, RadiusX 100, RadiusY 50, CenterY 100 and FocusY 110 give
                        // dyf 20. Row 125 has _dr 25, which scales to 50, so dy is 30 and dxy is
                        // 900.
                        dxy = dy * dy;
                        // yx and yk are the row's cross and dot products with the scaled focus
                        // offset.
                        yx = dy * dxf ;
                        // dxy, yx and yk must be taken from dy here, before the cell loop reuses
                        // dy for per-pixel cross products. Once they are set, the per-pixel code
                        // matches the circular routine.
                        yk = dy * dyf;

                        if(rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if(currentCell != null)
                            {
                                do 
                                {
                                    area = currentCell.Area;

                                    if(currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if(lastCov > 255)
                                            lastCov = 255;

                                        if(lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y * BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y * BufferStride + currentCell.X;
                                            // vX stays unscaled, because a horizontal distance
                                            // from FocusX is already in circle units.
                                            vX = lastX + 1 - fX;
                                            // From this point dy is overwritten as the cross
                                            // product for the gap's first pixel. The row value is
                                            // still held in yx and yk.
                                            dy = vX * dyf - yx;

                                            if(lastCov >= 255)
                                            {
                                                for(; x < ox; x++)
                                                {
                                                    index = (int)(
                                                        (
                                                            vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                        )
                                                        * scale_k);
                                                    // Stepping dy by dyf still holds here, because dyf
                                                    // is the same scaled offset the cross product was
                                                    // built from.
                                                    vX++;
                                                    dy += dyf;
                                                    BufferData[x] = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                                }
                                            }
                                            else
                                            {
                                                opacityN = (byte)lastCov;
                                                for(; x < ox; x++)
                                                {
                                                    index = (int)(
                                                        (
                                                            vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                        )
                                                        * scale_k);
                                                    vX++;
                                                    dy += dyf;
                                                    clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                                    if(opacityN >= 254)
                                                    {
                                                        BufferData[x] = clr;
                                                    }
                                                    else
                                                    {
                                                        uint organgb = BufferData[x];

                                                        uint green = (organgb >> 8) & 255;
                                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                                        // AlphaCache and the gamma tables are indexed
                                                        // exactly as in the circular routine, so the same
                                                        // size rules apply.
                                                        BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                            gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                                            gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                            gammaLutBlue[redBlue & 255]));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if(cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if(cov > 255)
                                            cov = 255;

                                        // The edge pixel rebuilds dy from currentCell.X. The row
                                        // value that dy held before the cell loop survives only in
                                        // yx, yk and dxy.
                                        vX = currentCell.X - fX;
                                        dy = vX * dyf - yx;
                                        index = (int)(
                                            (
                                                vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                            )
                                            * scale_k);

                                        clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index] ;
                                        if(cov > 255)
                                            cov = 255;
                                        opacityN = (byte)cov;

                                        ex = BufferStartOffset + y * BufferStride + currentCell.X;

                                        if(opacityN >= 254)
                                        {
                                            BufferData[ex] = clr;
                                        }
                                        else
                                        {
                                            uint organgb = BufferData[ex];

                                            uint green = (organgb >> 8) & 255;
                                            uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                            BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                                gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                gammaLutBlue[redBlue & 255]));
                                        }
                                    }
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while(currentCell != null);
                            }
                        }
                    }
                }
                else
                {
                    // Repeating style for the ellipse with the ramp's alpha ignored: the index
                    // wraps modulo 512.
                    for(int y = --startRowIndex; ++y <= endRowIndex; ) 
                    {
                        lastVal = lastCov = 0;
                        lastX = 0;

                        _dr = y - cY;
                        // Each row rescales its distance from CenterY again. A change to the
                        // ellipse mapping has to be repeated in all four ellipse loops.
                        dy = (_dr / radiusRatio) - dyf;
                        dxy = dy * dy;
                        yx = dy * dxf ;
                        yk = dy * dyf;

                        if(rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if(currentCell != null)
                            {
                                do 
                                {
                                    area = currentCell.Area;

                                    if(currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if(lastCov > 255)
                                            lastCov = 255;

                                        if(lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y * BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y * BufferStride + currentCell.X;
                                            vX = lastX + 1 - fX;
                                            dy = vX * dyf - yx;

                                            if(lastCov >= 255)
                                            {
                                                for(; x < ox; x++)
                                                {
                                                    index = (int)(
                                                        (
                                                            vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))

                                                        )
                                                        * scale_k);
                                                    vX++;
                                                    dy += dyf;
                                                    // Once a pixel's scaled distance reaches the rim,
                                                    // its index passes 256. The wrapped ramp then
                                                    // continues through entries 256 to 511 before
                                                    // starting again at 0.
                                                    BufferData[x] = lineargrad[index & 511];
                                                }
                                            }
                                            else
                                            {
                                                opacityN = (byte)lastCov;
                                                for(; x < ox; x++)
                                                {
                                                    index = (int)(
                                                        (
                                                            vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                        )
                                                        * scale_k);
                                                    vX++;
                                                    dy += dyf;
                                                    clr = lineargrad[index & 511];
                                                    if(opacityN >= 254)
                                                    {
                                                        BufferData[x] = clr;
                                                    }
                                                    else
                                                    {
                                                        uint organgb = BufferData[x];

                                                        uint green = (organgb >> 8) & 255;
                                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                                        BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                            gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                                            gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                            gammaLutBlue[redBlue & 255]));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if(cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if(cov > 255)
                                            cov = 255;

                                        vX = currentCell.X - fX;
                                        dy = vX * dyf - yx;
                                        index = (int)(
                                            (
                                                vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                            )
                                            * scale_k);

                                        // The edge pixel wraps in the same way, so it matches the
                                        // gap that precedes it.
                                        clr = lineargrad[index & 511];
                                        if(cov > 255)
                                            cov = 255;
                                        opacityN = (byte)cov;

                                        ex = BufferStartOffset + y * BufferStride + currentCell.X;

                                        if(opacityN >= 254)
                                        {
                                            BufferData[ex] = clr;
                                        }
                                        else
                                        {
                                            uint organgb = BufferData[ex];

                                            uint green = (organgb >> 8) & 255;
                                            uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                            BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                                gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                gammaLutBlue[redBlue & 255]));
                                        }
                                    }
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while(currentCell != null);
                            }
                        }
                    }
                }
            }
            else
            {
                // Ellipse with per-colour ramp alpha combined with coverage, and a padded ramp.
                if (radial.Style == GradientStyle.Pad)
                {
                    for(int y = --startRowIndex; ++y <= endRowIndex; ) 
                    {
                        lastVal = lastCov = 0;
                        lastX = 0;

                        _dr = y - cY;
                        // The row's scaled vertical offset is computed exactly as in the loops
                        // that ignore ramp alpha.
                        dy = (_dr / radiusRatio) - dyf;
                        dxy = dy * dy;
                        yx = dy * dxf ;
                        yk = dy * dyf;

                        if(rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if(currentCell != null)
                            {
                                do 
                                {
                                    area = currentCell.Area;

                                    if(currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if(lastCov > 255)
                                            lastCov = 255;

                                        if(lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y * BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y * BufferStride + currentCell.X;
                                            vX = lastX + 1 - fX;
                                            dy = vX * dyf - yx;

                                            // As in the circular alpha branch, there is no copy
                                            // shortcut. Every gap pixel goes through the combined
                                            // opacity test.
                                            for(; x < ox; x++)
                                            {
                                                index = (int)(
                                                    (
                                                        vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                    )
                                                    * scale_k);
                                                vX++;
                                                dy += dyf;
                                                clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                                // The alpha byte is read from the ramp entry before
                                                // it is combined with coverage.
                                                opacityN = (byte)(clr >> 24);
                                                // Per-colour alpha times coverage, >> 8, becomes the
                                                // blend opacity. For example, 255 * 255 >> 8 gives
                                                // 254, which is written without blending.
                                                opacityN = (byte)(lastCov * opacityN >> 8);
                                                if(opacityN >= 254)
                                                {
                                                    BufferData[x] = clr;
                                                }
                                                else
                                                {
                                                    uint organgb = BufferData[x];

                                                    uint green = (organgb >> 8) & 255;
                                                    uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                                    BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                        gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                                        gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                        gammaLutBlue[redBlue & 255]));
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if(cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if(cov > 255)
                                            cov = 255;

                                        vX = currentCell.X - fX;
                                        dy = vX * dyf - yx;
                                        index = (int)(
                                            (
                                                vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                            )
                                            * scale_k);

                                        // This is the Pad clamp for the edge pixel. Indices 255
                                        // and above read entry 255.
                                        clr = lineargrad[index < 0 ? 0 : index > 254 ? 255 : index];
                                        opacityN = (byte)(clr >> 24);
                                        // For example, cov 64 with colour alpha 200 gives 64 * 200
                                        // >> 8 = 50 as the blend opacity.
                                        cov = cov * opacityN >> 8;
                                        opacityN = (byte)cov;

                                        ex = BufferStartOffset + y * BufferStride + currentCell.X;

                                        // With no opaque test, even opacity 254 is blended. For
                                        // example, green 0 over a destination green of 200 at 254
                                        // comes out as 1, not 0.
                                        uint organgb = BufferData[ex];

                                        uint green = (organgb >> 8) & 255;
                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                        BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                            gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                            gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                            gammaLutBlue[redBlue & 255]));
                                    }
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while(currentCell != null);
                            }
                        }
                    }
                }
                else
                {
                    // Ellipse with per-colour ramp alpha and a wrapped ramp index.
                    for(int y = --startRowIndex; ++y <= endRowIndex; ) 
                    {
                        lastVal = lastCov = 0;
                        lastX = 0;

                        _dr = y - cY;
                        // The same rescaled row offset is used for the wrapped alpha loop.
                        dy = (_dr / radiusRatio) - dyf;
                        dxy = dy * dy;
                        yx = dy * dxf ;
                        yk = dy * dyf;

                        if(rows[y] != null)
                        {
                            currentCell = rows[y].First;
                            if(currentCell != null)
                            {
                                do 
                                {
                                    area = currentCell.Area;

                                    if(currentCell.X > lastX + 1 && lastCov != 0)
                                    {
                                        lastCov = (lastCov ^ (lastCov >> 31)) - (lastCov >> 31);
                                        if(lastCov > 255)
                                            lastCov = 255;

                                        if(lastCov != 0)
                                        {
                                            int x = BufferStartOffset + y * BufferStride + lastX + 1;
                                            int ox = BufferStartOffset + y * BufferStride + currentCell.X;
                                            vX = lastX + 1 - fX;
                                            dy = vX * dyf - yx;

                                            for(; x < ox; x++)
                                            {
                                                index = (int)(
                                                    (
                                                        vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                                    )
                                                    * scale_k);
                                                vX++;
                                                dy += dyf;
                                                // The wrapped lookup for gap pixels. The colour's
                                                // alpha is applied on the next lines.
                                                clr = lineargrad[index & 511];
                                                opacityN = (byte)(clr >> 24);
                                                // For example, lastCov 100 with alpha 255 gives 99,
                                                // so even a fully opaque colour loses one step to
                                                // the >> 8.
                                                opacityN = (byte)(lastCov * opacityN >> 8);
                                                if(opacityN >= 254)
                                                {
                                                    BufferData[x] = clr;
                                                }
                                                else
                                                {
                                                    uint organgb = BufferData[x];

                                                    uint green = (organgb >> 8) & 255;
                                                    uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                                    BufferData[x] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                                        gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                                        gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                                        gammaLutBlue[redBlue & 255]));
                                                }
                                            }
                                        }
                                    }

                                    lastVal += currentCell.Coverage;
                                    cov = ((lastVal << 9) - area) >> 9;

                                    if(cov != 0)
                                    {
                                        cov = (cov ^ (cov >> 31)) - (cov >> 31);
                                        if(cov > 255)
                                            cov = 255;

                                        vX = currentCell.X - fX;
                                        dy = vX * dyf - yx;
                                        index = (int)(
                                            (
                                                vX * dxf + yk + Math.Sqrt(Math.Abs(radiusX2 * (vX * vX + dxy) - dy * dy))
                                            )
                                            * scale_k);

                                        clr = lineargrad[index & 511];
                                        opacityN = (byte)(clr >> 24);
                                        // This is the same combination for the edge pixel, with
                                        // cov already clamped to 255.
                                        cov = cov * opacityN >> 8;
                                        opacityN = (byte)cov;

                                        ex = BufferStartOffset + y * BufferStride + currentCell.X;

                                        uint organgb = BufferData[ex];

                                        uint green = (organgb >> 8) & 255;
                                        uint redBlue = ((((clr & 0xFF00FF) - (organgb & 0xFF00FF)) * opacityN) >> 8) + (organgb & 0xFF00FF);

                                        // The packed result has the same layout as the ramp
                                        // entries: alpha, red, green, blue from high byte to low.
                                        BufferData[ex] = (uint)((int)(AlphaCache[(((organgb >> 24) & 255) << 8) | opacityN] |
                                            gammaLutGreen[((((clr & 0xFF00) >> 8) - green) * opacityN >> 8) + green & 255] << 8 |
                                            gammaLutRed[(redBlue & 0xFF0000) >> 16] << 16 |
                                            gammaLutBlue[redBlue & 255]));
                                    }
                                    lastCov = lastVal;
                                    lastX = currentCell.X;
                                    currentCell = currentCell.Next;
                                } while(currentCell != null);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Picks a fill routine from the gradient's shape. Equal radii mean a circle, and a focus
        /// at the centre means no focal term is needed. Each call passes the paint's ScaledOpacity
        /// through.
        /// </summary>
        protected override void OnFillingEvenOdd(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex)
        {
            // A paint that is not a RadialGradient is reported through
            // NotMatchPaintTypeException.Publish, and nothing is drawn.
            if (!(paint.Paint is RadialGradient))
            {
                // The expected type is passed first and the paint's actual runtime type second.
                NotMatchPaintTypeException.Publish(typeof (RadialGradient), paint.Paint.GetType());
                return;
            }
            // The type test above ensures that this cast yields a RadialGradient.
            RadialGradient radial = paint.Paint as RadialGradient;

            // Exact equality selects the circular routines. Any difference between the radii takes
            // the elliptical path.
            if (radial.RadiusX == radial.RadiusY)
            {
                // Both focus coordinates must exactly match the centre to take the cheaper
                // non-focal routine.
                if (radial.FocusX == radial.CenterX && radial.FocusY == radial.CenterY)
                {
                    // Equal radii with the focus exactly at the centre. This call passes no gamma
                    // tables, whereas FillingRadialFocal and FillingEllipseFocal each take one
                    // table per channel.
                    FillingRadialEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
                }
                else
                {
                    // A circle with an off-centre focus. ScaledOpacity is passed as the opacity
                    // argument.
                    FillingRadialFocalEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
                }
            }
            else
            {
                if (radial.FocusX == radial.CenterX && radial.FocusY == radial.CenterY)
                {
                    // Different radii with the focus exactly at the centre take the elliptical
                    // even-odd routine.
                    FillingEllipseEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
                }
                else
                {
                    // Different radii with any focus offset, however small, take the focal
                    // elliptical even-odd routine.
                    FillingEllipseFocalEvenOdd(radial, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
                }
            }
        }
    }
    #endregion
}
