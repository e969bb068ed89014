// Stand-in for the Root.Reports PDF library: the members PDFList and PDFDetail call. A report is laid
// out in millimetres on A4 pages (flow and table layout managers fill containers and ask for new ones
// when full) and written as a PDF through PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Root.Reports
{
	/// <summary>
	/// Lays out report objects in millimetre coordinates on pages and renders them as a PDF through
	/// PDFsharp, which is sent to an HTTP response. Creating a Page appends it to its Report,
	/// numbers it from 1 and makes it page_Cur. Containers, pages included, keep each object with a
	/// position and an alignment, and when drawn they shift it by its measured width and font size.
	/// FlowLayoutManager and TableLayoutManager place objects from the top down and raise
	/// eNewContainer when the next one would pass the container's height. The flow handler has to
	/// call SetContainer, because Add then places into whatever container is current. A table row
	/// is held until NewRow or Dispose commits it, with its cells wrapped word by word to the
	/// column width less padding, and each new table container opens with the header row. Font and
	/// pen sizes given in points are converted at 25.4/72 mm per point, and ResponsePDF draws every
	/// page from its top left corner before ending the response.
	/// </summary>
	public class Report
	{
		internal readonly List<Page> Pages = new List<Page>();
		public Page page_Cur;
		public IEnumerable enum_Page { get { return Pages.ToArray(); } }
		public int iPageCount { get { return Pages.Count; } }
	}

	public class FontDef
	{
		internal readonly string Name;
		public FontDef(Report AReport, string AName) { Name = AName; }
	}

	public class FontProp
	{
		internal readonly FontDef Def;
		internal readonly double SizeMM;
		internal readonly Color Color;
		public bool bBold;

		public FontProp(FontDef AFontDef, double ASizePoint) : this(AFontDef, ASizePoint * 25.4 / 72, Color.Black, 0) { }
		internal FontProp(FontDef AFontDef, double ASizeMM, Color AColor, int AUnused) { Def = AFontDef; SizeMM = ASizeMM; Color = AColor; }

		public double rLineFeedMM { get { return SizeMM * 1.2; } }

		internal XFont Font(bool ABold) { return new XFont(Def.Name, SizeMM * 72 / 25.4, ABold ? XFontStyleEx.Bold : XFontStyleEx.Regular); }
	}

	public class FontPropMM : FontProp
	{
		public FontPropMM(FontDef AFontDef, double ASizeMM) : base(AFontDef, ASizeMM, Color.Black, 0) { }
		public FontPropMM(FontDef AFontDef, double ASizeMM, Color AColor) : base(AFontDef, ASizeMM, AColor, 0) { }
	}

	public class PenProp
	{
		internal readonly double WidthMM;
		internal readonly Color Color;
		public PenProp(Report AReport, double AWidthPoint, Color AColor) : this(AWidthPoint * 25.4 / 72, AColor) { }
		internal PenProp(double AWidthMM, Color AColor) { WidthMM = AWidthMM; Color = AColor; }
	}

	public class PenPropMM : PenProp
	{
		public PenPropMM(Report AReport, double AWidthMM, Color AColor) : base(AWidthMM, AColor) { }
	}

	public class BrushProp
	{
		internal readonly Color Color;
		public BrushProp(Report AReport, Color AColor) { Color = AColor; }
	}

	/// <summary>Something drawn on a page or in a container.</summary>
	public abstract class RepObj
	{
		internal abstract double HeightMM { get; }
		internal abstract double WidthMM { get; }
		// Draws with (AX, AY) the left end of the baseline (strings) or the top left corner.
		internal abstract void Draw(XGraphics AGraphics, double AX, double AY);
	}

	public class RepString : RepObj
	{
		internal readonly FontProp FontProp;
		internal readonly bool Bold;
		internal readonly string Text;

		public RepString(FontProp AFontProp, string AText) { FontProp = AFontProp; Bold = AFontProp.bBold; Text = AText ?? ""; }

		internal override double HeightMM { get { return FontProp.rLineFeedMM; } }
		internal override double WidthMM { get { return Measure(FontProp, Bold, Text); } }

		internal override void Draw(XGraphics AGraphics, double AX, double AY)
		{
			AGraphics.DrawString(Text, FontProp.Font(Bold), new XSolidBrush(XColor.FromArgb(FontProp.Color.ToArgb())), Pt(AX), Pt(AY), XStringFormats.BaseLineLeft);
		}

		internal static XGraphics MeasureContext;

		internal static double Measure(FontProp AFontProp, bool ABold, string AText)
		{
			RT.Init();
			if (MeasureContext == null)
				MeasureContext = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
			return MeasureContext.MeasureString(AText, AFontProp.Font(ABold)).Width * 25.4 / 72;
		}

		internal static double Pt(double AMM) { return AMM * 72 / 25.4; }
	}

	public class RepLineMM : RepObj
	{
		private readonly PenProp FPen;
		private readonly double FX, FY;

		public RepLineMM(PenProp APen, double AX, double AY) { FPen = APen; FX = AX; FY = AY; }

		internal override double HeightMM { get { return FY; } }
		internal override double WidthMM { get { return FX; } }

		internal override void Draw(XGraphics AGraphics, double AX, double AY)
		{
			XPen vPen = new XPen(XColor.FromArgb(FPen.Color.ToArgb()), RepString.Pt(FPen.WidthMM));
			AGraphics.DrawLine(vPen, RepString.Pt(AX), RepString.Pt(AY), RepString.Pt(AX + FX), RepString.Pt(AY + FY));
		}
	}

	/// <summary>Objects placed at positions in millimetres, each with its alignment.</summary>
	public abstract class Container : RepObj
	{
		private class Item { public double X, Y, AlignH, AlignV; public RepObj Obj; }
		private readonly List<Item> FItems = new List<Item>();
		public double rWidthMM;
		public double rHeightMM;

		internal override double HeightMM { get { return rHeightMM; } }
		internal override double WidthMM { get { return rWidthMM; } }

		// AAlignH: 0 left, 0.5 centre, 1 right of AX. AAlignV: 0 AY is the top, 1 AY is the baseline.
		internal void Place(double AX, double AY, double AAlignH, double AAlignV, RepObj AObj)
		{
			FItems.Add(new Item { X = AX, Y = AY, AlignH = AAlignH, AlignV = AAlignV, Obj = AObj });
		}

		public void AddMM(double AX, double AY, RepObj AObj) { Place(AX, AY, 0, AObj is RepString ? 1 : 0, AObj); }

		internal override void Draw(XGraphics AGraphics, double AX, double AY)
		{
			foreach (Item vItem in FItems)
			{
				double vX = AX + vItem.X - vItem.AlignH * vItem.Obj.WidthMM;
				double vY = AY + vItem.Y;
				RepString vString = vItem.Obj as RepString;
				if (vString != null && vItem.AlignV == 0)
					vY += vString.FontProp.SizeMM;
				vItem.Obj.Draw(AGraphics, vX, vY);
			}
		}
	}

	public class StaticContainer : Container
	{
		public StaticContainer() { }
	}

	public class StaticContainerMM : StaticContainer
	{
		public StaticContainerMM(double AWidthMM, double AHeightMM) { rWidthMM = AWidthMM; rHeightMM = AHeightMM; }
	}

	public class Page : Container
	{
		private readonly Report FReport;
		public readonly int iPageNo;

		public Page(Report AReport)
		{
			FReport = AReport;
			AReport.Pages.Add(this);
			AReport.page_Cur = this;
			iPageNo = AReport.Pages.Count;
			rWidthMM = 210;
			rHeightMM = 297;
		}

		public void SetLandscape() { rWidthMM = 297; rHeightMM = 210; }

		public void AddLT_MM(double AX, double AY, RepObj AObj) { Place(AX, AY, 0, 0, AObj); }
		public void AddRT_MM(double AX, double AY, RepObj AObj) { Place(AX, AY, 1, 0, AObj); }
		public void AddCT_MM(double AX, double AY, RepObj AObj) { Place(AX, AY, 0.5, 0, AObj); }
		public void AddRightMM(double AX, double AY, RepObj AObj) { Place(AX, AY, 1, 1, AObj); }
		public void AddCenteredMM(double AY, RepObj AObj) { Place(rWidthMM / 2, AY, 0.5, 1, AObj); }
	}

	/// <summary>Puts objects one under the other in a container and asks for a new one when it is full.</summary>
	public class FlowLayoutManager
	{
		public class NewContainerEventArgs : EventArgs
		{
			public readonly FlowLayoutManager flm;
			internal NewContainerEventArgs(FlowLayoutManager AFlm) { flm = AFlm; }
		}
		public delegate void NewContainerEventHandler(object oSender, NewContainerEventArgs ea);
		public event NewContainerEventHandler eNewContainer;

		private Container FContainer;
		private double FY;

		public void NewContainer() { eNewContainer(this, new NewContainerEventArgs(this)); }
		public void SetContainer(Container AContainer) { FContainer = AContainer; FY = 0; }

		public void Add(RepObj AObj)
		{
			if (FContainer == null || FY + AObj.HeightMM > FContainer.rHeightMM) NewContainer();
			FContainer.Place(0, FY, 0, 0, AObj);
		}

		public void NewLineMM(double AHeightMM) { FY += AHeightMM; }
	}

	public class TlmBase : IDisposable
	{
		public enum TextMode { SingleLine, MultiLine }

		public class CellDef
		{
			public double rAlignH;
			public double rAlignV;
			public PenProp pp_LineBottom;
			public TextMode textMode;
		}

		public class NewContainerEventArgs : EventArgs
		{
			public readonly Container container;
			internal NewContainerEventArgs(Container AContainer) { container = AContainer; }
		}
		public delegate void NewContainerEventHandler(object oSender, NewContainerEventArgs ea);
		public event NewContainerEventHandler eNewContainer;

		internal void RaiseNewContainer(Container AContainer) { eNewContainer(this, new NewContainerEventArgs(AContainer)); }

		public virtual void Dispose() { }
	}

	/// <summary>A table: a header row heads every container, cell text wraps inside its column.</summary>
	public class TableLayoutManager : TlmBase
	{
		private const double PADDING = 1;

		public class Column
		{
			internal string Header;
			internal double WidthMM;
			public CellDef cellDef = new CellDef();
		}

		public class ColumnMM : Column
		{
			public ColumnMM(TableLayoutManager ATlm, string AHeader, double AWidthMM) { Header = AHeader; WidthMM = AWidthMM; ATlm.FColumns.Add(this); }
		}

		public CellDef headerCellDef = new CellDef();
		public CellDef cellDef = new CellDef();
		private readonly FontProp FHeaderFont;
		private readonly List<Column> FColumns = new List<Column>();
		private RepString[] FRow;
		private Container FContainer;
		private double FY;

		public TableLayoutManager(FontProp AHeaderFont) { FHeaderFont = AHeaderFont; }

		public void NewRow() { CommitRow(); FRow = new RepString[FColumns.Count]; }
		public void Add(int AColumn, RepString AString) { FRow[AColumn] = AString; }
		public override void Dispose() { CommitRow(); if (FContainer == null) StartContainer(); }

		private void CommitRow()
		{
			if (FRow == null) return;
			for (int i = 0; i < FColumns.Count; i++)
				if (FRow[i] == null) FRow[i] = new RepString(FHeaderFont, "");
			List<string>[] vLines;
			double vHeight = LayoutRow(FRow, false, out vLines);
			if (FContainer == null || FY + vHeight > FContainer.rHeightMM) StartContainer();
			PlaceRow(vLines, FRow, vHeight, cellDef, false);
			FRow = null;
		}

		private void StartContainer()
		{
			StaticContainer vContainer = new StaticContainer();
			foreach (Column vColumn in FColumns) vContainer.rWidthMM += vColumn.WidthMM;
			RaiseNewContainer(vContainer);
			FContainer = vContainer;
			FY = 0;
			RepString[] vHeaders = new RepString[FColumns.Count];
			for (int i = 0; i < FColumns.Count; i++) vHeaders[i] = new RepString(FHeaderFont, FColumns[i].Header);
			List<string>[] vLines;
			double vHeight = LayoutRow(vHeaders, true, out vLines);
			PlaceRow(vLines, vHeaders, vHeight, headerCellDef, true);
		}

		// Wraps each cell inside its column (header cells always wrap) and gives the row's height.
		private double LayoutRow(RepString[] ACells, bool AHeader, out List<string>[] ALines)
		{
			ALines = new List<string>[FColumns.Count];
			double vHeight = 0;
			for (int i = 0; i < FColumns.Count; i++)
			{
				ALines[i] = Wrap(ACells[i], FColumns[i].WidthMM - 2 * PADDING, AHeader ? TextMode.MultiLine : FColumns[i].cellDef.textMode);
				vHeight = Math.Max(vHeight, ALines[i].Count * ACells[i].FontProp.rLineFeedMM + 2 * PADDING);
			}
			return vHeight;
		}

		private void PlaceRow(List<string>[] ALines, RepString[] ACells, double AHeight, CellDef ARowDef, bool AHeader)
		{
			double vX = 0;
			for (int i = 0; i < FColumns.Count; i++)
			{
				double vAlignH = AHeader ? ARowDef.rAlignH : FColumns[i].cellDef.rAlignH;
				double vWidth = FColumns[i].WidthMM - 2 * PADDING;
				double vY = FY + PADDING;
				foreach (string vLine in ALines[i])
				{
					FContainer.Place(vX + PADDING + vAlignH * vWidth, vY, vAlignH, 0, new RepString(ACells[i].FontProp, vLine));
					vY += ACells[i].FontProp.rLineFeedMM;
				}
				vX += FColumns[i].WidthMM;
			}
			FY += AHeight;
			PenProp vPen = AHeader ? new PenProp(0.3, Color.Black) : ARowDef.pp_LineBottom;
			if (vPen != null) FContainer.Place(0, FY, 0, 0, new RepLineMM(vPen, vX, 0));
		}

		private static List<string> Wrap(RepString ACell, double AWidthMM, TextMode AMode)
		{
			List<string> vLines = new List<string>();
			if (AMode != TextMode.MultiLine) { vLines.Add(ACell.Text); return vLines; }
			foreach (string vParagraph in ACell.Text.Replace("\r", "").Split('\n'))
			{
				string vLine = "";
				foreach (string vWord in vParagraph.Split(' '))
				{
					string vTry = vLine == "" ? vWord : vLine + " " + vWord;
					if (vLine != "" && RepString.Measure(ACell.FontProp, ACell.Bold, vTry) > AWidthMM)
					{
						vLines.Add(vLine);
						vLine = vWord;
					}
					else
						vLine = vTry;
				}
				vLines.Add(vLine);
			}
			return vLines;
		}
	}

	public class RT
	{
		internal static void Init()
		{
			if (GlobalFontSettings.FontResolver == null)
				GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
		}

		/// <summary>Sends the report to the browser as a PDF and ends the response.</summary>
		public static void ResponsePDF(Report AReport, HttpResponse AResponse)
		{
			Init();
			PdfDocument vDocument = new PdfDocument();
			foreach (Page vPage in AReport.Pages)
			{
				PdfPage vPdfPage = vDocument.AddPage();
				vPdfPage.Width = XUnit.FromMillimeter(vPage.rWidthMM);
				vPdfPage.Height = XUnit.FromMillimeter(vPage.rHeightMM);
				using (XGraphics vGraphics = XGraphics.FromPdfPage(vPdfPage))
					vPage.Draw(vGraphics, 0, 0);
			}
			MemoryStream vStream = new MemoryStream();
			vDocument.Save(vStream, false);
			AResponse.Clear();
			AResponse.ContentType = "application/pdf";
			AResponse.BinaryWrite(vStream.ToArray());
			AResponse.End();
		}
	}
}
