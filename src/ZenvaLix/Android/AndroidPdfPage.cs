/*
 * Wraps one native page of a Document owned by AndroidPdfDoc and offers rendering, character-level
 * text queries, selection, highlighting and content insertion. Character rectangles are read as
 * left, bottom, right and top in page points with y growing upward, and Height minus y flips them
 * for callers who work top-down. Text methods call InitObjs first so that the page's object list
 * is started, and the writing methods also require ZenvaLixConfigure.EnterpriseLicense. Selection
 * indices are inclusive, hence the +1 whenever a string is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework;
using Android.Runtime;
using Com.Radaee.Pdf;
using System.Threading;

namespace ZenvaLix.Android
{
	[Preserve(AllMembers = true)]
	[IxvelioModuleAttributeIoC(SpecificType = typeof(ICorePdfPage))]
	public class AndroidPdfPage : ICorePdfPage
	{
		private Document document;
		private bool objsInited = false;
		public Page NativePage { get; private set; }
		public ICorePdfSel Selection { get; private set; }
		public ICorePdfDoc Document { get; private set; }
		public SemaphoreSlim semaphore;

		/// <summary>
		/// ObjsStart runs here, but objsInited stays false, so the first InitObjs call starts the
		/// object list again.
		/// </summary>
		public AndroidPdfPage(Document doc, int number)
		{
			document = doc;
			Number = number;
			NativePage = document.GetPage(Number);
			NativePage?.ObjsStart();
			Selection = new AndroidPdfSel();
			semaphore = new SemaphoreSlim(1);
		}

		public void Dispose()
		{
			if (Selection != null)
			{
				Selection.Dispose();
				Selection = null;
			}

			if (NativePage != null)
			{
				NativePage.Close();
				NativePage.Dispose();
				NativePage = null;
			}

			// The Document is only dereferenced, not closed, because AndroidPdfDoc holds and
			// closes it.
			document = null;
		}

		public int Number { get; private set; }

		/// <summary>
		/// Get Width in Points[1/72 inch]
		/// </summary>
		public int Width
		{
			get
			{
				return (int)document.GetPageWidth(Number);
			}
		}

		/// <summary>
		/// Get Height in Points[1/72 inch]
		/// </summary>
		public int Height
		{
			get
			{
				return (int)document.GetPageHeight(Number);
			}
		}

		public Task<object> DrawArea(ICoreRect rect, float scale)
		{
			if (scale <= 0)
				return null;

			var area = rect;
			return Task.Run<object>(() =>
			{
				var page = NativePage;
				if (page == null || Height <= 0)
					return null;

				if (!page.RenderIsFinished())
					page.RenderCancel();

				// Adding 0.5 rounds to the nearest pixel: width 100.3 at scale 1.5 gives 150.45,
				// plus 0.5, so 150.
				var pW = (int)(area.Width * scale + 0.5f);
				var pH = (int)(area.Height * scale + 0.5f);

				// The negative y scale flips the upward page axis, and the offsets move the area's
				// top-left corner, given top-down, to the bitmap origin: with Height 792, area.Y
				// 100 and scale 2 the vertical offset is (792 - 100) * 2 = 1384.
				var matrix = new Matrix(scale, -scale, -(area.X * scale), (Height * scale) - (area.Y * scale));
				global::Android.Graphics.Bitmap bmp = global::Android.Graphics.Bitmap.CreateBitmap(pW, pH, global::Android.Graphics.Bitmap.Config.Argb8888);
				bmp.EraseColor((int)global::Android.Graphics.Color.White);
				page.RenderPrepare(bmp);
				page.RenderToBmp(bmp, matrix);

				return bmp;
			});
		}

		private bool InitObjs()
		{
			if (objsInited)
				return true;

			if (NativePage != null)
			{
				NativePage.ObjsStart(); ;
				objsInited = true;
			}

			return objsInited;
		}

		public Task<ICoreRect> ObjectRect(int index)
		{
			if (!InitObjs())
				return null;

			return Task.Run(() =>
			{
				AndroidRect r = new AndroidRect();
				GetRectOfChar(index, r);
				return r as ICoreRect;
			});
		}

		public Task<int> ObjectsCount()
		{
			InitObjs();
			return Task.FromResult(NativePage.ObjsGetCharCount());
		}

		public Task<List<ICorePdfWord>> Words(int from, int to)
		{
			InitObjs();
			var listTextToConvert = new List<ICorePdfWord>();
			AndroidPdfWord returnedWord = null;

			int wordStart;
			int wordEnd;
			var rectLast = new float[4];
			var rectFirst = new float[4];
			// Each pass grows character i to its whole word, so from and to are character indices,
			// not word indices.
			for (var i = from; i < to; i++)
			{
				wordStart = NativePage.ObjsAlignWord(i, -1);
				wordEnd = NativePage.ObjsAlignWord(i, 1);
				// Moving i to the word's last character lets the loop's i++ go on with the
				// character after that word.
				i = wordEnd;
				NativePage.ObjsGetCharRect(wordStart, rectFirst);
				NativePage.ObjsGetCharRect(wordEnd, rectLast);
				returnedWord = new AndroidPdfWord();
				returnedWord.InitPosition = wordStart;
				returnedWord.EndPosition = wordEnd;
				returnedWord.Text = NativePage.ObjsGetString(returnedWord.InitPosition, returnedWord.EndPosition + 1);
				// The word box starts at the first character's left edge and top (flipped to
				// Height minus top), runs to the last character's right edge, and takes its height
				// from the first character only.
				returnedWord.Rect = new AndroidRect((int)rectFirst[0], (int)(Height - rectFirst[3]), (int)(rectLast[2] - rectFirst[0]), (int)(rectFirst[3] - rectFirst[1]));

				// Words that are empty or only a space, a newline or a carriage return are
				// dropped, but the loop has still passed over their characters.
				if (string.IsNullOrEmpty(returnedWord.Text) || returnedWord.Text == "" || returnedWord.Text == " " || returnedWord.Text == "\n" || returnedWord.Text == "\r")
					continue;

				listTextToConvert.Add(returnedWord);
			}

			return Task.FromResult(listTextToConvert);
		}

		public Task<ICorePdfSel> Select(ICorePoint start, ICorePoint end)
		{
			if (!InitObjs())
				return null;

			var pH = Height;
			return Task.Run(() =>
			{
				// Top-down caller points are flipped into page coordinates; if the user dragged
				// backwards the two indices are swapped, and both ends are then widened to whole
				// words.
				var points = new float[] { start.X, pH - start.Y };
				var initChar = NativePage.ObjsGetCharIndex(points);
				points[0] = end.X;
				points[1] = pH - end.Y;
				var endChar = NativePage.ObjsGetCharIndex(points);

				if (initChar > endChar)
				{
					var temp = initChar;
					initChar = endChar;
					endChar = temp;
				}

				initChar = NativePage.ObjsAlignWord(initChar, -1);
				endChar = NativePage.ObjsAlignWord(endChar, 1);
				return new AndroidPdfSel(){StartIndex = initChar, EndIndex = endChar} as ICorePdfSel;
			});
		}

		public Task<object> DrawSelection(ICorePdfSel selection, string color, float scale)
		{
			if (selection == null || selection.StartIndex < 0 || selection.EndIndex < 0)
				return null;

			if (!InitObjs())
				return null;

			return Task.Run(() =>
			{
				var androidSelection = (AndroidPdfSel)selection;

				// The overlay covers the whole page at the given scale, not only the selected
				// text.
				global::Android.Graphics.Bitmap bmp = global::Android.Graphics.Bitmap.CreateBitmap((int)(this.Width * scale), (int)(this.Height * scale), global::Android.Graphics.Bitmap.Config.Argb4444);
				global::Android.Graphics.Canvas gr = new global::Android.Graphics.Canvas(bmp);
				global::Android.Graphics.Paint paint = new global::Android.Graphics.Paint();
				paint.Color = global::Android.Graphics.Color.ParseColor(color);
				paint.SetStyle(global::Android.Graphics.Paint.Style.Fill);

				var rect = new float[4];
				var rect1 = new float[4];
				var rect2 = new float[4];
				NativePage.ObjsGetCharRect(androidSelection.StartIndex, rect);
				rect1[0] = rect[0];
				rect1[1] = rect[1];
				rect1[2] = rect[2];
				rect1[3] = rect[3];
				for (var i = selection.StartIndex + 1; i <= selection.EndIndex; i++)
				{
					NativePage.ObjsGetCharRect(i, rect);
					// Half the character height is the gap allowed between neighbours: with height
					// 10, a run ending at x 100 still takes in a character that starts at x 104,
					// because 105 > 104.
					float tolerance = ((rect[3] - rect[1]) / 2);
					// A character joins the run only when its bottom and top match the run
					// exactly, so another line or another size starts a new box.
					if (rect1[1] == rect[1] && rect1[3] == rect[3] && rect1[2] + tolerance > rect[0] && rect1[0] - tolerance < rect[2])
					{
						if (rect1[0] > rect[0])
							rect1[0] = rect[0];
						if (rect1[2] < rect[2])
							rect1[2] = rect[2];
					}
					else
					{
						// The finished run is flipped to top-down, scaled to bitmap pixels and
						// drawn, and the current character then starts a new run.
						rect2[0] = rect1[0] * scale;
						rect2[1] = ((Height - rect1[3]) * scale);
						rect2[2] = rect1[2] * scale;
						rect2[3] = ((Height - rect1[1]) * scale);
						gr.DrawRect(rect2[0], rect2[1], rect2[2], rect2[3], paint);

						rect1[0] = rect[0];
						rect1[1] = rect[1];
						rect1[2] = rect[2];
						rect1[3] = rect[3];
					}
				}

				rect2[0] = rect1[0] * scale;
				rect2[1] = ((Height - rect1[3]) * scale);
				rect2[2] = rect1[2] * scale;
				rect2[3] = ((Height - rect1[1]) * scale);
				gr.DrawRect(rect2[0], rect2[1], rect2[2], rect2[3], paint);
				gr.Dispose();
				return Task.FromResult<object>(bmp);
			});
		}

		public Task<string> TextFromSelection(ICorePdfSel selection)
		{
			if (!InitObjs())
				return null;

			var androidSelection = (AndroidPdfSel)selection;
			if (androidSelection.StartIndex < 0 || androidSelection.EndIndex < 0)
				return null;

			return Task.FromResult(NativePage.ObjsGetString(androidSelection.StartIndex, androidSelection.EndIndex + 1));
		}

		public void GetRectOfChar(int index, ICoreRect rect)
		{
			if (!InitObjs())
				return;

			var rectNativeScale = new float[4];
			NativePage.ObjsGetCharRect(index, rectNativeScale);

			rect.Width = (int)(rectNativeScale[2] - rectNativeScale[0]);
			rect.Height = (int)(rectNativeScale[3] - rectNativeScale[1]);
			rect.X = (int)rectNativeScale[0];
			// Height minus bottom minus box height equals Height minus top: with Height 792,
			// bottom 700 and top 712 the box is 12 high and Y is 80.
			rect.Y = (int)(Height - rectNativeScale[1] - rect.Height);
		}

		public bool RenderIsFinished()
		{
			if (NativePage == null)
				return false;
			return NativePage.RenderIsFinished();
		}	

		public void RenderCancel()
		{
			NativePage?.RenderCancel();
		}

		public Task<ICorePdfAnnotation> AddHighlight(ICorePdfSel selection, string color)
		{
			if (!InitObjs())
				return Task.FromResult<ICorePdfAnnotation>(null);

			var convertedColor = global::Android.Graphics.Color.ParseColor(color);
			// The markup annotation covers the selection's character range; if NativePage is null,
			// added is null, and the == true test treats that as failure.
			var added = NativePage?.AddAnnotMarkup(selection.StartIndex, selection.EndIndex, 0, convertedColor.ToArgb());
			ICorePdfAnnotation returnedAnnotation = null;
			if (added == true)
			{
				Com.Radaee.Pdf.Page.Annotation annotation = NativePage?.GetAnnot(NativePage.AnnotCount - 1);
				if (annotation != null)
					returnedAnnotation = new AndroidPdfAnnotationWrapper(annotation, NativePage);
			}

			return Task.FromResult(returnedAnnotation);
		}

		public Task<bool> InsertContent(string content, int objIndex)
		{
			if (!InitObjs() || NativePage == null)
				return Task.FromResult(false);

			if(!ZenvaLixConfigure.EnterpriseLicense)
				return Task.FromResult(false);
			
			var charRect = new float[4];
			NativePage.ObjsGetCharRect(objIndex, charRect);

			var content1 = new PageContent();
			// An Arial CID font is created on the document and registered as a page resource
			// before the text block uses it at size 21.
			Document.DocFont font = document.NewFontCID("Arial", 0);
			ResFont fontRes = NativePage.AddResFont(font);

			content1.TextBegin();
			content1.TextSetFont(fontRes, 21);
			content1.SetFillColor(0x00FFFFFF);
			content1.SetStrokeColor(0x00FFFFFF);
			content1.TextMove(charRect[0], charRect[3]);
			content1.DrawText(content);
			content1.TextEnd();

			return Task.FromResult(NativePage.AddContent(content1, true));
		}

		public Task<bool> AssignContent(string content)
		{
			return InsertContent(content, 0);
		}

		/// <summary>
		/// Places line annotations one unit long on a 12 by 12 grid, with rows counted down from
		/// the top edge: one in row 1 at the column of the day digit plus one, then one in row 2
		/// for each decimal digit of data, each digit shifted by the day digit modulo 10, plus one.
		/// </summary>
		public Task<bool> AssignContentWithDots(int data)
		{
			if (!InitObjs() || NativePage == null)
				return Task.FromResult(false);

			if (!ZenvaLixConfigure.EnterpriseLicense)
				return Task.FromResult(false);

			var wHeight = 12;
			var wWidth = Width / wHeight;
			var wH = Height / wHeight;
			var addAnnotColor = 0x30000000;
			float[] init = new float[2];
			float[] end = new float[2];
			var dayNumeric = Convert.ToInt16(DateTime.Now.Day.ToString().ToCharArray().Last().ToString());
			var dataToCheck = 2;
			init[0] = (dayNumeric + 1) * wWidth;
			init[1] = Height - (1 * wH);
			end[0] = init[0] + 1;
			end[1] = init[1];
			NativePage.AddAnnotLine(init, end, 0, 0, 1, addAnnotColor, addAnnotColor);

			foreach (var item in data.ToString())
			{
				// With day 17 the day digit is 7; for data 35, digit 3 lands in column (3 + 7 -
				// 10) + 1 = 1 and digit 5 in column 3, both in row 2 because dataToCheck never
				// changes.
				var itemConverted = Convert.ToInt16(item.ToString()) + dayNumeric;
				if (itemConverted >= 10)
					itemConverted -= 10;
				itemConverted += 1;
				init[0] = (itemConverted) * wWidth;
				init[1] = Height - (dataToCheck * wH);
				end[0] = init[0] + 1;
				end[1] = init[1];
				NativePage.AddAnnotLine(init, end, 0, 0, 1, addAnnotColor, addAnnotColor);
			}

			return Task.FromResult(true);
		}

		public Task<bool> InsertContentRandomPosition(string content)
		{
			if (!InitObjs() || NativePage == null)
				return Task.FromResult(false);

			if (!ZenvaLixConfigure.EnterpriseLicense)
				return Task.FromResult(false);

			var rand = new Random();
			var charAmount = NativePage.ObjsGetCharCount();
			// Random.Next returns an index from 0 up to the character count minus one, and 0 when
			// the page has no characters.
			var objIndex = rand.Next(charAmount);
			return InsertContent(content, objIndex);
		}
	}
}
