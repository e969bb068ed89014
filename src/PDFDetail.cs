/*
 * Builds a portrait PDF that lists text fields one after another with Root.Reports. Callers add
 * rows with AddField, call CreatePDF once and then take the report from getPDF. CreatePDF lays the
 * rows out through a flow layout manager, which raises flm_NewContainer each time it needs a new
 * page; the page number is added to every page at the end.
 */
using System.Drawing;
using System.Collections;
using System.Web;

namespace BugBye
{
	public class PDFDetail
	{
		/// <summary>
		/// Page sizes and margins are in millimetres. The body area is PAGEWIDTH wide and sits
		/// HORIZONTALMARGIN from the left edge.
		/// </summary>
		private const double PAGEWIDTH = 200.2;
		private const double PAGEHEIGHT = 287.3;
		private const double VERTICALMARGIN = 5;
		private const double HORIZONTALMARGIN = 5;
		private const double DATEMARGIN = 2;
		private Root.Reports.Report FPDF;
		private Root.Reports.FontDef FFontDefTitle;
		private Root.Reports.FontPropMM FFontPropTitle;
		private Root.Reports.FontPropMM FFontPropBody;
		private Root.Reports.Page FPage;
		private Root.Reports.PenPropMM FPen;
		private Root.Reports.BrushProp FBrushTitle;
		private Root.Reports.BrushProp FBrushBody;
		private string FReportTitle;
		private ArrayList FRows;

		public PDFDetail(string AReportTitle)
		{
			FPDF = new Root.Reports.Report();
			FFontDefTitle = new Root.Reports.FontDef(FPDF, "Arial");
			FFontPropTitle = new Root.Reports.FontPropMM(FFontDefTitle, 4, Color.Black);
			FFontPropTitle.bBold = true;
			FFontPropBody = new Root.Reports.FontPropMM(FFontDefTitle, 3, Color.Black);
			FPen = new Root.Reports.PenPropMM(FPDF, 0.3, Color.Black);
			FBrushTitle = new Root.Reports.BrushProp(FPDF, Color.Silver); 
			FBrushBody = new Root.Reports.BrushProp(FPDF, Color.Transparent); 
			FRows = new ArrayList();
			FReportTitle = AReportTitle;
		}

		/// <summary>
		/// Rows are only stored here; nothing is drawn until CreatePDF runs, so AddField calls
		/// after CreatePDF do not appear in the output.
		/// </summary>
		public void AddField(string AText, bool ABold)
		{
			TRowDef rRow;
			rRow.Bold = ABold;
			rRow.RowText = AText;
			FRows.Add(rRow);
		}

		public void CreatePDF()
		{
			TRowDef rRow;
			int i;
			Root.Reports.FlowLayoutManager flm = new Root.Reports.FlowLayoutManager();

			flm.eNewContainer += new Root.Reports.FlowLayoutManager.NewContainerEventHandler(flm_NewContainer);
			// Opening the first container explicitly creates page 1, with its title, before any
			// row is added.
			flm.NewContainer();

			for (i = 0; i < FRows.Count; i++)
			{
				rRow = (TRowDef) FRows[i];

				FFontPropBody.bBold = rRow.Bold;
				flm.Add(new Root.Reports.RepString(FFontPropBody, rRow.RowText));
				flm.NewLineMM(FFontPropBody.rLineFeedMM);

				//underlining the description
				flm.Add(new Root.Reports.RepLineMM(FPen, PDFDetail.PAGEWIDTH, 0));
				flm.NewLineMM(FFontPropBody.rLineFeedMM);
			}

			// Page numbers are added only after all rows are laid out, because iPageCount is final
			// only at that point.
			foreach (Root.Reports.Page p in FPDF.enum_Page)
			{
				//page number, under the body of the page
				p.AddRightMM(185, PDFDetail.PAGEHEIGHT + PDFDetail.VERTICALMARGIN, new Root.Reports.RepString(FFontPropBody, p.iPageNo.ToString() + " / " + FPDF.iPageCount.ToString()));
			}
		}

		/// <summary>
		/// The body container on every page ends at the same bottom line. On page 1 it starts at 5
		/// + title line feed + 5 and is 287.3 - title line feed - 5 - body line feed - 2 tall, so
		/// it ends at 290.3 - body line feed. On later pages it starts at 5 and is 287.3 - body
		/// line feed - 2 tall, which gives the same end. The page number is drawn at 287.3 + 5,
		/// below that line.
		/// </summary>
		private void flm_NewContainer(object oSender, Root.Reports.FlowLayoutManager.NewContainerEventArgs ea)
		{
			FPage = new Root.Reports.Page(FPDF);
			// The title branch is chosen from the report's current page number, not from FPage.
			if (FPDF.page_Cur.iPageNo == 1)
			{
				//if it's the first page has to leave space for the title
				FPDF.page_Cur.AddCenteredMM(PDFDetail.VERTICALMARGIN + FFontPropTitle.rLineFeedMM, new Root.Reports.RepString(FFontPropTitle, FReportTitle));
				Root.Reports.StaticContainer scBody = new Root.Reports.StaticContainerMM(PDFDetail.PAGEWIDTH, PDFDetail.PAGEHEIGHT - FFontPropTitle.rLineFeedMM - PDFDetail.VERTICALMARGIN - FFontPropBody.rLineFeedMM - PDFDetail.DATEMARGIN);
				FPage.AddMM(PDFDetail.HORIZONTALMARGIN, PDFDetail.VERTICALMARGIN + FFontPropTitle.rLineFeedMM + PDFDetail.VERTICALMARGIN, scBody);
				ea.flm.SetContainer(scBody);
			}
			else
			{
				//it's not the first page
				Root.Reports.StaticContainer scBody = new Root.Reports.StaticContainerMM(PDFDetail.PAGEWIDTH, PDFDetail.PAGEHEIGHT - FFontPropBody.rLineFeedMM - PDFDetail.DATEMARGIN);
				FPage.AddMM(PDFDetail.HORIZONTALMARGIN, PDFDetail.VERTICALMARGIN, scBody);
				ea.flm.SetContainer(scBody);
			}
		}
		
		public Root.Reports.Report getPDF()	{	return FPDF;	}

		struct TRowDef
		{ 
			public string RowText;
			public bool Bold;
		}; //row
	}
}
