/*
 * Builds a landscape PDF table from a DataTable with Root.Reports. Callers define columns with
 * AddCol, call CreateGrid once with the data and then take the report from getPDF. CreateGrid
 * feeds cells row by row to a table layout manager, which raises Tlm_NewContainer for each new
 * page; the date and page number footers go on afterwards.
 */
using System;
using System.Data;
using System.Collections;
using System.Drawing;

namespace BugBye
{
	public class PDFList
	{
		/// <summary>
		/// Height and width are swapped compared with PDFDetail because every page is set to
		/// landscape; all values are in millimetres.
		/// </summary>
		private const double PAGEHEIGHT = 200.2;
		private const double PAGEWIDTH = 287.3;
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
		private ArrayList FCols;
		private string FReportTitle;

		public PDFList(string AReportTitle)
		{
			FPDF = new Root.Reports.Report();
			FFontDefTitle = new Root.Reports.FontDef(FPDF, "Arial");
			FFontPropTitle = new Root.Reports.FontPropMM(FFontDefTitle, 4, Color.Black);
			FFontPropTitle.bBold = true;
			FFontPropBody = new Root.Reports.FontPropMM(FFontDefTitle, 3, Color.Black);
			FPen = new Root.Reports.PenPropMM(FPDF, 0.3, Color.Black);
			FBrushTitle = new Root.Reports.BrushProp(FPDF, Color.Silver); 
			FBrushBody = new Root.Reports.BrushProp(FPDF, Color.White); 
			FCols = new ArrayList();
			FReportTitle = AReportTitle;
		}

		/// <summary>
		/// ColField names the DataTable column to print. ColWidth is in millimetres. ColAlignment
		/// is the horizontal alignment fraction, as with the header's 0.5 for centred. IsDate asks
		/// for YYYYMMDD values to be reformatted.
		/// </summary>
		public void AddCol(string AColHeader, string AColField, double AColWidth, double AColAlignment, bool AIsDate)
		{
			TColDef rCol;
			rCol.ColField = AColField;
			rCol.ColHeader = AColHeader;
			rCol.ColWidth = AColWidth;
			rCol.ColAlignment = AColAlignment;
			rCol.IsDate = AIsDate;
			FCols.Add(rCol);
		}

		/// <summary>
		/// Columns must all be added before any row, because each column is created on the layout
		/// manager first and cells are then added by column index in AddCol order. Each ColField
		/// must exist in ATable, or the indexer throws.
		/// </summary>
		public void CreateGrid(DataTable ATable)
		{
			TColDef rCol;
			int i, ii;
			Root.Reports.TableLayoutManager tlmTLM;
			Root.Reports.TableLayoutManager.Column col;

			tlmTLM = new Root.Reports.TableLayoutManager(FFontPropTitle);
			try
			{
				//configuring header
				tlmTLM.headerCellDef.rAlignV = 0.5;
				tlmTLM.headerCellDef.rAlignH = 0.5;

				//configuring columns
				tlmTLM.cellDef.pp_LineBottom = new Root.Reports.PenProp(FPDF, 0.05, Color.LightGray);
				tlmTLM.eNewContainer += new Root.Reports.TlmBase.NewContainerEventHandler(Tlm_NewContainer);
				//putting columns into table layout and configuring them
				for (i = 0; i < FCols.Count; i++)
				{
					rCol = (TColDef) FCols[i];
					col = new Root.Reports.TableLayoutManager.ColumnMM(tlmTLM, rCol.ColHeader, rCol.ColWidth);
					col.cellDef.rAlignH = rCol.ColAlignment;
					col.cellDef.textMode = Root.Reports.TlmBase.TextMode.MultiLine;
				}

				//putting data into table cells (this is done separatelly from columns)
				//otherwise it would be column based not row based
				for(i = 0; i < ATable.Rows.Count; i++)					//rows
				{
					tlmTLM.NewRow();
					for (ii = 0; ii < FCols.Count; ii++)				//fields
					{
						rCol = (TColDef) FCols[ii];

						//printing dates in a nice format
						if (rCol.IsDate && ATable.Rows[i][rCol.ColField].ToString().Length >= 8)
						{
							//ex.: 17 MAY 2004 -> shows only the date as parameter YYYYMMDD	
							tlmTLM.Add(ii , new Root.Reports.RepString(FFontPropBody, new DateTime(Convert.ToInt32(ATable.Rows[i][rCol.ColField].ToString().Substring(0, 4)), Convert.ToInt32(ATable.Rows[i][rCol.ColField].ToString().Substring(4, 2)), Convert.ToInt32(ATable.Rows[i][rCol.ColField].ToString().Substring(6, 2))).ToString("dd MMMM yyyy").ToUpper()));
						}
						else //not date, so shows the value as a string
						{
							tlmTLM.Add(ii , new Root.Reports.RepString(FFontPropBody, ATable.Rows[i][rCol.ColField].ToString()));
						}
					}
				}
			}
			finally
			{
				// The layout manager is disposed before the footers are added, which also ends the
				// last page's container.
				if (tlmTLM != null)
					tlmTLM.Dispose();
			}

			//printing date and time at the bottom-left of the sheet
				//printing page number at the bottom-right of the sheet
			foreach (Root.Reports.Page p in FPDF.enum_Page)
			{
				//printing date and time
				p.AddLT_MM(PDFList.VERTICALMARGIN, PDFList.PAGEHEIGHT + PDFList.DATEMARGIN, new Root.Reports.RepString(FFontPropBody, DateTime.Now.ToString("dd - MMM - yyyy").ToUpper() + "  " + DateTime.Now.ToString("HH:mm:ss")));
				//page number
				p.AddRT_MM(PDFList.PAGEWIDTH, PDFList.PAGEHEIGHT + PDFList.DATEMARGIN, new Root.Reports.RepString(FFontPropBody, "Page " + p.iPageNo.ToString() + " of " + FPDF.iPageCount.ToString()));
			}
		}
		
		/// <summary>
		/// Each container is sized to end at PAGEHEIGHT. Later pages get 200.2 - 10 = 190.2 mm,
		/// placed at 200.2 - 190.2 = 10. Page 1 loses the title's line feed as well, so its
		/// container starts that much lower.
		/// </summary>
		private void Tlm_NewContainer(object oSender, Root.Reports.TlmBase.NewContainerEventArgs ea)
		{
			Root.Reports.FontProp lFontProp;
			//put a page into a pdf
			FPage = new Root.Reports.Page(FPDF);
			FPage.SetLandscape();
			//put report title only to the first page
			if (FPage.iPageNo == 1)
			{
				//title text needs more space
				lFontProp = new Root.Reports.FontPropMM(FFontDefTitle, 7);
				lFontProp.bBold = true;
				// The title is centred at half the page width and drawn at the top margin in a
				// larger font made just for it.
				FPage.AddCT_MM(PDFList.PAGEWIDTH / 2, PDFList.VERTICALMARGIN, new Root.Reports.RepString(lFontProp, FReportTitle));
				ea.container.rHeightMM = PDFList.PAGEHEIGHT - lFontProp.rLineFeedMM - (PDFList.VERTICALMARGIN * 2);
			}
			else
				ea.container.rHeightMM = PDFList.PAGEHEIGHT - (PDFList.VERTICALMARGIN * 2);
			
			//here the real magic begins
			//the table layout manager doesn't have the page dimmentions, neither knows about the page once it's built
			//so you give a 'box' to it, ea.container is just an empty space that is completed during it's building
			//next step is making it a part of the page, you use AddMM for that
			FPage.AddMM(PDFList.HORIZONTALMARGIN, PDFList.PAGEHEIGHT - ea.container.rHeightMM, ea.container);
		}

		public Root.Reports.Report getPDF()	{	return FPDF;	}

		struct TColDef
		{ 
			public string ColHeader; 
			public string ColField; 
			public double ColWidth; 
			public double ColAlignment;
			public bool IsDate;
		}; //column defenition
	}
}
