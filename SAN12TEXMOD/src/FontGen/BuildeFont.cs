/*
 * Renders a string into a font atlas bitmap and records where each glyph landed, so its character
 * codes can later be reassigned and exported. Settings live in one FontPRAMS value, set by a
 * constructor, updata or LoadConfig. BuildeNWChar reads them and fills charinfo and the drawn
 * count. It must run before GetCharInfo, ResetCharCode, RandomCharCode, DownTransCode or
 * SaveTransCode, which all index charinfo. There are two layouts: a fixed grid of charWidth ×
 * charHeight cells, or a flowing layout that packs glyphs by their path bounds and wraps rows. A
 * bitmap given to Adddiej marks a region that glyphs skip, and it is drawn on top at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Compression;

namespace FontGen
{
	/// <summary>
	/// All settings for one render. outlinew other than zero switches to outline rendering. dengju
	/// selects the fixed grid. starx and stary shift the whole layout. diejHeigth bounds the region
	/// skipped for the overlay.
	/// </summary>
	public struct FontPRAMS
	{
		public System.Drawing.Font font;
		public System.Drawing.Color brushColor;
		public int PicWidth;
		public int PicHeight;
		public int charWidth;
		public int charHeight;
		public int charWidthseek;
		public int charHeightseek;
		public int starx;
		public int stary;
		public System.Drawing.Color backColor;
		public bool grid;
		public bool dengju;
		public bool cht;
		public float charSeekX;
		public float charSeekY;
		public int RenderMode;
		public int TextContrast;
		public float mincharWidth;
		public float outlinew;
		public int diejHeigth;
		public bool Noback;
	}

	public class BuildeFont
	{
		/// <summary>
		/// Per-glyph record: the character drawn, the code it will be exported under, the measured
		/// glyph size and draw position, and the enclosing box (bsize, bpos).
		/// </summary>
		public struct fonts
		{
			public string text;
			public int transcode;
			public SizeF size;
			public SizeF bsize;
			public PointF pos;
			public PointF bpos;
		}


		System.Drawing.Bitmap bm;

		System.Drawing.Bitmap diej;

		bool allowd;

		fonts[] charinfo;

		FontPRAMS prams;


		/// <summary>
		/// Glyphs counted as fitting on the canvas during the last BuildeNWChar call.
		/// </summary>
		int curdrawedcount = 0;

		public int ThisDrawedNum { get { return curdrawedcount; } }

		/// <summary>
		/// Returns a new bitmap on every call, also kept in bm. It is not disposed here.
		/// </summary>
		public System.Drawing.Bitmap BuildeNWChar(string text)
		{
			var outLinePen = new System.Drawing.Pen(prams.backColor, prams.outlinew);
			outLinePen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			curdrawedcount = 0;
			// Line breaks are removed before charinfo is sized, so every remaining character gets
			// an entry.
			text = text.Replace("\r", "");
			text=text.Replace("\n", "");
			//实例化一张bitmap，指定其宽高
			bm = new System.Drawing.Bitmap(prams.PicWidth, prams.PicHeight);
			//创建该bitmap的Graphics
			System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm);
			//设置像素点偏移方式
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;
			//设置呈现效果
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			//设置插值模式
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			//设置透明度
			g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
			//设置呈现质量
			g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			//背景填充色
			bool outline = prams.outlinew != 0f;
			// The background is filled only with no outline and Noback false. Otherwise it is
			// cleared to alpha 0, so outlined glyphs composite over transparency.
			if (!outline && !prams.Noback)
				g.Clear(prams.backColor);
			else g.Clear(System.Drawing.Color.FromArgb(0, prams.brushColor));
			
			// RenderMode values 0 to 4 map to these hints. Any other value gives SystemDefault.
			if (prams.RenderMode == 0)
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			else if (prams.RenderMode == 1)
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			else if (prams.RenderMode == 2)
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			else if (prams.RenderMode == 3)
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
			else if (prams.RenderMode == 4)
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
			else g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
			g.TextContrast = prams.TextContrast;
			// PicWidth is shrunk by starx so xcount counts only cells right of the offset, and it
			// is added back before returning. With width 512, starx 0 and charWidth 32, a row
			// holds 16 cells. charWidth must not be zero.
			prams.PicWidth -= prams.starx;
			int xcount = prams.PicWidth / prams.charWidth;//一行容纳字数
			System.Drawing.Pen ssp = new System.Drawing.Pen(prams.brushColor, 0.27F);
			System.Drawing.SolidBrush forebs = new System.Drawing.SolidBrush(prams.brushColor);
			System.Drawing.StringFormat format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
			System.Drawing.PointF charPos = new PointF(0, 0);
			System.Drawing.PointF position = new PointF(0, 0);
			System.Drawing.PointF next = new PointF(0, 0);
			float startnexth = 0;
			charinfo = new fonts[text.Length];

			// Scratch layer for outline mode: each glyph path is drawn here at offset 20,20, then
			// the glyph's box is copied onto the canvas.
			Bitmap imglayer = new Bitmap(177, 177);
			Graphics g2=Graphics.FromImage(imglayer);
			g2.TextRenderingHint = g.TextRenderingHint;
			g2.SmoothingMode = g.SmoothingMode;
			g2.PixelOffsetMode = g.PixelOffsetMode;
			g2.TextContrast = prams.TextContrast;
			g2.CompositingMode = g.CompositingMode;
			g2.CompositingQuality = g.CompositingQuality;

			if (prams.dengju)//是否等距放置文本
			{
				// Cell i sits at column i % xcount and row i / xcount. With xcount 16, i = 17
				// gives column 1, row 1, and bpos (32 + starx, 32 + stary).
				for (int i = 0; i < text.Length; i++)
				{
					var ctext = string.Format("{0}", text.ToCharArray()[i]);
					if (prams.cht)
					{
						// In this branch the converted character is always used, and transcode is
						// taken after conversion.
						ctext = Microsoft.VisualBasic.Strings.StrConv(ctext, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
					}
					charinfo[i].text = ctext;
					charinfo[i].transcode = ctext.ToCharArray()[0];
					//等距放置
					SizeF size = g.MeasureString(ctext, prams.font, charPos, format);
					size.Width += 0.7f;
					//加深字体，在等段时需要扩大，否则会出现字符叠加的现象。
					charinfo[i].size = size;
					//绘制调试网格
					if (prams.grid)
					{
						//用红线勾出字符围框
						g.DrawRectangle(Pens.Red, prams.charWidth * (i % xcount) + prams.charWidthseek + (prams.charWidth - size.Width) / 2 + prams.starx, prams.charHeight * (i / xcount) + prams.charHeightseek + (prams.charHeight - size.Height) / 2 + prams.stary, size.Width, size.Height);

					}
					// Centres the measured glyph in its cell, then applies the seek offsets.
					charinfo[i].pos = new System.Drawing.PointF(prams.charWidth * (i % xcount) + prams.charWidthseek + (prams.charWidth - size.Width) / 2 + prams.starx,
						prams.charHeight * (i / xcount) + prams.charHeightseek + (prams.charHeight - size.Height) / 2 + prams.stary);
					charinfo[i].bsize = new SizeF(prams.charWidth, prams.charHeight);
					charinfo[i].bpos = new System.Drawing.PointF(prams.charWidth * (i % xcount) + prams.starx, prams.charHeight * (i / xcount) + prams.stary);
					g.DrawString(ctext, prams.font, forebs, prams.charWidth * (i % xcount) + prams.charWidthseek + (prams.charWidth - size.Width) / 2 + prams.starx, prams.charHeight * (i / xcount) + prams.charHeightseek + (prams.charHeight - size.Height) / 2 + prams.stary, format);
					// The glyph is drawn before this test, so a cell running past the bottom is
					// painted but not counted, and later entries keep default values.
					if (charinfo[i].bpos.Y + charinfo[i].bsize.Height > prams.PicHeight)
					{
						break;
					}
					curdrawedcount++;
				}

			}
			else//非等段放置
			{
				// The flowing layout works on the full width. starx is taken off again after the
				// loop.
				prams.PicWidth += prams.starx;
				format.Dispose();
				format = new StringFormat(System.Drawing.StringFormat.GenericTypographic);
				format.Dispose();
				format = new StringFormat(System.Drawing.StringFormat.GenericDefault);
				var gpp = new System.Drawing.Drawing2D.GraphicsPath();
				// A full-block glyph gives the reference bounds rg. The point size becomes pixels
				// through DpiX / 72, so 17 pt at 96 dpi is about 22.7 px.
				gpp.AddString("█", prams.font.FontFamily, (int)prams.font.Style, prams.font.Size * g.DpiX / 72, new PointF(0, 0), format);
				RectangleF rg = gpp.GetBounds();
				gpp.Dispose();

				PointF bbp = new PointF();
				bbp.X = -rg.X;
				bbp.Y = -rg.Y;

				for (int i = 0; i < text.Length; i++)
				{
					var ctext = string.Format("{0}", text.ToCharArray()[i]);
					charinfo[i].text = ctext;
					// Unlike the grid branch, transcode here comes from the character before
					// conversion.
					charinfo[i].transcode = ctext.ToCharArray()[0];
					if (prams.cht)
					{
						var ctext2=Microsoft.VisualBasic.Strings.StrConv(ctext, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0);
						// The converted text is kept unless it equals "?".
						if(ctext2!="?")ctext = ctext2;

					}
					var gp = new System.Drawing.Drawing2D.GraphicsPath();
					gp.AddString(ctext, prams.font.FontFamily, (int)prams.font.Style, prams.font.Size * g.DpiX / 72, new PointF((position.X) * 0 + 0, position.Y * 0 + 0), format);
					var gopRct = gp.GetBounds();
					// The height adds the top offset Y, so ss reaches from the path origin to the
					// glyph's bottom.
					SizeF ss = new SizeF(gopRct.Width, gopRct.Height + gopRct.Y);
					ss.Width += 0.7f;
					bbp.X = -gopRct.X;
					// The shift removes the glyph's left bearing, so ink starts at pos.X, and
					// shifts it vertically by half the reference top.
					bbp.Y = -rg.Y / 2;

					// A glyph rising above the reference block uses its own top for the shift, and
					// its height drops by the difference.
					if (rg.Y > gopRct.Y)
					{
						bbp.Y = -gopRct.Y / 2;
						ss.Height = ss.Height - rg.Y + gopRct.Y;
					}
					// No glyph box is shorter than the reference block, which keeps row heights
					// even.
					if (ss.Height < rg.Height)
					{
						ss.Height = rg.Height;
					}
					// Vertical padding that centres ss inside charHeight after the charSeekY
					// margins. With charHeight 32, charSeekY 2 and height 24: (32 - 4 - 24) / 2 =
					// 2.
					float ystart2 = (prams.charHeight - 2 * prams.charSeekY - ss.Height);
					ystart2 = ystart2 / 2;
					if (prams.charHeight == 0)
					{
						ystart2 = 0;
					}
					Matrix matrix;
					charinfo[i].size = ss;

					// Box = content plus 2·charSeekX across, and 2·charSeekY + 2·ystart2 down.
					// With the numbers above, 24 + 4 + 4 = 32, which is charHeight.
					charinfo[i].bsize = SizeF.Add(ss, new SizeF(2 * prams.charSeekX, 2 * prams.charSeekY + 2 * ystart2));
					if (charinfo[i].bsize.Width < prams.mincharWidth)
					{
						charinfo[i].bsize.Width = prams.mincharWidth;
					}

					// Works out the next position and wraps rows. It repeats only while an overlay
					// is active and the glyph has width, moving the glyph right of the overlay
					// until it is clear of it.
					while (true)
					{
						next.X = position.X + charinfo[i].bsize.Width + prams.charWidthseek;
						// Rounds X up unless the fraction is under 0.1. For example, 33.2 becomes
						// 34 and 33.05 becomes 33.
						next.X = (int)(next.X + 0.9f);
						if (prams.PicWidth < next.X + prams.starx)
						{
							position.X = 0;
							// The next row starts below the tallest box of the current row
							// (startnexth) plus charHeightseek, rounded to the nearest pixel.
							next.Y += startnexth + prams.charHeightseek;
							next.Y = (int)(next.Y + 0.5f);
							position.Y = next.Y;
							next.X = charinfo[i].bsize.Width + prams.charWidthseek;
							next.X = (int)(next.X + 0.9f);
							startnexth = 0;
						}

						//如果该字符的高度大于字符高度，则调整其高度
						if (charinfo[i].bsize.Height > startnexth)
							startnexth = charinfo[i].bsize.Height;
						if (allowd && ss.Width > 0)
						{
							// The glyph stays put once its x, plus starx, reaches the overlay's
							// width or its row lies at or below diejHeigth.
							if (position.X + prams.starx >= diej.Width || position.Y >= prams.diejHeigth)
							{
								break;
							}
							position = next;
							// Moves the glyph to the overlay's right edge, so rows that overlap
							// the overlay begin past it.
							position.X = diej.Width;//防止遮挡后有些字不显示
						}
						else break;
					}
					// Centres the glyph across its box and drops it by charSeekY plus the padding.
					charinfo[i].pos = new PointF(position.X + prams.starx + (charinfo[i].bsize.Width - charinfo[i].size.Width) / 2, position.Y + prams.stary + prams.charSeekY + ystart2);
					//左上角起始点+设置的间距（微调图片用）+额外的（实际的单个字符的高度-表示位置所需的高度）
					charinfo[i].bpos = new PointF(position.X + prams.starx - prams.charSeekX * 0, position.Y + prams.stary - prams.charSeekY * 0);
					if (outline)
					{
						// Outline mode draws on the scratch layer, so the path only needs the
						// fixed 20,20 margin.
						matrix = new Matrix(1, 0, 0, 1, 20, 20);
						gp.Transform(matrix);
					}
					else
					{
						// Places the path at the final spot, used for the grid outline. The text
						// itself comes from DrawString below.
						matrix = new Matrix(1, 0, 0, 1, (charinfo[i].pos.X + bbp.X)+0.3f, charinfo[i].pos.Y + bbp.Y-0.3f);
						gp.Transform(matrix);
					}
					matrix.Dispose();
					if (outline)
					{

						g2.Clear(Color.Transparent);
						// The stroke is drawn three times before the fill. The fill covers the
						// stroke's inner half, leaving the outer half as the border.
						g2.DrawPath(outLinePen, gp);
						g2.DrawPath(outLinePen, gp);
						g2.DrawPath(outLinePen, gp);
						g2.FillPath(forebs, gp);
						g2.Save();

						if (prams.grid) { g2.DrawPath(Pens.OrangeRed, gp); }
						// Picks a bsize region of the layer, undoing the same shifts plus the 20
						// margin, so the glyph lands where the non-outline path would.
						RectangleF rect = new RectangleF(new PointF(-(bbp.X + (charinfo[i].bsize.Width - charinfo[i].size.Width) / 2) + 20, -(bbp.Y + prams.charSeekY) + 20), charinfo[i].bsize);
						g.DrawImage(imglayer, charinfo[i].bpos.X, charinfo[i].bpos.Y + ystart2, rect, GraphicsUnit.Pixel);
					}
					else
					{
						g.DrawString(ctext, prams.font, forebs, charinfo[i].pos.X + bbp.X + 0.7f, charinfo[i].pos.Y + bbp.Y, format);

						if (prams.grid) { g.DrawPath(Pens.OrangeRed, gp); }
					}

					if (prams.grid)
					{
						//用红线勾出字符围框
						g.DrawRectangle(Pens.Red, charinfo[i].pos.X, charinfo[i].pos.Y, ss.Width, ss.Height);
						g.DrawRectangle(Pens.Gray, charinfo[i].bpos.X, charinfo[i].bpos.Y, charinfo[i].bsize.Width, charinfo[i].bsize.Height);

					}
					gp.Dispose();
					position = next;

					// Counted only when the glyph's bottom is inside the canvas. The loop ends
					// once the next position falls below PicHeight.
					if (charinfo[i].pos.Y + ss.Height < prams.PicHeight) curdrawedcount++;
					if (position.Y > prams.PicHeight)
					{
						break;
					}
				}
				prams.PicWidth -= prams.starx;
			}



			//如果用户选择了画网格
			if (prams.grid && prams.dengju)
			{
				// The condition includes the edge line, so 512 / 32 = 16 gives 17 vertical lines.
				for (int i = 0; !(i > prams.PicWidth / prams.charWidth); i++)
				{
					g.DrawLine(ssp, i * prams.charWidth + prams.starx, prams.stary, i * prams.charWidth + prams.starx, prams.PicHeight);
				}
				for (int i = 0; !(i > prams.PicHeight / prams.charHeight); i++)
				{
					g.DrawLine(ssp, prams.starx, i * prams.charHeight + prams.stary, prams.PicWidth + prams.starx, i * prams.charHeight + prams.stary);
				}
			}
			if (allowd)
			{
				// The overlay is drawn last, at the origin, over anything beneath it.
				g.DrawImage(diej, 0, 0, diej.Width, diej.Height);
			}
			//保存当前画布的所有设置
			g.Save();
			g.Dispose();
			ssp.Dispose();
			outLinePen.Dispose();
			forebs.Dispose();
			format.Dispose();
			g2.Dispose();
			imglayer.Dispose();
			prams.PicWidth += prams.starx;
			return bm;
		}
		/// <summary>
		/// Returns a copy of the settings struct, so changing it does not affect this instance.
		/// </summary>
		public FontPRAMS FontPrams { get { return prams; } }
		/// <summary>
		/// Keeps a reference to the bitmap. BuildeNWChar uses its width, and its height becomes
		/// diejHeigth.
		/// </summary>
		public void Adddiej(Bitmap diejbmp)
		{
			diej = diejbmp;
			allowd = true;
			prams.diejHeigth = diejbmp.Height;
		}
		/// <summary>
		/// Disposes the bitmap given to Adddiej, so it must follow Adddiej, and that bitmap cannot
		/// be used afterwards.
		/// </summary>
		public void Removediej()
		{
			diej.Dispose();
			allowd = false;
			prams.diejHeigth = 0;
		}
		/// <summary>
		/// Fields not set here stay zero, so RenderMode 0 (AntiAlias) applies and there is no
		/// outline.
		/// </summary>
		public BuildeFont()
		{
			//默认的一些界面信息
			prams.font = new System.Drawing.Font("微软雅黑", 17.0F);
			prams.brushColor = System.Drawing.Color.White;
			prams.PicWidth = 512;
			prams.PicHeight = 512;
			prams.charWidth = 32;
			prams.charHeight = 32;
			prams.charWidthseek = 0;
			prams.charHeightseek = 0;
			prams.backColor = System.Drawing.Color.Black;
			prams.grid = false;
			prams.dengju = false;
			prams.charSeekX = 0f;//微调画布中字符的横向位置
			prams.charSeekY = 0f;//微调画布中字符的纵向位置
		
		}
		public fonts GetCharInfo(int i)
		{
			return charinfo[i];
		}
		/// <summary>
		/// Sets every field except Noback, which keeps its current value.
		/// </summary>
		public void updata(System.Drawing.Font font, System.Drawing.Color brush, int PicWidth, int PicHeight, int charWidth, int charHeight, int charWidthseek, int charHeightseek, int starx, int stary, System.Drawing.Color backColor, bool grid, bool dengju, bool cht, float charSeekX, float charSeekY,int RenderMode,int TextContrast,float mincharWidth,float outlinew,int diejHeigth)
		{
			//更新所有值。
			prams.font = font;
			prams.brushColor = brush;
			prams.PicWidth = PicWidth;
			prams.PicHeight = PicHeight;
			prams.charWidth = charWidth;
			prams.charHeight = charHeight;
			prams.charWidthseek = charWidthseek;
			prams.charHeightseek = charHeightseek;
			prams.starx = starx;
			prams.stary = stary;
			prams.backColor = backColor;
			prams.grid = grid;
			prams.dengju = dengju;
			prams.cht = cht;
			prams.charSeekX = charSeekX;
			prams.charSeekY = charSeekY;
			prams.RenderMode = RenderMode;
			prams.TextContrast = TextContrast;
			prams.mincharWidth = mincharWidth;
			prams.outlinew = outlinew;
			prams.diejHeigth = diejHeigth;

		}
		/// <summary>
		/// Replaces every setting, Noback included.
		/// </summary>
		public void updata(FontPRAMS fprams)
		{
			prams = fprams;
		}
		/// <summary>
		/// Only the exact strings "Bold" and "Italic" match. Anything else is Regular.
		/// </summary>
		FontStyle GetStyle(string stl)
		{
			if (stl == "Bold") return FontStyle.Bold;
			else if (stl == "Italic") return FontStyle.Italic;
			else return FontStyle.Regular;
		}
		public void LoadConfig(string fname)
		{
			LoadConfig(File.ReadAllBytes(fname));

		}
		/// <summary>
		/// Reads key=value lines, with the encoding detected from a byte order mark. Lines without
		/// '=' are skipped, unknown keys are ignored, and the value is everything after the first
		/// '='. Each font line rebuilds the font from the current one, so name, size and style may
		/// come in any order. Colours are signed ARGB integers. A conversion failure throws and
		/// keeps the lines already applied. diejHeigth and Noback are never read.
		/// </summary>
		public void LoadConfig(byte[] ffdat)
		{
			System.IO.StreamReader sr = new System.IO.StreamReader(new MemoryStream(ffdat), true);
			while (!sr.EndOfStream)
			{
				string line = sr.ReadLine();
				var s = line.IndexOf('=') + 1;
				if (s > 0)
				{
					var vv = line.Substring(s);
					if(line.IndexOf("字体名=")==0)
						prams.font = new System.Drawing.Font(vv, prams.font.Size, prams.font.Style);
					if (line.IndexOf("字体大小=") == 0)
						prams.font = new System.Drawing.Font(prams.font.FontFamily,Convert.ToSingle( vv), prams.font.Style);
					if (line.IndexOf("字体风格=") == 0)
						prams.font = new System.Drawing.Font(prams.font.FontFamily, prams.font.Size, GetStyle( vv));
					if (line.IndexOf("字体颜色=")==0)
						prams.brushColor = Color.FromArgb(Convert.ToInt32(vv));
					if (line.IndexOf("背景色=") == 0)
						prams.backColor = Color.FromArgb(Convert.ToInt32(vv));
					if (line.IndexOf("画布宽度=") == 0)
						prams.PicWidth = Convert.ToInt32(vv);
					if (line.IndexOf("画布高度=") == 0)
						prams.PicHeight =Convert.ToInt32( vv);
					if (line.IndexOf("文字宽度=") == 0)
						prams.charWidth=Convert.ToInt32(vv);
					if (line.IndexOf("文字高度=") == 0)
						prams.charHeight=Convert.ToInt32(vv);
					if (line.IndexOf("宽度偏移=") == 0)
						prams.charWidthseek=Convert.ToInt32(vv);
					if (line.IndexOf("高度偏移=") == 0)
						prams.charHeightseek =Convert.ToInt32( vv);
					if (line.IndexOf("起始坐标X=") == 0)
						prams.starx=Convert.ToInt32(vv);
					if (line.IndexOf("起始坐标Y=") == 0)
						prams.stary=Convert.ToInt32(vv);
					if (line.IndexOf("网格=") == 0)
						prams.grid = Convert.ToBoolean(vv);
					if (line.IndexOf("等距文本=") == 0)
						prams.dengju = Convert.ToBoolean(vv);
					if (line.IndexOf("繁体=") == 0)
						prams.cht = Convert.ToBoolean(vv);
					if(line.IndexOf("文字间距X=")==0)
						prams.charSeekX =Convert.ToSingle(vv);
					if (line.IndexOf("文字间距Y=") == 0)
						prams.charSeekY = Convert.ToSingle(vv);
					if (line.IndexOf("渲染模式=") == 0)
						prams.RenderMode = Convert.ToInt32(vv);
					if (line.IndexOf("对比值=") == 0)
						prams.TextContrast = Convert.ToInt32(vv);
					if (line.IndexOf("最小宽度=") == 0)
						prams.mincharWidth = Convert.ToSingle(vv);
					if (line.IndexOf("边框大小=") == 0)
						prams.outlinew = Convert.ToSingle(vv);
				}
			}
			sr.Close();
		}
		/// <summary>
		/// starx, stary, dengju, outlinew and the other fields not passed in stay zero or false.
		/// </summary>
		public BuildeFont(System.Drawing.Font font, System.Drawing.Color brush, int PicWidth, int PicHeight, int charWidth, int charHeight, int charWidthseek, int charHeightseek, System.Drawing.Color backColor, bool grid,int charSeekX,int charSeekY)
		{
			//初始化中直接更新所有值。
			prams.font = font;
			prams.brushColor = brush;
			prams.PicWidth = PicWidth;
			prams.PicHeight = PicHeight;
			prams.charWidth = charWidth;
			prams.charHeight = charHeight;
			prams.charWidthseek = charWidthseek;
			prams.charHeightseek = charHeightseek;
			prams.backColor = backColor;
			prams.grid = grid;
			prams.charSeekX = charSeekX;
			prams.charSeekY = charSeekY;
		}
		public void ResetCharCode()
		{
			for (int i = 0; i < charinfo.Length; i++)
			{
				// Sets each code back to the first character of the recorded text.
				charinfo[i].transcode = charinfo[i].text.ToCharArray()[0];
			}
		}
		/// <summary>
		/// A Fisher–Yates shuffle of the existing codes, so every code, duplicates included,
		/// survives in a new order.
		/// </summary>
		public void RandomCharCode()
		{
			List<int> newcodes =new List<int>();

			for (int i = 0; i < charinfo.Length; i++)
			{
				newcodes.Add(charinfo[i].transcode);
			}
			Random tem = new Random();
			
			for (int i = newcodes.Count - 1; i > 0; i--)
			{
				int j = tem.Next(i + 1);
				int t = newcodes[i];
				newcodes[i] = newcodes[j];
				newcodes[j] = t;
			}
			for (int i = 0; i < charinfo.Length; i++)
			{
				charinfo[i].transcode = newcodes[i];
			}
		}
		public void DownTransCode(int StartCode)
		{
			for (int i = 0; i < charinfo.Length; i++)
			{
				// Consecutive codes: with StartCode 0x100, entry 5 becomes 0x105.
				charinfo[i].transcode =i+StartCode;
			}

		}

		public void SaveTransCode(string fname)
		{
			StreamWriter sw = new StreamWriter(fname);

			for (int i = 0; i < charinfo.Length; i++)
			{
				// One line per entry: text, the code as at least four uppercase hex digits, then
				// the code cast to a char, separated by tabs.
				sw.WriteLine("{0}\t{2}\t{1}", charinfo[i].text,(char)( charinfo[i].transcode),charinfo[i].transcode.ToString("X4"));
			}
			sw.Flush();
			sw.Close();
		}
		public string ReadFontChars(string fname)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(File.ReadAllBytes(fname)));
			// A 32-bit count sits at byte 16. Each record is a 32-bit code followed by 32 skipped
			// bytes, a 36-byte stride. The cast keeps only the low 16 bits of the code.
			br.BaseStream.Position = 16;
			int len = br.ReadInt32();
			char[] chars = new char[len];
			for (int i = 0; i < len; i++)
			{
				chars[i] = (char)br.ReadInt32();//不支持非字符
				br.BaseStream.Position += 32;
			}
			br.Close();
			return new string(chars);
		}
	}

}
