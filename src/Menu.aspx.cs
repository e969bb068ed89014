/*
 * Loads the navigation tree and trims administrator-only entries for users whose Administrator
 * flag is "N"; logout ends the session and reloads the parent frame at the start page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BugBye
{
  /// <summary>
  /// Summary description for BugByeMenu.
  /// </summary>
  public class TMenu : System.Web.UI.Page
  {
    protected Microsoft.Web.UI.WebControls.TreeView tvMenu;
    protected Button btLogout;

    private void Page_Load(object sender, System.EventArgs e)
    {
      TGeneral.TUser stUser;

      stUser = (TGeneral.TUser) Session["USER"];
      if (!Page.IsPostBack) //remove some options denpending on the user type(administrator or not)
      {
        if (stUser.Administrator == "N") //not administrator
        {
          // Children of node 2 are removed from the highest index down, so each removal leaves the
          // lower indexes still pointing at the intended nodes. Removing 0 first would shift 1 and
          // 3.
          tvMenu.Nodes[2].Nodes[3].Remove();
          tvMenu.Nodes[2].Nodes[1].Remove();
          tvMenu.Nodes[2].Nodes[0].Remove();
        }
      }
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
		
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {    
      this.btLogout.Click += new System.EventHandler(this.btLogout_Click);
      this.Load += new System.EventHandler(this.Page_Load);

    }
    #endregion

    private void btLogout_Click(object sender, System.EventArgs e)
    {
      Session.Abandon();
			
      // The script is needed because the menu runs inside a frame: a redirect would change only
      // this frame, while parent.location sends the whole window to default.aspx.
      Page.RegisterStartupScript("startup", "<script>parent.location.href= 'default.aspx';</script>");
    }
  }
}
