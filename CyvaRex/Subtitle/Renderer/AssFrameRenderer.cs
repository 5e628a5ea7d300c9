/*
 * Draws the active subtitle events of an ASS script onto an ARGB bitmap sized to the script's
 * PlayResX and PlayResY. Render takes the items listed in Indices and sorts them by layer. For
 * each item it applies the override tags to a copy of its style, picks a typeface, lays the text
 * out with StaticLayout, and paints an outline pass and then a fill pass at the aligned or
 * tag-given position. Output bitmaps come from a ring of three that Render cycles through, so a
 * returned bitmap is erased and redrawn on the third call after it. Recycle frees the ring, and a
 * later Render allocates fresh bitmaps.
 */
using Android.Graphics;
using Android.OS;
using Android.Text;
using CyvaRex.Extensions;
using CyvaRex.Helpers;
using CyvaRex.Subtitle.Tags;
using System;
using System.Linq;

namespace CyvaRex.Subtitle.Renderer
{
	public class AssFrameRenderer
	{
		/// <summary>
		/// Ring of three output bitmaps; index selects the one the next Render call will clear and
		/// draw into.
		/// </summary>
		private readonly Bitmap[] canvasBitmap = new Bitmap[3];
		private int index;
		/// <summary>
		/// Size the current bitmap was built for, refreshed from the script properties whenever
		/// Render allocates or resizes a bitmap.
		/// </summary>
		private int canvasWidth;
		private int canvasHeight;

		/// <summary>
		/// Positions in SubtitleData.Items to draw on the next Render call; the list can be swapped
		/// between calls.
		/// </summary>
		public int[] Indices { get; set; }
		public SubtitleData SubtitleData { get; }

		public AssFrameRenderer(int[] indices, SubtitleData subtitleData)
		{
			Indices = indices;
			SubtitleData = subtitleData;
			canvasWidth = subtitleData.Properties.PlayResX;
			canvasHeight = subtitleData.Properties.PlayResY;
		}

		/// <summary>
		/// Recycles every allocated bitmap in the ring; Render checks IsRecycled and reallocates,
		/// so the renderer stays usable afterwards.
		/// </summary>
		public void Recycle()
		{
			foreach (var item in canvasBitmap)
				if (item != null)
					item.Recycle();
		}

		/// <summary>
		/// Draws the listed items for currentTime into the next bitmap of the ring and returns it.
		/// An elementsLimit of 0 draws all items; otherwise drawing stops after that many
		/// non-comment items. With the default currentTime of -1, time-based tags are judged
		/// against -1.
		/// </summary>
		public Bitmap Render(int elementsLimit, int currentTime = -1)
		{
			// A missing or recycled slot gets a new bitmap at the script's current play
			// resolution.
			if (canvasBitmap[index] == null || canvasBitmap[index].IsRecycled)
			{
				canvasWidth = SubtitleData.Properties.PlayResX;
				canvasHeight = SubtitleData.Properties.PlayResY;
				canvasBitmap[index] = Bitmap.CreateBitmap(canvasWidth, canvasHeight, Bitmap.Config.Argb8888);
			}
			else if (canvasWidth != SubtitleData.Properties.PlayResX ||
					canvasHeight != SubtitleData.Properties.PlayResY ||
					canvasBitmap[index].Width != canvasWidth ||
					canvasBitmap[index].Height != canvasHeight)
			{
				canvasWidth = SubtitleData.Properties.PlayResX;
				canvasHeight = SubtitleData.Properties.PlayResY;
				// Reuse the existing allocation when the new size fits at 4 bytes per ARGB_8888
				// pixel. Shrinking from 1920x1080 (8,294,400 bytes) to 1280x720 needs 3,686,400
				// bytes, so the bitmap is reconfigured instead of reallocated.
				if (canvasWidth * canvasHeight * 4 > canvasBitmap[index].AllocationByteCount)
					canvasBitmap[index] = Bitmap.CreateBitmap(canvasWidth, canvasHeight, Bitmap.Config.Argb8888);
				else
					canvasBitmap[index].Reconfigure(canvasWidth, canvasHeight, Bitmap.Config.Argb8888);
			}

			// Clear to fully transparent so the frame previously drawn into this slot does not
			// show through.
			canvasBitmap[index].EraseColor(0);
			var canvas = new Canvas(canvasBitmap[index]);

			// OrderBy is a stable sort, so lower layers are painted first and sit underneath;
			// items of the same layer keep their order in Indices.
			var orderedIndices = Indices.OrderBy(index => SubtitleData.Items[index].Layer);
			int count = 0;

			foreach (var item in orderedIndices)
			{
				var realitem = SubtitleData.Items[item];
				// Comment events are skipped and do not count toward elementsLimit.
				if (realitem.EventType == EventType.Comment) continue;

				var textPaint = new TextPaint { AntiAlias = true };

				var style = SubtitleData.Styles.Find(style => style.Name == realitem.StyleName);
				if (style == null) style = SubtitleStyle.DefaultStyles[0];
				// The tags below modify the style, so they work on a copy and leave the shared
				// style in SubtitleData untouched for other items and later frames.
				style = style.Copy();

				var tags = realitem.Tags;
				(float, float)? position = null;
				float? baselineOffset = null;
				if (tags != null)
				{
					// Tags apply in list order, so a later tag of the same kind overrides an
					// earlier one. A continue inside this switch moves on to the next tag, while
					// break only leaves the switch.
					foreach (var tag in tags)
					{
						switch (tag)
						{
							case AssTagBorder border: style.Outline = border.Size; break;
							// Both the X and Y border variants set the single Outline width.
							case AssTagXBorder xBorder: style.Outline = xBorder.Size; break;
							case AssTagYBorder yBorder: style.Outline = yBorder.Size; break;
							case AssTagShadow shadow: style.Shadow = shadow.Size; break;
							case AssTagXShadow xShadow: style.ShadowX = xShadow.Size; break;
							case AssTagYShadow yShadow: style.ShadowY = yShadow.Size; break;
							case AssTagLetterSpacing letterSpacing: style.LetterSpacing = letterSpacing.Spacing; break;
							case AssTagPosition pos: position = pos.Position; break;
							case AssTagRotationOrigin origin: style.Pivot = origin.Position; break;
							case AssTagMove move:
								{
									float start;
									float end;
									// Move times of 0 and 0 span the whole event; otherwise they
									// are offsets from the event start. Example: an event starting
									// at 1000 with times 0 and 2000, at currentTime 2000, gives
									// start 1000, end 3000 and progress 0.5, so a move from
									// (100,100) to (300,100) lands at (200,100).
									if (move.StartTime == 0 && move.EndTime == 0)
									{
										start = realitem.StartTime;
										end = realitem.EndTime;
									}
									else
									{
										start = realitem.StartTime + move.StartTime;
										end = realitem.StartTime + move.EndTime;
									}
									float totalTime = end - start;
									// A reversed time range leaves the position untouched.
									if (totalTime < 0) break;
									float currentDuration = currentTime - start;
									// Before the move starts, the position stays as it was: either
									// null or set by an earlier position tag.
									if (currentDuration < 0) continue;
									// Past the end, the position clamps at the end point; a
									// zero-length range also lands here, which avoids a division
									// by zero.
									float percentage = currentDuration >= totalTime ? 1 : currentDuration / totalTime;
									float xDistance = percentage * (move.EndPosition.Item1 - move.StartPosition.Item1);
									float yDistance = percentage * (move.EndPosition.Item2 - move.StartPosition.Item2);
									position = (move.StartPosition.Item1 + xDistance, move.StartPosition.Item2 + yDistance);
									break;
								}
							case AssTagFadeComplex fade:
								{
									// Five windows relative to the event start: hold Alpha1 until
									// Time1, blend to Alpha2 until Time2, hold Alpha2 until Time3,
									// blend to Alpha3 until Time4, then hold Alpha3 until the
									// event ends. The windows are tested in order, so a shared
									// boundary belongs to the earlier one. The same alpha is
									// written to all four colours.
									if (currentTime >= realitem.StartTime && currentTime <= realitem.StartTime + fade.Time1)
									{
										style.PrimaryColour.A = fade.Alpha1;
										style.SecondaryColour.A = fade.Alpha1;
										style.BackColour.A = fade.Alpha1;
										style.OutlineColour.A = fade.Alpha1;
									}
									else if (currentTime >= realitem.StartTime + fade.Time1 && currentTime <= realitem.StartTime + fade.Time2)
									{
										float start = realitem.StartTime + fade.Time1;
										float end = realitem.StartTime + fade.Time2;
										float totalTime = fade.Time2 - fade.Time1;
										if (start < 0) break;
										float passedTime = currentTime - start;
										if (passedTime < 0) continue;
										float percentage = passedTime / totalTime;
										// Linear blend: with Alpha1 255, Alpha2 0, Time1 0, Time2
										// 500 and 250 ms into the event, percentage is 0.5 and
										// Math.Round turns 127.5 into 128.
										int alpha = (int)Math.Round((percentage * (fade.Alpha2 - fade.Alpha1)) + fade.Alpha1);
										style.PrimaryColour.A = alpha;
										style.SecondaryColour.A = alpha;
										style.BackColour.A = alpha;
										style.OutlineColour.A = alpha;
									}
									else if (currentTime >= realitem.StartTime + fade.Time2 && currentTime <= realitem.StartTime + fade.Time3)
									{
										style.PrimaryColour.A = fade.Alpha2;
										style.SecondaryColour.A = fade.Alpha2;
										style.BackColour.A = fade.Alpha2;
										style.OutlineColour.A = fade.Alpha2;
									}
									else if (currentTime >= realitem.StartTime + fade.Time3 && currentTime <= realitem.StartTime + fade.Time4)
									{
										float start = realitem.StartTime + fade.Time3;
										float end = realitem.StartTime + fade.Time4;
										float totalTime = fade.Time4 - fade.Time3;
										if (start < 0) break;
										float passedTime = currentTime - start;
										if (passedTime < 0) continue;
										float percentage = passedTime / totalTime;
										int alpha = (int)Math.Round((percentage * (fade.Alpha3 - fade.Alpha2)) + fade.Alpha2);
										style.PrimaryColour.A = alpha;
										style.SecondaryColour.A = alpha;
										style.BackColour.A = alpha;
										style.OutlineColour.A = alpha;
									}
									else if (currentTime >= realitem.StartTime + fade.Time4 && currentTime <= realitem.EndTime)
									{
										style.PrimaryColour.A = fade.Alpha3;
										style.SecondaryColour.A = fade.Alpha3;
										style.BackColour.A = fade.Alpha3;
										style.OutlineColour.A = fade.Alpha3;
									}
									break;
								}
							case AssTagFade fade:
								{
									// The fade-in window runs from the event start for
									// fade.StartTime; the fade-out window covers the last
									// fade.EndTime before the event ends. Fade-in is checked
									// first, so it wins where the two windows overlap.
									if (currentTime >= realitem.StartTime && currentTime <= realitem.StartTime + fade.StartTime)
									{
										float start = realitem.StartTime;
										float end = realitem.StartTime + fade.StartTime;
										float totalTime = fade.StartTime;
										if (start < 0) break;
										float passedTime = currentTime - start;
										if (passedTime < 0) continue;
										// Progress runs from 0 at the event start to 1 at the end
										// of the fade-in; a zero-length fade-in gives 1, the same
										// factor as a finished fade.
										float percentage = totalTime == 0 ? 1 : passedTime / totalTime;
										// The scaling is applied to the inverted alpha of each
										// colour, and the result is inverted back.
										style.PrimaryColour.InvertAlpha();
										style.SecondaryColour.InvertAlpha();
										style.BackColour.InvertAlpha();
										style.OutlineColour.InvertAlpha();
										style.PrimaryColour.A = (int)Math.Round(style.PrimaryColour.A * percentage);
										style.SecondaryColour.A = (int)Math.Round(style.SecondaryColour.A * percentage);
										style.BackColour.A = (int)Math.Round(style.BackColour.A * percentage);
										style.OutlineColour.A = (int)Math.Round(style.OutlineColour.A * percentage);
										style.PrimaryColour.InvertAlpha();
										style.SecondaryColour.InvertAlpha();
										style.BackColour.InvertAlpha();
										style.OutlineColour.InvertAlpha();
									}
									else if (currentTime <= realitem.EndTime && currentTime >= realitem.EndTime - fade.EndTime)
									{
										// Here totalTime is the moment the fade-out begins and
										// start is the fade-out length. Example: EndTime 5000,
										// fade.EndTime 1000 and currentTime 4500 give a fade-out
										// starting at 4000 with 500 elapsed. Percentage is then
										// 0.5, so each inverted alpha is scaled by 0.5.
										float totalTime = realitem.EndTime - fade.EndTime;
										float end = realitem.EndTime;
										float start = fade.EndTime;
										if (totalTime < 0) break;
										float currentDuration = currentTime - totalTime;
										if (currentDuration < 0) continue;
										// A zero-length fade-out gives percentage 0, so the factor
										// 1 - percentage stays 1.
										float percentage = start == 0 ? 0 : currentDuration / start;
										style.PrimaryColour.InvertAlpha();
										style.SecondaryColour.InvertAlpha();
										style.BackColour.InvertAlpha();
										style.OutlineColour.InvertAlpha();
										style.PrimaryColour.A = (int)Math.Round(style.PrimaryColour.A * (1 - percentage));
										style.SecondaryColour.A = (int)Math.Round(style.SecondaryColour.A * (1 - percentage));
										style.BackColour.A = (int)Math.Round(style.BackColour.A * (1 - percentage));
										style.OutlineColour.A = (int)Math.Round(style.OutlineColour.A * (1 - percentage));
										style.PrimaryColour.InvertAlpha();
										style.SecondaryColour.InvertAlpha();
										style.BackColour.InvertAlpha();
										style.OutlineColour.InvertAlpha();
									}
									break;
								}
							case AssTagZRotation rotation: style.Rotation = rotation.Angle; break;
							case AssTagFontName fontName: style.Fontname = fontName.Name; break;
							case AssTagFontXScale xScale: style.ScaleX = xScale.Scale; break;
							case AssTagFontSize fontSize: style.Fontsize = fontSize.Size; break;
							case AssTagFontEncoding encoding: style.Encoding = encoding.Encoding; break;
							case AssTagBlurEdges blur: style.BlurStrength = blur.Times; break;
							case AssTagBlurEdgesGauss blur: style.BlurStrength = blur.Weight; break;
							case AssTagItalic italic: style.Italic = italic.Enabled; break;
							case AssTagBold bold: style.Bold = bold.Enabled; break;
							case AssTagStrikeout strikeout: style.Strikeout = strikeout.Enabled; break;
							case AssTagUnderline underline: style.Underline = underline.Enabled; break;
							case AssTagKaraoke karaoke:
								{
									int centiseconds = (int)Math.Floor(karaoke.Duration / 10);
									switch (karaoke.KaraokeType)
									{
										case 1: break;
										case 2: break;
										case 3: break;
										case 4: break;
									}
									break;
								}
							case AssTagWrapStyle wrapStyle: break;
							case AssTagResetStyle reset: break;
							case AssTagAlpha alpha:
								{
									switch (alpha.Target)
									{
										// Targets 1 to 4 address the primary, secondary, outline
										// and back colours; other targets are ignored.
										case 1: style.PrimaryColour.A = alpha.Value; break;
										case 2: style.SecondaryColour.A = alpha.Value; break;
										case 3: style.OutlineColour.A = alpha.Value; break;
										case 4: style.BackColour.A = alpha.Value; break;
									}
									break;
								}
							case AssTagColor color:
								{
									switch (color.Target)
									{
										// Colour tags keep the existing alpha, so an alpha tag
										// placed earlier survives a later colour change.
										case 1: style.PrimaryColour = new AssColor(style.PrimaryColour.A, color.Red, color.Green, color.Blue); break;
										case 2: style.SecondaryColour = new AssColor(style.SecondaryColour.A, color.Red, color.Green, color.Blue); break;
										case 3: style.OutlineColour = new AssColor(style.OutlineColour.A, color.Red, color.Green, color.Blue); break;
										case 4: style.BackColour = new AssColor(style.BackColour.A, color.Red, color.Green, color.Blue); break;
									}
									break;
								}
							case AssTagAlignment alignment: style.Alignment = alignment.Alignment; break;
							case AssTagBaselineOffset baseline: baselineOffset = baseline.Y; break;
							case AssTagDraw drawing: break;
							case AssTagAnimation animation: break;
						}
					}
				}

				// ScaleX is a percentage; 100 maps to a scale of 1.
				textPaint.TextScaleX = style.ScaleX / 100;

				var typeFaces = FontManager.Instance.GetFontFamily(style.Fontname);
				Typeface typeface;
				// With no registered family, the default typeface is used and bold and italic are
				// synthesized with fake bold and a -0.25 skew.
				if (typeFaces.Count == 0)
				{
					typeface = Typeface.Default;
					textPaint.FakeBoldText = style.Bold;
					textPaint.TextSkewX = style.Italic ? -.25f : 0f;
				}
				else
				{
					// Prefer a face that carries the requested style. When it is missing, fall
					// back to the nearest face and synthesize the rest, for example a bold face
					// plus skew for bold italic, or an italic face plus fake bold.
					if (style.Bold && style.Italic)
					{
						var bolditalicFont = typeFaces.FirstOrDefault(font => font.Style == TypefaceStyle.BoldItalic);
						if (bolditalicFont != null) typeface = bolditalicFont;
						else
						{
							var boldFont = typeFaces.FirstOrDefault(font => font.Style == TypefaceStyle.Bold);
							if (boldFont != null)
							{
								typeface = boldFont;
								textPaint.TextSkewX = -.25f;
							}
							else
							{
								var italicFont = typeFaces.FirstOrDefault(font => font.Style == TypefaceStyle.Italic);
								if (italicFont != null)
								{
									typeface = italicFont;
									textPaint.FakeBoldText = true;
								}
								else
								{
									typeface = typeFaces.First();
									textPaint.TextSkewX = -.25f;
									textPaint.FakeBoldText = true;
								}
							}
						}
					}
					else if (style.Bold)
					{
						var boldFont = typeFaces.FirstOrDefault(font => font.Style == TypefaceStyle.Bold);
						if (boldFont != null) typeface = boldFont;
						else
						{
							typeface = typeFaces.First();
							textPaint.FakeBoldText = style.Bold;
						}
					}
					else if (style.Italic)
					{
						var italicFont = typeFaces.FirstOrDefault(font => font.Style == TypefaceStyle.Italic);
						if (italicFont != null) typeface = italicFont;
						else
						{
							typeface = typeFaces.First();
							textPaint.TextSkewX = -.25f;
						}
					}
					else typeface = typeFaces.First();
				}

				// The first AssText tag, when present, supplies the text instead of the raw item
				// text; the two-character sequence \N becomes a real line break.
				var textTag = tags?.FirstOrDefault(tag => tag is AssText) as AssText;
				var text = textTag != null ? textTag.Text.Replace("\\N", "\n") : realitem.Text.Replace("\\N", "\n");
				textPaint.TextSize = style.Fontsize;
				textPaint.SetTypeface(typeface);
				textPaint.UnderlineText = style.Underline;
				textPaint.StrikeThruText = style.Strikeout;
				// An explicit letter-spacing tag wins. Otherwise the style's Spacing is divided by
				// the font size to give the em-based value Paint expects, so Spacing 2 at size 40
				// gives 0.05.
				textPaint.LetterSpacing = style.LetterSpacing ?? style.Spacing / style.Fontsize;
				// Extra space added between lines, a quarter of the font size.
				float lineSpacing = style.Fontsize * 0.25f;

				StaticLayout staticLayout;
				// StaticLayout.Builder needs API 23 (M). Older versions use the constructor with
				// the same width, alignment and spacing, and with no padding or ellipsis.
				if (Build.VERSION.SdkInt < BuildVersionCodes.M)
					staticLayout = new StaticLayout(new Java.Lang.String(text), 0, text.Length, textPaint, canvasWidth, Layout.Alignment.AlignNormal, 1f, lineSpacing, false, null, 0);
				else
				{
					var builder = StaticLayout.Builder.Obtain(new Java.Lang.String(text), 0, text.Length, textPaint, canvasWidth);
					builder.SetAlignment(Layout.Alignment.AlignNormal);
					builder.SetLineSpacing(lineSpacing, 1f);
					builder.SetEllipsize(null);
					builder.SetBreakStrategy(BreakStrategy.Simple);
					builder.SetIncludePad(false);
					staticLayout = builder.Build();
				}

				var fontMetrics = textPaint.GetFontMetrics();
				// Ascent and Top are both negative, so this is the gap above the ascent line. It
				// is subtracted from the layout height and later used as the top inset.
				float topToAscent = fontMetrics.Ascent - fontMetrics.Top;

				float textHeight = staticLayout.Height - topToAscent;
				float textXPosition = 0;

				// An item margin of 0 falls back to the style's margin.
				float marginL = realitem.MarginL == 0 ? style.MarginL : realitem.MarginL;
				float marginR = realitem.MarginR == 0 ? style.MarginR : realitem.MarginR;
				float marginV = realitem.MarginV == 0 ? style.MarginV : realitem.MarginV;
				float textYPosition = topToAscent;

				// Numpad alignment: 7-9 top, 4-6 middle, 1-3 bottom, with columns for left, centre
				// and right. 5 and unknown values take the default branch, centred on both axes.
				// Bottom-row example: canvasHeight 1080, topToAscent 10, marginV 20 and textHeight
				// 100 give y = 1080 - 10 - 20 - 100 = 950.
				switch (style.Alignment)
				{
					case 7:
						textXPosition = marginL;
						textYPosition = textYPosition + marginV;
						textPaint.TextAlign = Paint.Align.Left;
						break;
					case 8:
						textXPosition = canvasWidth / 2f + marginL - marginR;
						textYPosition = textYPosition + marginV;
						textPaint.TextAlign = Paint.Align.Center;
						break;
					case 9:
						textXPosition = canvasWidth - marginR;
						textYPosition = textYPosition + marginV;
						textPaint.TextAlign = Paint.Align.Right;
						break;
					case 4:
						textXPosition = marginL;
						textYPosition = (canvasHeight / 2f) - (textHeight / 2f);
						textPaint.TextAlign = Paint.Align.Left;
						break;
					case 6:
						textXPosition = canvasWidth - marginR;
						textYPosition = (canvasHeight / 2f) - (textHeight / 2f);
						textPaint.TextAlign = Paint.Align.Right;
						break;
					case 1:
						textXPosition = marginL;
						textYPosition = canvasHeight - textYPosition - marginV - textHeight;
						textPaint.TextAlign = Paint.Align.Left;
						break;
					case 2:
						textXPosition = canvasWidth / 2f + marginL - marginR;
						textYPosition = canvasHeight - textYPosition - marginV - textHeight;
						textPaint.TextAlign = Paint.Align.Center;
						break;
					case 3:
						textXPosition = canvasWidth - marginR;
						textYPosition = canvasHeight - textYPosition - marginV - textHeight;
						textPaint.TextAlign = Paint.Align.Right;
						break;
					default:
						textXPosition = canvasWidth / 2f;
						textYPosition = canvasHeight / 2f;
						textPaint.TextAlign = Paint.Align.Center;
						textYPosition = (canvasHeight / 2f) - (textHeight / 2f);
						break;
				}

				// A position or move tag replaces the aligned coordinates entirely, margins
				// included; the baseline offset is added afterwards in either case.
				if (position != null)
				{
					textXPosition = position.Value.Item1;
					textYPosition = position.Value.Item2;
				}

				if (baselineOffset != null)
					textYPosition += baselineOffset.Value;

				// Rotate around the rotation-origin tag if given, else around the text anchor. The
				// same call is undone with the negated angle after drawing, so both calls must use
				// the same pivot.
				if (style.Rotation != 0)
				{
					if (style.Pivot != null) canvas.Rotate(style.Rotation, style.Pivot.Value.Item1, style.Pivot.Value.Item2);
					else canvas.Rotate(style.Rotation, textXPosition, textYPosition);
				}

				// First pass: the outline is stroked in OutlineColour at the Outline width, and
				// the fill is painted over it afterwards.
				textPaint.SetStyle(Paint.Style.Stroke);
				textPaint.Color = style.OutlineColour.ToAndroidColor();
				textPaint.StrokeWidth = style.Outline;

				// An opaque box replaces the shadow and draws one BackColour rectangle per line.
				// Otherwise, a nonzero Shadow adds a shadow layer to the outline pass, with
				// offsets defaulting to the Shadow size.
				if (style.OpaqueBox)
				{
					var backPaint = new Paint { AntiAlias = true, Color = style.BackColour.ToAndroidColor() };
					// Move to the top of the text block so line rectangles start at y 0; the box
					// splits textHeight evenly across lines.
					canvas.Translate(0, textYPosition - topToAscent);
					int lineCount = staticLayout.LineCount;
					float lineHeight = textHeight / lineCount;
					for (int i = 0; i < lineCount; i++)
					{
						float lineWidth = staticLayout.GetLineWidth(i);
						float halfLineWidthLeft;
						float halfLineWidthRight;
						// Alignment mod 3 gives the column: 1, 4, 7 map to 1 (left), 2, 5, 8 to 2
						// (centre), and 3, 6, 9 to 0 (right). Each rectangle extends from the
						// anchor x to match.
						switch (style.Alignment % 3)
						{
							case 0: //right alignment
								halfLineWidthLeft = lineWidth;
								halfLineWidthRight = 0;
								break;
							case 1: //left alignment
								halfLineWidthLeft = 0;
								halfLineWidthRight = lineWidth;
								break;
							case 2: //center alignment
							default:
								halfLineWidthLeft = lineWidth / 2;
								halfLineWidthRight = lineWidth / 2;
								break;
						}
						canvas.DrawRect(textXPosition - halfLineWidthLeft, lineHeight * i, textXPosition + halfLineWidthRight, lineHeight * (i + 1), backPaint);
					}
					// Undo the box translation before the text translation below.
					canvas.Translate(0, -textYPosition + topToAscent);
				}
				else if (style.Shadow != 0)
					textPaint.SetShadowLayer(style.Shadow, style.ShadowX ?? style.Shadow, style.ShadowY ?? style.Shadow, style.BackColour.ToAndroidColor());

				canvas.Translate(textXPosition, textYPosition);

				// When there is an outline, blur goes on the outline pass and is removed before
				// the fill; without an outline, it goes on the fill pass instead.
				if (style.Outline != 0 && style.BlurStrength != null)
				{
					textPaint.SetMaskFilter(new BlurMaskFilter(style.BlurStrength.Value, BlurMaskFilter.Blur.Normal));
					staticLayout.Draw(canvas);
					textPaint.SetMaskFilter(null);
				}
				else staticLayout.Draw(canvas);

				// Second pass: fill in PrimaryColour, with the shadow layer cleared so only the
				// outline casts it.
				textPaint.SetStyle(Paint.Style.Fill);
				textPaint.ClearShadowLayer();
				textPaint.Color = style.PrimaryColour.ToAndroidColor();

				if (style.Outline == 0 && style.BlurStrength != null)
					textPaint.SetMaskFilter(new BlurMaskFilter(style.BlurStrength.Value, BlurMaskFilter.Blur.Normal));

				staticLayout.Draw(canvas);
				// Reverse the translation, and below the rotation, so the canvas is back in its
				// untransformed state for the next item.
				canvas.Translate(-textXPosition, -textYPosition);

				if (style.Rotation != 0)
				{
					if (style.Pivot != null) canvas.Rotate(-style.Rotation, style.Pivot.Value.Item1, style.Pivot.Value.Item2);
					else canvas.Rotate(-style.Rotation, textXPosition, textYPosition);
				}

				// Counting happens after drawing, so with a limit of 2 the loop stops right after
				// the second drawn item.
				if (elementsLimit != 0)
				{
					count++;
					if (count == elementsLimit) break;
				}
			}
			// Advance the ring 0, 1, 2, 0 and return the slot just drawn.
			var ret = index;
			if (index == 2) index = 0;
			else index++;
			return canvasBitmap[ret];
		}
	}
}
