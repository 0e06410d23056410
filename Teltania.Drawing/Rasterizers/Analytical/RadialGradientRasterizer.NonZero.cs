/*
 * Fills the covered cells of a range of scanline rows with a radial gradient under the non-zero
 * winding rule, writing packed 32-bit pixels into the inherited BufferData. OnFillingNonZero
 * checks that the paint is a RadialGradient and picks one of four fill routines by whether the
 * radii are equal and whether the focus sits on the centre. Each routine fetches a colour table
 * from GetLinearColors and visits the rows from startRowIndex to endRowIndex inclusive. In each
 * row it follows the linked list of cells, accumulating winding coverage so that it can paint both
 * each cell's own pixel and the gap of pixels before the next cell. A pixel's table index comes
 * from its scaled distance to the centre, wrapped for Repeat and Reflect and clamped for Pad, and
 * partial coverage is blended with the pixel already in the buffer.
 */
using System;
using Teltania.Utils;

namespace Teltania.Drawing.Rasterizers.Analytical
{
	public partial class RadialGradientRasterizer : GradientRasterizer
	{
		//=================FIELDS==================


		public const double GradientAdjustment = 0.1;


		//================METHODS==================

		public RadialGradientRasterizer() {}

		/// <summary>
		/// Dispatches on the gradient's shape. Equal RadiusX and RadiusY go to the circular
		/// routines and unequal ones to the elliptical routines; within each pair, a focus exactly
		/// on the centre selects the unfocused routine. In FillingRadial and FillingEllipse the
		/// opacity reaches the pixels only through the colour table built by GetLinearColors.
		/// </summary>
		protected override void OnFillingNonZero(PaintMaterial paint, RowData[] rows, int startRowIndex, int endRowIndex)
		{
			// A paint of any other type is passed to NotMatchPaintTypeException.Publish with the
			// expected and actual types, and this method fills nothing itself.
			if (!(paint.Paint is RadialGradient))
			{
				NotMatchPaintTypeException.Publish(typeof(RadialGradient), paint.Paint.GetType());
			}
			else
			{
				var gradient = paint.Paint as RadialGradient;
				// Both tests use exact double equality, so radii such as 10 and 10.000001 take the
				// elliptical path.
				if (gradient.RadiusX == gradient.RadiusY)
				{
					if (gradient.FocusX == gradient.CenterX && gradient.FocusY == gradient.CenterY)
					{
						FillingRadial(gradient, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
					}
					else
					{
						FillingRadialFocal(gradient, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
					}
				}
				else
				{
					if (gradient.FocusX == gradient.CenterX && gradient.FocusY == gradient.CenterY)
					{
						FillingEllipse(gradient, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
					}
					else
					{
						FillingEllipseFocal(gradient, paint.ScaledOpacity, rows, startRowIndex, endRowIndex);
					}
				}
			}
		}

		//Special filling to Radial gradient
		private void FillingRadial(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex)
		{
			// Circular gradient with its focus on the centre. The table index is the Euclidean
			// distance from (CenterX, CenterY), scaled so that RadiusX maps to 256. The four
			// branches below differ only in how that index is bounded (wrapped or clamped) and in
			// whether the table colour's alpha takes part in blending.
			var lut = radial.GetLinearColors(opacity);
			int lastX = 0;
			int lastCover = 0;
			int currentCover = 0;
			int cellCover = 0;
			int area;
			int pointer;
			int end;
			// 1 << lutRaw is 256, the index reached at the radius; 2 << lutRaw is 512, the wrap
			// period used by the Repeat and Reflect branches.
			const int lutRaw = 8;
			uint temp = 0;
			double centerX = radial.CenterX;
			double centerY = radial.CenterY;
			double radiusX = radial.RadiusX;
			double yy = 0;
			int distance = 0;
			// Converts pixel distance to table units. With RadiusX 100 this is 2.56, so a pixel 60
			// pixels from the centre gets index (int)153.6 = 153.
			double multiplier = (1 << lutRaw) / radiusX;
			byte tempAlpha = 0;
			int smoothX = 0;
			uint temp2 = 0;
			// When the ramp reports NoBlendingColor, the table colour's own alpha byte is never
			// read. Coverage alone sets the blend weight, and fully covered gap pixels take the
			// table colour unchanged.
			if (radial.Ramp.NoBlendingColor)
			{
				// Repeat and Reflect share this code path, so any difference between them has to
				// be carried by the table from GetLinearColors.
				if (radial.Style != GradientStyle.Pad)
				{
					//Repeat or Reflect - No Blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						// Coverage state and the last visited x are reset for each row, because
						// winding accumulates from left to right within a single row.
						lastX = lastCover = currentCover = 0;
						// The vertical term of the squared distance is constant along the row, so
						// it is computed once. Pixel coordinates are the integer row and column
						// indices, with no half-pixel offset.
						yy = (startRowIndex - centerY) * (startRowIndex - centerY);
						if (rows[startRowIndex] != null)
						{
							// Cells are taken in list order from First via Next. The gap logic
							// needs increasing X, so that lastX + 1 through cell.X - 1 is a real
							// run of pixels.
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									// A gap exists only when at least one pixel lies strictly
									// between the previous cell and this one. Those pixels have no
									// cell of their own and are painted with the coverage left
									// after the previous cell. At the first cell lastCover is 0,
									// so nothing to its left is painted.
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											// Non-zero rule: the sign of the accumulated winding
											// is dropped and the magnitude saturates at 255, so
											// windings of -300 and +300 both give full coverage.
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												// pointer and end address columns lastX + 1 and
												// cell.X of this row in BufferData. end is
												// exclusive, so the cell's own pixel is left for the
												// step after the gap.
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												// For a fully covered gap, the table colour
												// overwrites each pixel without reading the
												// destination.
												if (lastCover >= 255)
												{
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
														
														// Masking with 511 wraps the index every 512 units,
														// which is every two radii. With RadiusX 100, a
														// pixel 150 away gives 384, and one 250 away gives
														// 640 & 511 = 128.
														BufferData[pointer] = lut[distance & ((2 << lutRaw) - 1)];
														
														pointer++;
														smoothX++;
													}
												}
												else
												{
													tempAlpha = (byte)lastCover;
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
														
														temp = lut[distance & ((2 << lutRaw) - 1)];
														
														tempAlpha = (byte)lastCover;

														// Coverage 254 is treated as opaque and written
														// directly; any lower value goes through the blend
														// below.
														if (tempAlpha >= 254)
														{
															BufferData[pointer] = temp;
														}
														else
														{
															// Green and the packed red/blue pair each move from
															// the destination toward the table colour by
															// tempAlpha/256, with red and blue sharing one
															// multiply in the 0x00ff00ff lanes. The alpha bits
															// come from AlphaCache, indexed by destination alpha
															// * 256 + tempAlpha.
															temp2 = BufferData[pointer];
															var _rb = temp2 & 0xff00ff;
															var _g = (temp2 >> 8) & 0xff;

															BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
															((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
															(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
														}
														pointer++;
														smoothX++;
													}
												}
											}
										}
									}
									// currentCover is the running winding sum up to and including
									// this cell. The cell's own pixel then subtracts the cell's
									// partial area.
									currentCover += cell.Coverage;
									// Because + binds tighter than <<, both shifts are by 9,
									// giving cellCover = (currentCover * 512 - area) >> 9. For
									// example, currentCover 200 and area 51200 give (102400 -
									// 51200) >> 9 = 100, half of the full 200.
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									// A zero result leaves the cell's pixel untouched.
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
										
										temp = lut[distance & ((2 << lutRaw) - 1)];

										if (cellCover > 255)
											cellCover = 255;
										tempAlpha = (byte)cellCover;

										// The cell's own pixel always goes through the blend
										// formula, even at coverage 255, rather than the direct
										// write used for gap pixels.
										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									// The raw signed sum is kept for the next gap; the absolute
									// value and the clamp are applied only when that gap is
									// painted.
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
				else
				{
					//Normal - No Blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						// Pad uses the same per-row walk as the Repeat/Reflect branch above; only
						// the table index is clamped instead of wrapped.
						lastX = lastCover = currentCover = 0;
						yy = (startRowIndex - centerY) * (startRowIndex - centerY);
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												if (lastCover >= 255)
												{
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
														// Clamp for Pad: indices 255 and above all read
														// entry 255. With RadiusX 100, every pixel from
														// about 99.6 pixels outward gets the end colour.
														BufferData[pointer] = lut[distance > (1 << lutRaw) - 2 ? (1 << lutRaw) - 1 : distance];
														pointer++;
														smoothX++;
													}
												}
												else
												{
													tempAlpha = (byte)lastCover;
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
														// For partial gap coverage in Pad mode, the same
														// clamp applies, and then the 254 threshold chooses
														// between a direct write and a blend.
														temp = lut[distance > (1 << lutRaw) - 2 ? (1 << lutRaw) - 1 : distance];
														tempAlpha = (byte)lastCover;

														if (tempAlpha >= 254)
														{
															BufferData[pointer] = temp;
														}
														else
														{
															temp2 = BufferData[pointer];
															var _rb = temp2 & 0xff00ff;
															var _g = (temp2 >> 8) & 0xff;

															BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
															((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
															(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
														}
														pointer++;
														smoothX++;
													}
												}
											}
										}
									}
									currentCover += cell.Coverage;
									// Same 9-bit shift as the other branches; the cell pixel's
									// colour again comes from the clamped index.
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
										temp = lut[distance > (1 << lutRaw) - 2 ? (1 << lutRaw) - 1 : distance];
										if (cellCover > 255)
											cellCover = 255;
										tempAlpha = (byte)cellCover;

										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
			}
			else
			{
				// With blending, the table colour's alpha byte is scaled by coverage, so
				// translucent ramp colours blend even in fully covered gaps, and there is no
				// separate full-coverage fast path.
				if (radial.Style != GradientStyle.Pad)
				{
					//Repeat or Reflect - Have bleding
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						lastX = lastCover = currentCover = 0;
						yy = (startRowIndex - centerY) * (startRowIndex - centerY);
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												while (pointer < end)
												{
													distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
													temp = lut[distance & ((2 << lutRaw) - 1)];

													tempAlpha = (byte)(temp >> 24);
													// Weight = coverage * colour alpha >> 8. Full
													// coverage with an opaque colour gives 255 * 255 >>
													// 8 = 254, which is why the direct-write test below
													// accepts 254. Colour alpha 200 under coverage 128
													// gives 100.
													tempAlpha = (byte)(lastCover * tempAlpha >> 8);

													if (tempAlpha >= 254)
													{
														BufferData[pointer] = temp;
													}
													else
													{
														temp2 = BufferData[pointer];
														var _rb = temp2 & 0xff00ff;
														var _g = (temp2 >> 8) & 0xff;

														BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
														((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
														(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
													}

													pointer++;
													smoothX++;
												}
											}
										}
									}
									currentCover += cell.Coverage;
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										
										smoothX = cell.X;
										distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
										
										temp = lut[distance & ((2 << lutRaw) - 1)];
										
										tempAlpha = (byte)(temp >> 24);
										// The cell pixel uses the same product of its own coverage
										// and the colour's alpha, and always blends.
										tempAlpha = (byte)(cellCover * tempAlpha >> 8);

										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
				else
				{
					//Normal - Have Blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						// Pad with blending combines the clamped index of the Pad branch with the
						// alpha weighting of the blending Repeat/Reflect branch.
						lastX = lastCover = currentCover = 0;
						yy = (startRowIndex - centerY) * (startRowIndex - centerY);
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												while (pointer < end)
												{
													distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);
													// Indices above 254 read entry 255, so pixels beyond
													// the radius take the end colour at that colour's
													// own alpha.
													temp = lut[distance > ((1 << lutRaw) - 2) ? (1 << lutRaw) - 1 : distance];
													tempAlpha = (byte)(temp >> 24);
													tempAlpha = (byte)(lastCover * tempAlpha >> 8);

													if (tempAlpha >= 254)
													{
														BufferData[pointer] = temp;
													}
													else
													{
														temp2 = BufferData[pointer];
														var _rb = temp2 & 0xff00ff;
														var _g = (temp2 >> 8) & 0xff;

														BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
														((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
														(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
													}

													pointer++;
													smoothX++;
												}
											}
										}
									}
									currentCover += cell.Coverage;
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt(yy + (smoothX - centerX) * (smoothX - centerX)) * multiplier);

										temp = lut[distance > ((1 << lutRaw) - 2) ? (1 << lutRaw) - 1 : distance];
										
										tempAlpha = (byte)(temp >> 24);
										// A colour alpha of 0 makes the weight 0, so the blend
										// leaves green, red and blue unchanged and only the
										// AlphaCache entry for weight 0 is applied.
										tempAlpha = (byte)(cellCover * tempAlpha >> 8);

										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
			}
		}

		//Special filling to Ellipse gradient
		private void FillingEllipse(RadialGradient radial, uint opacity, RowData[] rows, int startRowIndex, int endRowIndex)
		{
			// Elliptical gradient with its focus on the centre. Each pixel's distance is measured
			// in units of the radii, sqrt(dx²/RadiusX² + dy²/RadiusY²), so the ellipse boundary is
			// 1.0, and this is scaled by 256 to get a table index. Apart from this distance, the
			// four branches mirror those of FillingRadial.
			var lut = radial.GetLinearColors(opacity);
			int lastX = 0;
			int lastCover = 0;
			int currentCover = 0;
			int cellCover = 0;
			int area;
			int pointer;
			int end;
			// colors is the 512-unit wrap period; colors >> 1, which is 256, is the index at the
			// ellipse boundary and the bound of the Pad clamp.
			const int colors = 512;
			uint temp = 0;
			double centerX = radial.CenterX;
			double centerY = radial.CenterY;
			double radiusX = radial.RadiusX;
			double yy = 0;
			double radiusY = radial.RadiusY;
			// Reciprocal squared radii are computed once, so each pixel needs only multiplies.
			double yScale = 1 / (radiusY * radiusY);
			double xScale = 1 / (radiusX * radiusX);
			int distance = 0;
			byte tempAlpha = 0;
			int smoothX = 0;
			uint temp2 = 0;
			if (radial.Ramp.NoBlendingColor)
			{
				if (radial.Style != GradientStyle.Pad)
				{
					//Repeat or Reflect - No blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						lastX = lastCover = currentCover = 0;
						// The row term of the normalized distance, dy² / RadiusY², is constant
						// along the row.
						yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												if (lastCover >= 255)
												{
													while (pointer < end)
													{
														// With RadiusX 100, RadiusY 50 and the centre at the
														// origin, pixel (50, 25) gives sqrt(0.25 + 0.25) *
														// 256 = 181.02, so index 181; pixel (0, 25) gives
														// 0.5 * 256 = 128.
														distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
														// The index wraps every 512 units, which is every
														// two boundary distances, so the table must hold at
														// least 512 entries.
														BufferData[pointer] = lut[distance & (colors - 1)];
														pointer++;
														smoothX++;
													}
												}
												else
												{
													tempAlpha = (byte)lastCover;
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));										
														temp = lut[distance & (colors - 1)];
														tempAlpha = (byte)lastCover;

														// Coverage 254 counts as opaque and is written
														// directly.
														if (tempAlpha >= 254)
														{
															BufferData[pointer] = temp;
														}
														else
														{
															temp2 = BufferData[pointer];
															var _rb = temp2 & 0xff00ff;
															var _g = (temp2 >> 8) & 0xff;

															BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
															((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
															(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
														}

														pointer++;
														smoothX++;
													}
												}
											}
										}
									}
									currentCover += cell.Coverage;
									// Cell coverage uses the same 9-bit shift: (currentCover * 512
									// - area) >> 9.
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
										// The cell pixel reads the wrapped index and blends by
										// coverage alone.
										temp = lut[distance & (colors - 1)];
										if (cellCover > 255)
											cellCover = 255;
										tempAlpha = (byte)cellCover;


										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									// The signed sum is carried to the next gap of this row.
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
				else
				{
					//Normal - No blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						// Ellipse with Pad and no blending: the same walk, with the index clamped
						// rather than wrapped.
						lastX = lastCover = currentCover = 0;
						yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												if (lastCover >= 255)
												{
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
														// Pad clamp: any index above 254 reads entry 255, so
														// every pixel on or outside the ellipse boundary
														// (index 256 and up) shows the end colour.
														BufferData[pointer] = lut[distance > ((colors >> 1) - 2) ? (colors >> 1) - 1 : distance];
														pointer++;
														smoothX++;
													}
												}
												else
												{
													// For partial gap coverage, the colour is weighted
													// by coverage only, and coverage 254 is written
													// directly.
													while (pointer < end)
													{
														distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
														temp = lut[distance > ((colors >> 1) - 2) ? (colors >> 1) - 1 : distance];
														tempAlpha = (byte)lastCover;

														if (tempAlpha >= 254)
														{
															BufferData[pointer] = temp;
														}
														else
														{
															temp2 = BufferData[pointer];
															var _rb = temp2 & 0xff00ff;
															var _g = (temp2 >> 8) & 0xff;

															BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
															((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
															(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
														}
														pointer++;
														smoothX++;
													}
												}
											}
										}
									}
									currentCover += cell.Coverage;
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
										// The cell pixel uses the same clamp and then always
										// blends.
										temp = lut[distance > ((colors >> 1) - 2) ? (colors >> 1) - 1 : distance];

										if (cellCover > 255)
											cellCover = 255;
										tempAlpha = (byte)cellCover;

										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
			}
			else
			{
				// Ellipse with blending: coverage times the table colour's alpha sets every
				// weight.
				if (radial.Style != GradientStyle.Pad)
				{
					//Repeat or Reflect - Have blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						lastX = lastCover = currentCover = 0;
						yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												while (pointer < end)
												{
													distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
													temp = lut[distance & (colors - 1)];
													tempAlpha = (byte)(temp >> 24);
													// For example, coverage 255 with colour alpha 128
													// gives 127 and a blend, while an opaque colour
													// under full coverage gives 254 and a direct write.
													tempAlpha = (byte)(lastCover * tempAlpha >> 8);

													if (tempAlpha >= 254)
													{
														BufferData[pointer] = temp;
													}
													else
													{
														temp2 = BufferData[pointer];
														var _rb = temp2 & 0xff00ff;
														var _g = (temp2 >> 8) & 0xff;

														BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
														((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
														(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
													}

													pointer++;
													smoothX++;
												}
											}
										}
									}
									currentCover += cell.Coverage;
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
										temp = lut[distance & (colors - 1)];
										tempAlpha = (byte)(temp >> 24);
										// The cell pixel's weight combines its own partial
										// coverage with the colour alpha before the blend.
										tempAlpha = (byte)(cellCover * tempAlpha >> 8);

										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									lastCover = currentCover;
									lastX = cell.X;
									cell = cell.Next;
								} while (cell != null);
							}
						}
					}
				}
				else
				{
					//Normal - Have blending
					for (--startRowIndex; ++startRowIndex <= endRowIndex; )
					{
						// Ellipse with Pad and blending: clamped index plus alpha-weighted
						// coverage.
						lastX = lastCover = currentCover = 0;
						yy = (startRowIndex - centerY) * (startRowIndex - centerY) * yScale;
						if (rows[startRowIndex] != null)
						{
							CellData cell = rows[startRowIndex].First;
							if (cell != null)
							{
								do
								{
									area = cell.Area;
									if (cell.X > lastX + 1)
									{
										if (lastCover != 0)
										{
											lastCover = Mathx.Abs(lastCover);
											if (lastCover > 255)
												lastCover = 255;
											if (lastCover != 0)
											{
												pointer = BufferStartOffset + startRowIndex * BufferStride + lastX + 1;
												end = BufferStartOffset + startRowIndex * BufferStride + cell.X;
												smoothX = lastX + 1;
												while (pointer < end)
												{
													distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
													// Pixels on or beyond the ellipse boundary read
													// entry 255.
													temp = lut[distance > ((colors >> 1) - 2) ? (colors >> 1) - 1 : distance];
													
													tempAlpha = (byte)(temp >> 24);
													// Scaling by coverage keeps gap pixels of a
													// translucent end colour translucent.
													tempAlpha = (byte)(lastCover * tempAlpha >> 8);
													
													if (tempAlpha >= 254)
													{
														BufferData[pointer] = temp;
													}
													else
													{
														temp2 = BufferData[pointer];
														var _rb = temp2 & 0xff00ff;
														var _g = (temp2 >> 8) & 0xff;

														BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
														((((temp & 0xff00) >> 8) - _g) * tempAlpha >> 8) + _g << 8 & 0xff00 |
														(((temp & 0xff00ff) - _rb) * tempAlpha >> 8) + _rb & 0xff00ff;
													}

													pointer++;
													smoothX++;
												}
											}
										}
									}
									currentCover += cell.Coverage;
									cellCover = ((currentCover << 8 + 1) - area) >> 8 + 1;
									if (cellCover != 0)
									{
										cellCover = Mathx.Abs(cellCover);
										if (cellCover > 255)
											cellCover = 255;
										smoothX = cell.X;
										distance = (int)(Math.Sqrt((smoothX - centerX) * (smoothX - centerX) * xScale + yy) * (colors >> 1));
										temp = lut[distance > ((colors >> 1) - 2) ? (colors >> 1) - 1 : distance];
										
										tempAlpha = (byte)(temp >> 24);
										// Same weighting for the cell's own pixel, which always
										// blends.
										tempAlpha = (byte)(cellCover * tempAlpha >> 8);

										pointer = BufferStartOffset + startRowIndex * BufferStride + cell.X;
										temp2 = BufferData[pointer];
										var __rb = temp2 & 0xff00ff;
										var __g = (temp2 >> 8) & 0xff;

										BufferData[pointer] = AlphaCache[((temp2 >> 24 & 0xff) << 8) + tempAlpha] |
										((((temp & 0xff00) >> 8) - __g) * tempAlpha >> 8) + __g << 8 & 0xff00 |
										(((temp & 0xff00ff) - __rb) * tempAlpha >> 8) + __rb & 0xff00ff;
									}
									// lastX moves to this cell so the next cell's gap starts just
									// after it.
									lastCover = currentCover;
									lastX = cell.X;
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
