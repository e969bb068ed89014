namespace BugBye 
{
	using System;
	using System.Web;
	using System.Text;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TCalendar : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Calendar clDate;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Chiamata richiesta da Progettazione Web Form ASP.NET.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Metodo richiesto per il supporto del Progettazione - Non modificare 
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{    
			this.clDate.SelectionChanged += new System.EventHandler(this.clDate_SelectionChanged);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void clDate_SelectionChanged(object sender, System.EventArgs e)
		{
			StringBuilder stHTML = new StringBuilder();
			
			stHTML.Append("<script>");
			stHTML.Append("window.opener.document."  + Request.QueryString["CONTROLNAME"] +  ".value = '" + clDate.SelectedDate.ToString("dd/MM/yyyy") + "';");
			stHTML.Append("window.close();");
			stHTML.Append("</script>");

			this.Page.RegisterStartupScript("return", stHTML.ToString());
		}
	}
}
