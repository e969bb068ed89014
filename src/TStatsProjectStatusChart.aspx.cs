/*
 * Draws a JPEG of pie charts, one for each row of the table that StatsProjectStatus stores in
 * session under TBSTATSPROJECT, and writes it as the response body. Charts are laid out two per
 * band, at x 0 and x 400. Each has the project name above a 300 by 300 pie and a four-line colour
 * legend below. The session entry is removed after every drawing attempt, so each stored table
 * serves a single image request.
 */
namespace BugBye
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Data.OleDb;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TStatsProjectStatusChart : System.Web.UI.Page
	{
	
	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{    
		this.Load += new System.EventHandler(this.Page_Load);
	}

	private void Page_Load(object sender, System.EventArgs e)
	{
		this.CreatePieChart();
	}

	private void CreatePieChart()
	{
		DataTable tbData = (DataTable)this.Session["TBSTATSPROJECT"];
		int idX, idY;
		int idStartX = 0;
		int idStartY = 0;
		int idSpacing = 0;
		int idImgW, idImgH, idLabels, idLabelProject;
		double dbTotal, dbAngle;
		Rectangle rect;
		Bitmap jpg = null;
		Graphics image = null;
		SolidBrush brArial = new SolidBrush(Color.Black);   
		SolidBrush brStatus;
		ArrayList arBrushes = new ArrayList();		
		StringFormat strPosition = new StringFormat();
		Font fnArial = new Font("Verdana", 10);
		Font fnProject = new Font("Verdana", 15, FontStyle.Bold);   
		try
		{
			arBrushes.Add(new SolidBrush(Color.Red));	//Aperti	
			arBrushes.Add(new SolidBrush(Color.Yellow));//Assegnati
			arBrushes.Add(new SolidBrush(Color.Green));	//Sospesi
			arBrushes.Add(new SolidBrush(Color.Blue));	//Chiusi
			// The legend area is five label heights plus 15 pixels. A band holds the name label,
			// the 300-pixel pie and the legend, so idSpacing is the height of one row of charts.
			idLabels = fnArial.Height * 5 + 15;
			idLabelProject = fnProject.Height + 15;
			idSpacing = idLabels + 300 + idLabelProject + 15;
			if(tbData.Rows.Count > 1) idImgW = 800;
			else idImgW = 400;
			// There is one band per pair of rows. With 3 projects, Ceiling(3 / 2f) is 2, so the
			// image is 2 * idSpacing high and 800 wide; a single project gives one band 400 wide.
			idImgH = Convert.ToInt32(System.Math.Ceiling(tbData.Rows.Count/2f) * idSpacing); 
			jpg = new Bitmap(idImgW, idImgH);
			image = Graphics.FromImage(jpg);
			image.FillRectangle(new SolidBrush(System.Drawing.Color.White), 0, 0, idImgW, idImgH);
			strPosition.Alignment = StringAlignment.Center;						
			strPosition.LineAlignment = StringAlignment.Center;				
			for(idX = 0; idX < tbData.Rows.Count; idX++)
			{
				// Even rows go in the left column and odd rows in the right. idStartY advances
				// only after an odd row, so each pair shares a band.
				if(idX % 2 == 0) idStartX = 0;
				else idStartX = 400;
				image.DrawString(tbData.Rows[idX][0].ToString(),  
								 fnProject,
								 brArial, 
								 new RectangleF(idStartX, idStartY, 400, idLabelProject), 
								 strPosition);
				rect = new Rectangle(idStartX + 50, idStartY + idLabelProject, 300, 300);			
				// The pie is scaled against the sum of the four status columns, not against the
				// TOTAL column; the values are parsed because FINALRESULT stores them as text.
				dbTotal = int.Parse(tbData.Rows[idX]["OPENED"].ToString()) + 
						 int.Parse(tbData.Rows[idX]["ASSIGNED"].ToString()) + 
						 int.Parse(tbData.Rows[idX]["SUSPENDED"].ToString()) + 
						 int.Parse(tbData.Rows[idX]["CLOSED"].ToString());
				dbAngle = 0;
				// One slice per status, columns 1 to 4, in the colours the legend lists.
				for(idY = 1; idY <= 4; idY++)
				{
					brStatus = (SolidBrush)arBrushes[idY-1];					
					// Each sweep is the status's share of 360 degrees, starting where the previous
					// slice ended. With counts 3, 1, 0, 0 the total is 4, so red covers 0 to 270
					// and yellow 270 to 360, and the last two slices have zero sweep.
					image.FillPie(brStatus, 
								  rect, 
								  (float)dbAngle,
								  Convert.ToSingle((double.Parse(tbData.Rows[idX][idY].ToString())/dbTotal) * 360));
					dbAngle = dbAngle + Convert.ToSingle(tbData.Rows[idX][idY])/dbTotal*360;
				}
				for(idY = 1; idY <= arBrushes.Count; idY++)
				{
					brStatus = (SolidBrush)arBrushes[idY-1];					
					image.FillRectangle(brStatus, 
										idStartX + 150, 
										idStartY + idLabelProject + 300 + fnArial.Height * idY + 5, 
										10, 
										10);
					// The label takes the column name from the table, so the legend reads OPENED,
					// ASSIGNED, SUSPENDED and CLOSED with each count, and column idY pairs with
					// brush idY-1.
					image.DrawString(tbData.Columns[idY].ColumnName + " - " + tbData.Rows[idX][idY].ToString(), 
									 fnArial, 
									 brArial, 
									 idStartX + 170, 
									 idStartY + idLabelProject + 300  + fnArial.Height * idY);
				}
				if(idX % 2 != 0) idStartY = idStartY + idSpacing;
			}
			Response.ContentType = "image/jpeg";		   
			jpg.Save(Response.OutputStream, ImageFormat.Jpeg);
		}
		finally
		{
			// The drawing objects are released whether or not the drawing succeeded.
			if (image != null) image.Dispose();
			if (jpg != null) jpg.Dispose();
			foreach (SolidBrush brBrush in arBrushes) brBrush.Dispose();
			brArial.Dispose();
			strPosition.Dispose();
			fnArial.Dispose();
			fnProject.Dispose();
			this.Session.Remove("TBSTATSPROJECT");
		}		
	}
}
}
