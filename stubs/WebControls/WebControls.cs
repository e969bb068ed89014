// Stand-in for Microsoft.Web.UI.WebControls, the old Internet Explorer web controls: a TreeView whose
// nodes keep across postbacks and whose selection a click sets, and a TabStrip that switches the
// PageViews of a MultiPage in the browser. Only the members the pages and their markup use.
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Web.UI.WebControls
{
	[ParseChildren(false), PersistChildren(true)]
	public class TreeNode : Control
	{
		private readonly TreeNodeCollection FNodes;
		internal TreeNodeCollection Owner;

		public TreeNode() { FNodes = new TreeNodeCollection(this); }

		public string Text { get; set; }
		public string NavigateUrl { get; set; }
		public string Target { get; set; }
		public bool Expanded { get; set; }
		public TreeNodeCollection Nodes { get { return FNodes; } }

		/// <summary>Removes the node; a selection on it or under it moves to its parent.</summary>
		public void Remove()
		{
			if (Owner == null) return;
			TreeNodeCollection vRoot = Owner;
			while (vRoot.Parent != null && vRoot.Parent.Owner != null) vRoot = vRoot.Parent.Owner;
			if (vRoot.Tree != null && (vRoot.Tree.SelectedNodeIndex + ".").StartsWith(GetNodeIndex() + "."))
				vRoot.Tree.SelectedNodeIndex = Owner.Parent == null ? "0" : Owner.Parent.GetNodeIndex();
			Owner.Remove(this);
		}

		/// <summary>"2" for the third top node, "2.0" for its first child.</summary>
		public string GetNodeIndex()
		{
			string vIndex = Owner.IndexOf(this).ToString();
			return Owner.Parent == null ? vIndex : Owner.Parent.GetNodeIndex() + "." + vIndex;
		}

		protected override void AddParsedSubObject(object AObject)
		{
			if (AObject is TreeNode) FNodes.Add((TreeNode)AObject);
		}

		internal object Save()
		{
			ArrayList vChildren = new ArrayList();
			foreach (TreeNode vNode in FNodes) vChildren.Add(vNode.Save());
			return new object[] { Text, NavigateUrl, Target, Expanded, vChildren };
		}

		internal static TreeNode Load(object AState)
		{
			object[] vState = (object[])AState;
			TreeNode vNode = new TreeNode();
			vNode.Text = (string)vState[0];
			vNode.NavigateUrl = (string)vState[1];
			vNode.Target = (string)vState[2];
			vNode.Expanded = (bool)vState[3];
			foreach (object vChild in (ArrayList)vState[4]) vNode.Nodes.Add(Load(vChild));
			return vNode;
		}
	}

	public class TreeNodeCollection : IEnumerable
	{
		private readonly ArrayList FItems = new ArrayList();
		internal readonly TreeNode Parent;
		internal TreeView Tree;

		internal TreeNodeCollection(TreeNode AParent) { Parent = AParent; }

		public int Count { get { return FItems.Count; } }
		public TreeNode this[int AIndex] { get { return (TreeNode)FItems[AIndex]; } }
		public void Add(TreeNode ANode) { ANode.Owner = this; FItems.Add(ANode); }
		public void Remove(TreeNode ANode) { FItems.Remove(ANode); ANode.Owner = null; }
		internal void Clear() { FItems.Clear(); }
		internal int IndexOf(TreeNode ANode) { return FItems.IndexOf(ANode); }
		public IEnumerator GetEnumerator() { return FItems.GetEnumerator(); }
	}

	/// <summary>
	/// The nodes are kept in view state; the selected node travels in a hidden field that a click on
	/// a node without a link sets, and is read back on the next postback.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class TreeView : WebControl, IPostBackDataHandler
	{
		private readonly TreeNodeCollection FNodes = new TreeNodeCollection(null);

		public TreeView() { FNodes.Tree = this; }

		public TreeNodeCollection Nodes { get { return FNodes; } }

		public string SelectedNodeIndex
		{
			get { return (string)ViewState["SELECTED"] ?? "0"; }
			set { ViewState["SELECTED"] = value; }
		}

		public TreeNode GetNodeFromIndex(string AIndex)
		{
			TreeNodeCollection vNodes = FNodes;
			TreeNode vNode = null;
			foreach (string vPart in AIndex.Split('.'))
			{
				vNode = vNodes[int.Parse(vPart)];
				vNodes = vNode.Nodes;
			}
			return vNode;
		}

		protected override void AddParsedSubObject(object AObject)
		{
			if (AObject is TreeNode) FNodes.Add((TreeNode)AObject);
		}

		protected override object SaveViewState()
		{
			ArrayList vNodes = new ArrayList();
			foreach (TreeNode vNode in FNodes) vNodes.Add(vNode.Save());
			return new Pair(base.SaveViewState(), vNodes);
		}

		protected override void LoadViewState(object AState)
		{
			Pair vState = (Pair)AState;
			base.LoadViewState(vState.First);
			FNodes.Clear();
			foreach (object vNode in (ArrayList)vState.Second) FNodes.Add(TreeNode.Load(vNode));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.RegisterRequiresPostBack(this);
		}

		public bool LoadPostData(string APostDataKey, System.Collections.Specialized.NameValueCollection APostCollection)
		{
			string vIndex = APostCollection[UniqueID];
			if (!string.IsNullOrEmpty(vIndex)) SelectedNodeIndex = vIndex;
			return false;
		}

		public void RaisePostDataChangedEvent() { }

		protected override void Render(HtmlTextWriter AWriter)
		{
			AWriter.Write("<div id=\"" + ClientID + "\"><input type=\"hidden\" name=\"" + UniqueID + "\" id=\"" + ClientID + "_sel\" value=\"" + SelectedNodeIndex + "\" />");
			renderNodes(AWriter, FNodes);
			AWriter.Write("</div>");
		}

		private void renderNodes(HtmlTextWriter AWriter, TreeNodeCollection ANodes)
		{
			AWriter.Write("<ul>");
			foreach (TreeNode vNode in ANodes)
			{
				string vIndex = vNode.GetNodeIndex();
				AWriter.Write("<li>");
				if (!string.IsNullOrEmpty(vNode.NavigateUrl))
					AWriter.Write("<a href=\"" + Page.Server.HtmlEncode(ResolveUrl(vNode.NavigateUrl)) + "\"" + (string.IsNullOrEmpty(vNode.Target) ? "" : " target=\"" + vNode.Target + "\"") + ">" + Page.Server.HtmlEncode(vNode.Text) + "</a>");
				else
					AWriter.Write("<a href=\"#\" data-index=\"" + vIndex + "\" style=\"" + (vIndex == SelectedNodeIndex ? "font-weight:bold" : "") + "\" onclick=\"var t=document.getElementById('" + ClientID + "');document.getElementById('" + ClientID + "_sel').value='" + vIndex + "';var a=t.getElementsByTagName('a');for(var i=0;i<a.length;i++)a[i].style.fontWeight='';this.style.fontWeight='bold';return false;\">" + Page.Server.HtmlEncode(vNode.Text) + "</a>");
				if (vNode.Nodes.Count > 0) renderNodes(AWriter, vNode.Nodes);
				AWriter.Write("</li>");
			}
			AWriter.Write("</ul>");
		}
	}

	public class Tab : Control
	{
		public string Text { get; set; }
	}

	/// <summary>Tabs that show one PageView of the MultiPage named by TargetID at a time.</summary>
	[ParseChildren(false)]
	public class TabStrip : WebControl
	{
		public string TargetID { get; set; }

		protected override void Render(HtmlTextWriter AWriter)
		{
			Control vTarget = NamingContainer.FindControl(TargetID);
			string vTargetID = vTarget == null ? TargetID : vTarget.ClientID;
			int vIndex = 0;
			AWriter.Write("<div id=\"" + ClientID + "\" class=\"TabStrip\">");
			foreach (Control vControl in Controls)
			{
				Tab vTab = vControl as Tab;
				if (vTab == null) continue;
				AWriter.Write("<a href=\"#\" onclick=\"var d=document.getElementById('" + vTargetID + "').children;for(var i=0;i<d.length;i++)d[i].style.display=(i==" + vIndex + "?'':'none');return false;\">" + Page.Server.HtmlEncode(vTab.Text) + "</a> ");
				vIndex++;
			}
			AWriter.Write("</div>");
		}
	}

	[ParseChildren(false)]
	public class MultiPage : WebControl
	{
		/// <summary>
		/// Always shows the first PageView after each request, because a tab click is never posted
		/// back; the library's MultiPage and TabStrip keep a SelectedIndex across postbacks.
		/// </summary>
		protected override void Render(HtmlTextWriter AWriter)
		{
			AWriter.Write("<div id=\"" + ClientID + "\">");
			int vIndex = 0;
			foreach (Control vControl in Controls)
			{
				if (!(vControl is PageView)) continue;
				AWriter.Write("<div" + (vIndex++ == 0 ? "" : " style=\"display:none\"") + ">");
				vControl.RenderControl(AWriter);
				AWriter.Write("</div>");
			}
			AWriter.Write("</div>");
		}
	}

	[ParseChildren(false)]
	public class PageView : Control
	{
	}
}
