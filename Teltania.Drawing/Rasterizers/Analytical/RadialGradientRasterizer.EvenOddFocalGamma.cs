/*
 * Paints even-odd filled shapes with a focal radial gradient into the shared BufferData pixel
 * array, for circles and for axis-aligned ellipses, passing blended pixels through per-channel
 * gamma tables. Both methods walk the rows from startRowIndex to endRowIndex and follow each row's
 * linked list of coverage cells. The pixels between two cells are filled from the running
 * coverage, and each cell's own pixel adds its partial area. Every pixel's ramp index is computed
 * analytically from the focus, center and radius, then looked up in the GetLinearColors table,
 * either wrapped with a 511 mask or clamped to 0 to 255 for GradientStyle.Pad. Each method has
 * four near-identical loops chosen by Ramp.NoBlendingColor and Style, so any change to the
 * coverage or blending math has to be made in all eight.
 */
using System;

namespace Teltania.Drawing.Rasterizers.Analytical {

	public partial class RadialGradientRasterizer : GradientRasterizer {

		/// <summary>
		/// Renders rows of a circular focal gradient. It precomputes the focus offset and one
		/// factor k1 so that each index is (dot term + sqrt(discriminant)) * k1, then runs one of
		/// four loops. Results go only into BufferData at BufferStartOffset + row * BufferStride +
		/// x, so the row index also serves as the device y in the gradient math.
		/// </summary>
		private void FillingRadialFocalEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex,
																										byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue) {

			// Colors are already scaled by the brush opacity. The wrapping loops read entries up
			// to 511 and the Pad loops read entries up to 255, so the table must be at least that
			// long.
			uint[] linearColor	= radial.GetLinearColors(opacity);
			int cover, area, curBufferOffset, endOffset = 0; 
			int prevX = 0, accy = 0, colIndex = 0;
			byte currentOpacity = 0;

			double cx	= radial.CenterX, cy = radial.CenterY;
			double rx	= radial.RadiusX;
			// Ramp units per pixel of radius: with rx = 100 the scale is 2.56, so a distance of rx
			// maps to index 256.
			double scale = 256.0 / rx;

			CellData 	cell 		= null;
			uint			pixel		= 0;			

			double 	x0, cy2, k, k1, dcx, dcy, ty;
			double 	focalPointX		= radial.FocusX;
			double 	focalPointY		= radial.FocusY;

			// Vector from the center to the focus; both parts are zero when the focus sits on the
			// center.
			dcx					= radial.FocusX - cx;
			dcy 				= radial.FocusY - cy;
			// d = rx / (rx^2 - |focus offset|^2). It becomes infinite when the focus lies exactly
			// on the circle.
			double d		= rx / ((rx * rx) - (dcx * dcx + dcy * dcy));

			// A focus on the edge would make every index infinite, so both offset components are
			// pulled toward the center by GradientAdjustment and d is recomputed. The focal point
			// used for x0 and ty keeps its original position.
			if (double.IsInfinity(d)) {									
				if (dcx != 0.0) {
					if (dcx < 0.0)	dcx += GradientAdjustment;
					else			dcx -= GradientAdjustment;
				}
				if (dcy != 0.0) {
					if (dcy < 0.0)	dcy += GradientAdjustment;
					else			dcy -= GradientAdjustment;
				}
				d = rx / ((rx * rx) - (dcx * dcx + dcy * dcy));
			}

			// k1 = 256 / (rx^2 - |dc|^2). Example: rx = 100 with the focus on the center gives d =
			// 100 / 10000 = 0.01 and k1 = 2.56 * 0.01 = 0.0256.
			k1 			= scale * d;
			cy2			= 0;
			ty 			= 0;
			k				= 0;

			double rx2 = rx * rx;
			// ct holds the cross term x0 * dcy - dy * dcx, which the span loops update
			// incrementally.
			double ct = 0;

			// The branch is taken once per call rather than per pixel. NoBlendingColor true uses
			// only the coverage as opacity; false also multiplies by each ramp color's own alpha.
			if (radial.Ramp.NoBlendingColor) {

				// Don't use blending color conversion
				if (radial.Style != GradientStyle.Pad) {

					// Fill the lines using gradient function
					startRowIndex--;
					// Because startRowIndex was decremented first, this pre-increment visits every
					// row from the original startRowIndex to endRowIndex inclusive.
					while (++startRowIndex <= endRowIndex) {

						// Coverage and the previous cell position restart at zero for each row, so
						// nothing is filled before a row's first cell.
						accy = cover = prevX = 0;

						// Per-row values relative to the focus: dy = row - FocusY, cy2 = dy^2 and
						// k = dy * dcx. ty is then reused to hold dy * dcy for the dot term.
						ty		= startRowIndex - focalPointY;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						// Rows with no entry, or with no cells, are left untouched.
						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								// Walks the row's cells in list order; each cell carries X,
								// Coverage and Area for one pixel.
								do {
									area = cell.Area;
									// At least one pixel lies between the previous cell and this
									// one. Those pixels take the coverage accumulated up to the
									// previous cell, without any partial area.
									if (cell.X > prevX+1) {

										if (accy != 0) {

											// Branchless absolute value: for accy = -200, accy >>
											// 31 is -1, -200 ^ -1 = 199, and 199 - (-1) = 200.
											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											// Keeps the coverage modulo 512, so two full
											// overlapping layers (512) become 0 and the span
											// counts as outside; this is what makes the fill
											// even-odd.
											accy &= 511;

											// Values from 256 upward are mirrored back down
											// through ColorIndexDoubleScale, so coverage falls
											// again as a second layer builds up.
											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											// Folding can give zero even when the raw coverage was
											// not zero, so the test is repeated here.
											if (accy != 0) {

												// The span covers pixels from prevX + 1 up to, but
												// not including, cell.X in this row.
												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												// x0 is the first span pixel's x relative to the
												// focus, and ct is that pixel's cross term; both
												// advance by fixed steps per pixel.
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;
												
												// A value of 255 or more means full coverage, so
												// pixels are written without reading the
												// destination.
												if (accy >= 255) {

													// Full opacity
													while (curBufferOffset < endOffset) {
														// Focal gradient index. With the focus on the
														// center, rx = 100, x0 = 50 and dy = 0: sqrt(10000 *
														// 2500) = 5000, and 5000 * 0.0256 = 128, halfway
														// along the ramp. Math.Abs keeps the square root
														// argument non-negative, so Sqrt cannot return NaN.
														colIndex = (int)(((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct))))) * k1);
														++x0;
														// ct = x0 * dcy - k grows by dcy each time x0 grows
														// by one, so it is updated by addition rather than
														// recomputed.
														ct += dcy;
														// The 511 mask maps any index, negative ones
														// included, into 0 to 511, so indices beyond the
														// radius wrap back into the table instead of going
														// out of range.
														BufferData[curBufferOffset] = linearColor[colIndex & 511];
														curBufferOffset++;
													}

												} else {

													// Partial opacity
													currentOpacity	= (byte)accy;
													while (curBufferOffset < endOffset) {
														colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
														++x0;
														ct += dcy;
														pixel		= linearColor[colIndex & 511];

														// currentOpacity is the same for the whole span.
														// Values of 254 and above count as opaque and copy
														// the color directly.
														if (currentOpacity >= 254) {

															// Opaque, Can use pixel color directly
															BufferData[curBufferOffset] = pixel;

														} else {

															// Use blending with gammaLUT conversion
															uint cachedColorDest	= BufferData[curBufferOffset];
															// Green is blended separately as an int, because the
															// packed red/blue mask below leaves a gap where
															// green sits.
															int destG							= (int)((cachedColorDest >> 8) & 255);

															// Blends red and blue together in one uint. The
															// 0x00FF00FF mask places them eight bits apart, and
															// each lane becomes dest + (src - dest) * opacity >>
															// 8.
															uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
															
															// Rebuilds the pixel. Alpha comes from AlphaCache,
															// indexed by destination alpha * 256 + opacity.
															// Blended red, green and blue each pass through
															// their gamma table before being shifted back into
															// place.
															BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]		|
																									gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																									gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																									gammaLutBlue[(int)(redBlue & 255)]);
														}

														curBufferOffset++;
													}
												}
											}
										}
									}

									// Running coverage for the row. The pixel at cell.X also
									// subtracts the part of its area that is not covered, scaled
									// by 512.
									cover += cell.Coverage;
									// Arithmetic shifts keep the sign, so coverage from edges of
									// either direction stays signed until the absolute value is
									// taken below.
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										// Same index calculation as in the spans, but for the
										// single pixel at cell.X, so x0 and ct are computed
										// directly.
										x0 = cell.X - focalPointX;

										ct = x0 * dcy - k;
										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[colIndex & 511];

										// Caps the folded value so the byte cast cannot turn a
										// value above 255 into a small opacity.
										if (accy > 255) accy = 255;
										currentOpacity	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;

										if (currentOpacity >= 254) {

											// Full opacity
											BufferData[curBufferOffset] = pixel;

										} else {

											// Partial opacity
											uint cachedColorDest	= BufferData[curBufferOffset];
											int destG				= (int)((cachedColorDest >> 8) & 255);
											uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
											// Unpack, apply now gammaLUT (relative to Gradient Brush) and repack
											BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])		|
																							gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																							gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																							gammaLutBlue[(int)(redBlue & 255)]);
									
										}
									}
									// The span before the next cell uses the full running
									// coverage, without this cell's area term.
									accy = cover;
									// prevX records this cell's position so the next iteration can
									// detect a gap.
									prevX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				} else {

					// Clamped (GradientStyle.Pad) variant of the same loop. The ramp index is
					// clamped to the range 0 to 255 instead of being wrapped, so pixels beyond the
					// outer radius keep the last color.
					startRowIndex--;
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						ty		= startRowIndex - focalPointY;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;

												if (accy >= 255) {

													// Full opacity
													while (curBufferOffset < endOffset) {
														colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
														++x0;
														ct += dcy;
														// Example: an index of 300 reads entry 255 and an
														// index of -4 reads entry 0; indices from 0 to 254
														// pass through unchanged.
														pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];
														BufferData[curBufferOffset] = pixel;
														curBufferOffset++;
													}

												} else {

													// Parial Opacity
													currentOpacity	= (byte)accy;

													while (curBufferOffset < endOffset) {
														colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
														++x0;
														ct += dcy;
														pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];

														if (currentOpacity >= 254) {
															// Full Coverage
															BufferData[curBufferOffset]	= pixel;

														} else {

															// Blending with gammaLut conversion
															uint cachedColorDest	= BufferData[curBufferOffset];
															int destG				= (int)((cachedColorDest >> 8) & 255);
															uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

															BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])			|
																									gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																									gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																									gammaLutBlue[(int)(redBlue & 255)]);
														}

														curBufferOffset++;
													}
												}
											}
										}
									}

									cover += cell.Coverage;
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;
										ct = x0 * dcy - k;

										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										// The single cell pixel uses the same clamp as the spans.
										pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];

										if (accy > 255) accy = 255;
										currentOpacity 	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;

										if (currentOpacity >= 254) {
											// Full Coverage
											BufferData[curBufferOffset] = pixel;

										} else {
											// Partial Coverage

											uint cachedColorDest	= BufferData[curBufferOffset];
											int destG				= (int)((cachedColorDest >> 8) & 255);
											uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

											BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])		|
																							gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																							gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																							gammaLutBlue[(int)(redBlue & 255)]);
									
										}
									}

									accy = cover;
									prevX = cell.X;
									cell = cell.Next;

								} while (cell != null);
							}
						}
					}
				}

			} else {

				// Need color blending adjustments (per gradient)
				if (radial.Style != GradientStyle.Pad) {

					// Same traversal as the wrapping loop above, except that each pixel's opacity
					// is the coverage times the ramp color's own alpha. The opaque shortcut
					// therefore applies only where both are high.
					startRowIndex--;
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						ty		= startRowIndex - focalPointY;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;

												while (curBufferOffset < endOffset) {
													colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
													++x0;
													ct += dcy;
													pixel = linearColor[colIndex & 511];
													// The top byte of the ramp color is its alpha.
													currentOpacity = (byte)(pixel >> 24);

													// Scales coverage by the color's alpha. For example,
													// accy 255 with alpha 128 gives 255 * 128 >> 8 =
													// 127, which is then blended.
													currentOpacity = (byte)(accy * currentOpacity >> 8);
													if (currentOpacity >= 254) {
														// Full Coverage
														BufferData[curBufferOffset]	= pixel;
													} else {

														uint cachedColorDest	= BufferData[curBufferOffset];
														int destG				= (int)((cachedColorDest >> 8) & 255);
														uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
														
														BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])		|
																								gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																								gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																								gammaLutBlue[(int)(redBlue & 255)]);
									
													}
													curBufferOffset++;
												}
											}
										}
									}

									cover += cell.Coverage;
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;
										ct = x0 * dcy - k;

										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[colIndex & 511];
										currentOpacity 	= (byte)(pixel >> 24);
										// Combines the cell pixel's folded coverage with the
										// color's alpha in the same way as the spans.
										accy = accy * currentOpacity >> 8;
										
										currentOpacity	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										// Here the single cell pixel is always blended, even when
										// the combined opacity is full.
										uint cachedColorDest = BufferData[curBufferOffset];
										int destG				= (int)((cachedColorDest >> 8) & 255);
										uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

										BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])		|
																								gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																								gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																								gammaLutBlue[(int)(redBlue & 255)]);
									
									}
									accy = cover;
									prevX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				} else {

					// Pad version of the alpha-weighted loop: the clamped index of the Pad loops
					// combined with coverage-times-alpha opacity.
					startRowIndex--;
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						ty		= startRowIndex - focalPointY;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;

												while (curBufferOffset < endOffset) {
													colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
													++x0;

													
													ct += dcy;
													// Clamped lookup as in the earlier Pad loop; the
													// color's alpha then scales the span coverage.
													pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];
													currentOpacity 	= (byte)(pixel >> 24);
													currentOpacity	= (byte)(accy * currentOpacity >> 8);
													if (currentOpacity >= 254) {
														// Full Coverage
														BufferData[curBufferOffset]	= pixel;
													} else {
														uint cachedColorDest	= BufferData[curBufferOffset];
														int destG				= (int)((cachedColorDest >> 8) & 255);
														uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
														
														BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])		|
																								gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																								gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16			|
																								gammaLutBlue[(int)(redBlue & 255)]);
									
													}
													curBufferOffset++;
												}
											}
										}
									}

									cover += cell.Coverage;
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;
										ct = x0 * dcy - k;

										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];
										currentOpacity 	= (byte)(pixel >> 24);
										accy = accy * currentOpacity >> 8;

										currentOpacity	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										uint cachedColorDest	= BufferData[curBufferOffset];
										int destG				= (int)((cachedColorDest >> 8) & 255);
										uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
										
										BufferData[curBufferOffset]	= (uint)((int)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity])		|
																							gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																							gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																							gammaLutBlue[(int)(redBlue & 255)]);
									
									}
									// Carries the running coverage to the next gap, as in the
									// other three loops.
									accy = cover;
									prevX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Ellipse version of the focal fill. Y distances are divided by RadiusY / RadiusX, turning
		/// the ellipse into a circle of radius RadiusX, and the same circle formula is then
		/// evaluated. X is left unscaled.
		/// </summary>
		private void FillingEllipseFocalEvenOdd(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex, 
																										byte[] gammaLutRed, byte[] gammaLutGreen, byte[] gammaLutBlue) {

			uint[] linearColor	= radial.GetLinearColors(opacity);
			int cover, area, curBufferOffset, endOffset = 0; 
			int prevX = 0, accy = 0, colIndex = 0;
			byte currentOpacity = 0;

			double cx	= radial.CenterX, cy = radial.CenterY;
			double rx	= radial.RadiusX, ry = radial.RadiusY;
			// ratioXY converts y between ellipse space and circle space. With rx = 100 and ry = 50
			// it is 0.5, so a y distance of 25 becomes 50.
			double ratioXY = ry / rx;
			double scale = 256.0 / rx;

			CellData 	cell 		= null;
			uint		pixel		= 0;			

			double 	x0, cy2, k, k1, dcx, dcy, ty;
			double 	focalPointX		= radial.FocusX;
			double 	focalPointY		= radial.FocusY;

			dcx				= radial.FocusX - cx;
			dcy 			= radial.FocusY - cy;

			// Compensate for unit scale Y during calculations
			dcy /=			ratioXY;

			// This d is computed from the scaled offset, so the focus-on-edge test happens in
			// circle space.
			double d		= rx / ((rx * rx) - (dcx * dcx + dcy * dcy));
			
			// Same nudge as in the circle method, applied to the scaled dcy.
			if (double.IsInfinity(d)) {									
				if (dcx != 0.0) {
					if (dcx < 0.0)	dcx += GradientAdjustment;
					else			dcx -= GradientAdjustment;
				}
				if (dcy != 0.0) {
					if (dcy < 0.0)	dcy += GradientAdjustment;
					else			dcy -= GradientAdjustment;
				}
				d = rx / ((rx * rx) - (dcx * dcx + dcy * dcy));
			}

			// k1 has the same form, 256 / (rx^2 - |dc|^2), using the scaled offsets.
			k1 			= scale * d;
			cy2			= 0;
			ty 			= 0;
			k				= 0;

			double rx2 = rx * rx;
			double ct = 0;

			if (radial.Ramp.NoBlendingColor) {

				// Don't use blending color conversion
				if (radial.Style != GradientStyle.Pad) {

					// Fill the lines using gradient function
					startRowIndex--;
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						// Row distance from the focus in circle space. (row - cy) / ratioXY is the
						// scaled offset from the center, and subtracting the scaled dcy moves it
						// to the focus. Example: cy = 0, ratioXY = 0.5 and dcy = 0 give ty = 50
						// for row 25.
						ty		= ((startRowIndex - cy) / ratioXY) - dcy;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;
												
												if (accy >= 255) {

													// Full opacity
													while (curBufferOffset < endOffset) {
														// Same index formula as the circle method, now with
														// the y terms already in circle space.
														colIndex = (int)(((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct))))) * k1);
														x0++;
														ct += dcy;														
														// Writes and advances the offset in one step, where
														// the other span loops use a separate increment.
														BufferData[curBufferOffset++]		= linearColor[colIndex & 511];
													}

												} else {

													// Partial opacity
													currentOpacity	= (byte)accy;
													while (curBufferOffset < endOffset) {
														colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
														x0++;
														ct += dcy;
														pixel		= linearColor[colIndex & 511];

														if (currentOpacity >= 254) {

															// Opaque, Can use pixel color directly
															BufferData[curBufferOffset]	= pixel;

														} else {

															// Use blending with gammaLUT conversion
															uint cachedColorDest	= BufferData[curBufferOffset];
															int destG				= (int)((cachedColorDest >> 8) & 255);
															uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
															
															BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]		|
																									gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																									gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																									gammaLutBlue[(int)(redBlue & 255)]);
														}

														curBufferOffset++;
													}
												}
											}
										}
									}

									cover += cell.Coverage;
									// Coverage is accumulated exactly as for circles; the ellipse
									// scaling affects only the color index.
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;

										ct = x0 * dcy - k;
										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[colIndex & 511];

										if (accy > 255) accy = 255;
										currentOpacity	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;

										if (currentOpacity >= 254) {

											// Full opacity
											BufferData[curBufferOffset] = pixel;

										} else {

											// Partial opacity
											uint cachedColorDest	= BufferData[curBufferOffset];
											int destG				= (int)((cachedColorDest >> 8) & 255);
											uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
											// Unpack, apply now gammaLUT (relative to Gradient Brush) and repack
											BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]		|
																							gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																							gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																							gammaLutBlue[(int)(redBlue & 255)]);
									
										}
									}
									accy = cover;
									prevX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				} else {

					startRowIndex--;
					// Pad variant for ellipses, mirroring the clamped circle loop.
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						ty		= ((startRowIndex - cy) / ratioXY) - dcy;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;

												if (accy >= 255) {

													// Full opacity
													while (curBufferOffset < endOffset) {
														colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
														x0++;
														ct += dcy;		
														// Clamps the index to 0 to 255, as in the circle Pad
														// loop, before writing.
														BufferData[curBufferOffset++]	= linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];
													}

												} else {

													// Parial Opacity
													currentOpacity		= (byte)accy;

													while (curBufferOffset < endOffset) {
														colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
														x0++;
														ct += dcy;	
														pixel				= linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];

														if (currentOpacity >= 254) {
															// Full Coverage
															BufferData[curBufferOffset]	= pixel;

														} else {

															// Blending with gammaLut conversion
															uint cachedColorDest	= BufferData[curBufferOffset];
															int destG				= (int)((cachedColorDest >> 8) & 255);
															uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

															BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]			|
																									gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																									gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																									gammaLutBlue[(int)(redBlue & 255)]);
														}

														curBufferOffset++;
													}
												}
											}
										}
									}

									cover += cell.Coverage;
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;
										ct = x0 * dcy - k;

										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];

										if (accy > 255) accy = 255;
										currentOpacity 	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;

										if (currentOpacity >= 254) {
											// Full Coverage
											BufferData[curBufferOffset] = pixel;
										} else {
											// Partial Coverage

											uint cachedColorDest	= BufferData[curBufferOffset];
											int destG				= (int)((cachedColorDest >> 8) & 255);
											uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

											BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]		|
																							gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																							gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																							gammaLutBlue[(int)(redBlue & 255)]);
									
										}
									}

									accy = cover;
									prevX = cell.X;
									cell = cell.Next;

								} while (cell != null);
							}
						}
					}
				}

			} else {

				// Need color blending adjustments (per gradient)
				if (radial.Style != GradientStyle.Pad) {

					// Alpha-weighted wrapping loop for ellipses; each pixel's opacity is coverage
					// times the ramp color's alpha.
					startRowIndex--;
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						ty		= ((startRowIndex - cy) / ratioXY) - dcy;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;

												while (curBufferOffset < endOffset) {
													colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
													x0++;
													ct += dcy;
													pixel = linearColor[colIndex & 511];
													currentOpacity = (byte)(pixel >> 24);

													// Example: coverage 128 and color alpha 255 give 128
													// * 255 >> 8 = 127.
													currentOpacity = (byte)(accy * currentOpacity >> 8);
													if (currentOpacity >= 254) {
														// Full Coverage
														BufferData[curBufferOffset]	= pixel;
													} else {

														uint cachedColorDest	= BufferData[curBufferOffset];
														int destG				= (int)((cachedColorDest >> 8) & 255);
														uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

														BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]		|
																								gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																								gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																								gammaLutBlue[(int)(redBlue & 255)]);
									
													}
													curBufferOffset++;
												}
											}
										}
									}

									cover += cell.Coverage;
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;
										ct = x0 * dcy - k;

										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[colIndex & 511];
										currentOpacity 	= (byte)(pixel >> 24);
										// Combined opacity for the cell pixel; the write that
										// follows always blends through the gamma tables.
										accy = ((accy * currentOpacity)) >> 8;
										
										currentOpacity	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										uint cachedColorDest = BufferData[curBufferOffset];
										int destG				= (int)((cachedColorDest >> 8) & 255);
										uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));

										BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]		|
																								gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																								gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																								gammaLutBlue[(int)(redBlue & 255)]);
									
									}
									accy = cover;
									prevX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				} else {

					// Alpha-weighted Pad loop for ellipses, the last of the four variants.
					startRowIndex--;
					while (++startRowIndex <= endRowIndex) {

						accy = cover = prevX = 0;

						ty		= ((startRowIndex - cy) / ratioXY) - dcy;
						cy2		= ty * ty;
						k		= ty * dcx;
						ty		*= dcy;

						if (rows[startRowIndex] != null) {
							cell = rows[startRowIndex].First;

							if (cell != null) {

								do {
									area = cell.Area;
									if (cell.X > prevX+1) {

										if (accy != 0) {

											accy = ((accy ^ (accy >> 31)) - (accy >> 31));
											accy &= 511;

											if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

											if (accy != 0) {

												curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + prevX + 1;
												endOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												x0 = (prevX + 1) - focalPointX;
												ct = x0 * dcy - k;

												while (curBufferOffset < endOffset) {
													colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
													x0++;

													
													ct += dcy;
													// Clamped lookup; the color's alpha then scales the
													// coverage for this pixel.
													pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];
													currentOpacity 	= (byte)(pixel >> 24);
													currentOpacity	= (byte)(accy * currentOpacity >> 8);
													if (currentOpacity >= 254) {
														// Full Coverage
														BufferData[curBufferOffset]	= pixel;
													} else {
														uint cachedColorDest	= BufferData[curBufferOffset];
														int destG				= (int)((cachedColorDest >> 8) & 255);
														uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
														
														BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]			|
																								gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																								gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																								gammaLutBlue[(int)(redBlue & 255)]);
									
													}
													curBufferOffset++;
												}
											}
										}
									}

									cover += cell.Coverage;
									accy = ((cover << 9) - area) >> 9;

									if (accy != 0) {
										accy = ((accy ^ (accy >> 31)) - (accy >> 31));
										accy &= 511;

										if (accy >= 256) accy = ColorIndexDoubleScale - accy - 1;

										x0 = cell.X - focalPointX;
										ct = x0 * dcy - k;

										colIndex = (int)((x0 * dcx + ty + Math.Sqrt(Math.Abs(rx2 * (x0 * x0 + cy2) - (ct * ct)))) * k1);
										pixel = linearColor[(colIndex < 0) ? 0 : (colIndex > 254) ? 255 : colIndex];
										currentOpacity 	= (byte)(pixel >> 24);
										// Same alpha weighting for the single cell pixel before it
										// is blended.
										accy = ((accy * currentOpacity)) >> 8;

										currentOpacity	= (byte)accy;
										curBufferOffset = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										uint cachedColorDest	= BufferData[curBufferOffset];
										int destG				= (int)((cachedColorDest >> 8) & 255);
										uint redBlue			= ((((pixel & 0x00FF00FF) - (cachedColorDest & 0x00FF00FF)) * currentOpacity >> 8) + (cachedColorDest & 0x00FF00FF));
										
										// Repacks AlphaCache alpha with the gamma-corrected
										// channels, as every blend in this file does.
										BufferData[curBufferOffset]	= (uint)(AlphaCache[((cachedColorDest >> 24 & 255) << 8) + currentOpacity]			|
																							gammaLutGreen[(((((int)((pixel & 0xFF00) >> 8)) - destG) * currentOpacity >> 8) + destG) & 255]	<< 8	|
																							gammaLutRed[((int)(redBlue & 0xFF0000) >> 16)]	<< 16					|
																							gammaLutBlue[(int)(redBlue & 255)]);
									
									}
									// Keeps the running coverage for the next gap and moves on to
									// the row's next cell.
									accy = cover;
									prevX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
			}
		}
	}
}
