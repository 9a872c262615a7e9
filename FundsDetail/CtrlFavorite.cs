/*
 * Shows a tree of favourite web sites and lets the user add, rename, remove and regroup them,
 * saving the result as XML in favorites.db beside the executable. The root node holds folders and
 * sites; folders hold only sites, so the tree is never more than two levels deep below the root. A
 * node's Tag separates the two: a folder has a null Tag and a site keeps its URL there. On Load
 * the WebSite model is read from the file and turned into nodes. SaveTreeViewData goes the other
 * way, rebuilding the whole ASite array from the tree and writing it through XmlSerializer. Each
 * read and write is wrapped by StopConIme and StartConIme.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Win32;



namespace FundsDetail
{
	public class CtrlFavorite : System.Windows.Forms.UserControl
	{
        #region 成员
        /// <summary>
        /// Model read from the file on Load, or an empty one when the file is absent;
        /// SaveTreeViewData replaces its whole array before every write.
        /// </summary>
        private WebSite cfg ;
        /// <summary>
        /// The file holds XML even though its extension is .db.
        /// </summary>
        private string XMLFilePath {get{return Application.StartupPath + "\\favorites.db";}}
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.TextBox tbxName;
		private System.Windows.Forms.Button btnSubmit;
		private System.Windows.Forms.Button btnDlt;
		private System.Windows.Forms.Button btnNewFolder;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// moveNode is the clone carried by the drag and dltNode is the original that the drop
		/// removes once the clone has been inserted.
		/// </summary>
		private System.Windows.Forms.TreeNode moveNode;
		private System.Windows.Forms.TreeNode dltNode;
		/// <summary>
		/// Node under the cursor at MouseDown, made the selected node when a drag starts so the
		/// dragged item is the one pressed rather than the previous selection.
		/// </summary>
		private System.Windows.Forms.TreeNode mouseDownNode;
		private System.Windows.Forms.TreeNode rootNode;
		/// <summary>
		/// Node currently shaded LightGray during a drag, kept so the shading can be undone when
		/// the cursor moves on, drops or leaves.
		/// </summary>
		private System.Windows.Forms.TreeNode lastDropNode;
		private System.Windows.Forms.Panel panel1;
        private TreeView tvFavo;
		private System.Windows.Forms.ImageList imageList1;
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// When true, every tree selection and drag handler returns at once, so the tree can only
        /// receive new sites and folders.
        /// </summary>
        private bool isAdd = false;
        /// <summary>
        /// Set by any edit; the Close button saves only when this is set.
        /// </summary>
        private bool isModify = false;
        public bool IsModified { get { return isModify; } }

        Label label2;
        TextBox tbxAddress;
        Color treeViewItemBackColor = Color.White;
        #endregion

#region 窗体代码
		/// <summary>
		/// Whatever argument is passed, this constructor puts the control in add mode, with Update
		/// and Remove hidden and Submit left visible.
		/// </summary>
		public CtrlFavorite(bool isAdd)
		{
            this.isAdd = true;
            InitializeComponent();

            tbxName.Text = "此处输入网站名称";
			btnSave.Visible = btnDlt.Visible = false;
            // The root node is built by InitializeComponent, so it can be taken only after that
            // call.
            rootNode = tvFavo.Nodes[0];
		}
        /// <summary>
        /// Management mode: Submit is hidden and the name box stays disabled until a folder or site
        /// is selected.
        /// </summary>
        public CtrlFavorite()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();

            this.btnCancel.Text = "关闭";
            this.btnSubmit.Visible = false;
            rootNode = tvFavo.Nodes[0];
            this.groupBox1.Text = "请在下方执行相应操作";
            this.tbxName.Enabled = false;
        }

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码

		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CtrlFavorite));
            this.label1 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.tbxName = new System.Windows.Forms.TextBox();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.btnDlt = new System.Windows.Forms.Button();
            this.btnNewFolder = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tvFavo = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxAddress = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 23);
            this.label1.TabIndex = 26;
            this.label1.Text = "名  称";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnSave
            // 
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(288, 72);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 23);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = "更新";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // tbxName
            // 
            this.tbxName.Location = new System.Drawing.Point(56, 8);
            this.tbxName.Name = "tbxName";
            this.tbxName.Size = new System.Drawing.Size(200, 21);
            this.tbxName.TabIndex = 1;
            this.tbxName.Text = "";
            this.tbxName.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(288, 72);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(80, 23);
            this.btnSubmit.TabIndex = 22;
            this.btnSubmit.Text = "提交";
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // btnDlt
            // 
            this.btnDlt.Enabled = false;
            this.btnDlt.Location = new System.Drawing.Point(288, 136);
            this.btnDlt.Name = "btnDlt";
            this.btnDlt.Size = new System.Drawing.Size(80, 23);
            this.btnDlt.TabIndex = 6;
            this.btnDlt.Text = "移除";
            this.btnDlt.Click += new System.EventHandler(this.btnDlt_Click);
            // 
            // btnNewFolder
            // 
            this.btnNewFolder.Location = new System.Drawing.Point(288, 104);
            this.btnNewFolder.Name = "btnNewFolder";
            this.btnNewFolder.Size = new System.Drawing.Size(80, 23);
            this.btnNewFolder.TabIndex = 5;
            this.btnNewFolder.Text = "新建组...";
            this.btnNewFolder.Click += new System.EventHandler(this.btnNewFolder_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnCancel.Location = new System.Drawing.Point(288, 344);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "关闭";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tvFavo);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(272, 392);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "将网站添加到收藏夹中";
            // 
            // tvFavo
            // 
            this.tvFavo.AllowDrop = true;
            this.tvFavo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvFavo.ImageList = this.imageList1;
            this.tvFavo.Location = new System.Drawing.Point(3, 88);
            this.tvFavo.Name = "tvFavo";
            this.tvFavo.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            new System.Windows.Forms.TreeNode("收藏夹", 2, 2)});
            this.tvFavo.Size = new System.Drawing.Size(266, 301);
            this.tvFavo.TabIndex = 3;
            this.tvFavo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvFavo_MouseDown);
            this.tvFavo.DragOver += new System.Windows.Forms.DragEventHandler(this.tvFavo_DragOver);
            this.tvFavo.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFavo_AfterSelect);
            this.tvFavo.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvFavo_ItemDrag);
            this.tvFavo.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvFavo_DragDrop);
            this.tvFavo.DragLeave += new System.EventHandler(this.tvFavo_DragLeave);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.tbxName);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.tbxAddress);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 17);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(266, 71);
            this.panel1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 23);
            this.label2.TabIndex = 26;
            this.label2.Text = "地  址";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbxAddress
            // 
            this.tbxAddress.Location = new System.Drawing.Point(56, 40);
            this.tbxAddress.Name = "tbxAddress";
            this.tbxAddress.Size = new System.Drawing.Size(200, 21);
            this.tbxAddress.TabIndex = 1;
            this.tbxAddress.Text = "http://";
            // 
            // CtrlFavorite
            // 
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.btnDlt);
            this.Controls.Add(this.btnNewFolder);
            this.Controls.Add(this.btnCancel);
            this.Name = "CtrlFavorite";
            this.Size = new System.Drawing.Size(384, 392);
            this.Load += new System.EventHandler(this.CtrlFavorite_Load);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
#endregion

		#region Load窗体
		/// <summary>
		/// Skipped in the designer so no file is read there; without a file, an empty model is used
		/// and the tree shows only the root.
		/// </summary>
		private void CtrlFavorite_Load(object sender, System.EventArgs e)
		{
			if(!DesignMode)
			{
				if(File.Exists(XMLFilePath))
				{
					cfg = WebSite.LoadXML(XMLFilePath);					
					FillTreeNodes();
					rootNode.Expand();
				}
				else
					cfg = new WebSite();
			}			
		}
		#endregion
		#region 保存按钮
		/// <summary>
		/// A site gets both its name and URL from the text boxes; a folder gets only its name.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
            if (tvFavo.SelectedNode.Tag != null)
            {
                tvFavo.SelectedNode.Text = tbxName.Text;
                tvFavo.SelectedNode.Tag = this.tbxAddress.Text;
            }
            else { tvFavo.SelectedNode.Text = tbxName.Text; }
            isModify = true;
            btnSave.Enabled = false;
            // The handlers are detached so Update stays disabled until AfterSelect attaches them
            // again for the next selection.
            this.tbxAddress.TextChanged -= new System.EventHandler(this.tbxName_TextChanged);
            this.tbxName.TextChanged -= new System.EventHandler(this.tbxName_TextChanged);
        }
		#endregion
		#region TreeView选项
		/// <summary>
		/// The text boxes are filled while the shared change handler is detached, so loading a
		/// selection does not enable Update; it is attached again only for a folder or site, never
		/// for the root.
		/// </summary>
		private void tvFavo_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(!isAdd)
			{
                // Removing before adding keeps at most one subscription, because delegates for the
                // same method on the same object compare equal.
                tbxAddress.TextChanged -= new EventHandler(tbxName_TextChanged);
                tbxName.TextChanged -= new EventHandler(tbxName_TextChanged);
				if(tvFavo.SelectedNode==rootNode){
					btnDlt.Enabled = false;
					btnSave.Enabled = false;
                    tbxName.Text = "";
                    tbxAddress.Visible = false;
                    tbxName.Enabled = false;
				}
				//非文件夹
				else if(tvFavo.SelectedNode.Tag != null){
					btnDlt.Enabled = true;
                    tbxAddress.Visible = true;
					tbxAddress.Text = "";
                    tbxName.Enabled = true;
					tbxName.Text = "";
					tbxName.Text = tvFavo.SelectedNode.Text;
                    tbxAddress.Text = (string)tvFavo.SelectedNode.Tag;

                    this.tbxAddress.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
                    this.tbxName.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
				}
                //文件夹
				else{
                    btnDlt.Enabled = true;
                    tbxName.Text = "";
					tbxName.Text = tvFavo.SelectedNode.Text;
					tbxName.Enabled = true;
                    tbxAddress.Visible = false;
                    this.tbxAddress.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
                    this.tbxName.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
				}
			}			
		}
		#endregion
		#region 提交按钮
		/// <summary>
		/// Adds the new site to the selected folder, or to the root when nothing is selected or a
		/// site is selected, then writes the file at once.
		/// </summary>
		private void btnSubmit_Click(object sender, System.EventArgs e)
		{
            this.tbxAddress.TextChanged -= new System.EventHandler(this.tbxName_TextChanged);
            this.tbxName.TextChanged -= new System.EventHandler(this.tbxName_TextChanged);

            TreeNode favo = new TreeNode();
			favo.Text = tbxName.Text;
			favo.Tag = tbxAddress.Text;
			if((tvFavo.SelectedNode!=null) && (tvFavo.SelectedNode.Tag == null)){
				tvFavo.SelectedNode.Nodes.Add(favo);
			}
			else{
				rootNode.Nodes.Add(favo);
            }
            isModify = true;
			// Saving here is what keeps additions in add mode, because Close saves only in
			// management mode.
			SaveTreeViewData();

            tbxName.Text = "此处输入网站名称";
            tbxName.Focus();
            tbxName.SelectAll();
            tbxAddress.Text = "http://";
            // Submit stays disabled until one of the text boxes is edited again.
            btnSubmit.Enabled = false;
            this.tbxAddress.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
            this.tbxName.TextChanged += new System.EventHandler(this.tbxName_TextChanged);
        }
		#endregion
		#region 移除按钮
		/// <summary>
		/// Removes the selected node with all its children, so deleting a folder drops its sites
		/// too; AfterSelect keeps this button disabled for the root.
		/// </summary>
		private void btnDlt_Click(object sender, System.EventArgs e)
		{
			tvFavo.SelectedNode.Remove();
			isModify = true;
		}
		#endregion
		#region 新建按钮
		/// <summary>
		/// New folders always go directly under the root, with image 1 and a null Tag, which is
		/// what marks them as folders elsewhere.
		/// </summary>
		private void btnNewFolder_Click(object sender, System.EventArgs e)
		{
			NewFolder nf = new NewFolder();
			if(nf.ShowDialog()==DialogResult.OK)
			{
				TreeNode newnode = new TreeNode(nf.FoldName,1,1);
				newnode.Tag = null;
				rootNode.Nodes.Add(newnode);
				isModify = true;
			}
		}
		#endregion
		#region 关闭按钮
        /// <summary>
        /// Climbs the Parent chain recursively until a control without a parent is reached; the
        /// Close button casts that control to a Form.
        /// </summary>
        private Control GetTopControl(Control control)
        {

            if (control.Parent == null)
                return control;
            return GetTopControl(control.Parent);
        }
		/// <summary>
		/// In management mode unsaved edits are written before the hosting form closes; in add mode
		/// nothing is written here.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			if(!isAdd)
			{
				if(isModify)
				{
					SaveTreeViewData();
				}
			}
            ((Form)GetTopControl(this)).Close();
		}
		#endregion
		#region tbxName文本改变
		/// <summary>
		/// Shared by both text boxes, so editing either the name or the address enables Update and
		/// Submit.
		/// </summary>
		private void tbxName_TextChanged(object sender, System.EventArgs e)
		{
			btnSave.Enabled = true;
			btnSubmit.Enabled = true;
		}
		#endregion
		#region 拖放功能
		/// <summary>
		/// Only sites can be dragged, which keeps folders from being nested inside other folders.
		/// </summary>
		private void tvFavo_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if(!isAdd){
				if (mouseDownNode != null)
				{
					tvFavo.SelectedNode = mouseDownNode; 
				}
                // A right-button drag or a folder ends the drag here.
                if (e.Button == MouseButtons.Right || tvFavo.SelectedNode.Tag == null) return;
				dltNode = tvFavo.SelectedNode;
				// A clone is dragged so it can be added at the target before the original is
				// removed.
				moveNode = (TreeNode)dltNode.Clone();

                tvFavo.DoDragDrop(moveNode, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll); 
			}
		}

		/// <summary>
		/// Each time the cursor moves over a different node, that node is shaded and the previously
		/// shaded one gets its white background back.
		/// </summary>
		private void tvFavo_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(!isAdd){
				Point pt = new Point(e.X,e.Y);
				// Drag event coordinates are in screen space and must be converted before
				// GetNodeAt can use them.
				pt = tvFavo.PointToClient(pt);
				TreeNode curDropNode = tvFavo.GetNodeAt(pt); 

    			e.Effect = DragDropEffects.Move; 
				if(curDropNode != this.lastDropNode)
				{
					if(lastDropNode != null){
						lastDropNode.BackColor = treeViewItemBackColor;
					}
					if(curDropNode != null){
						curDropNode.BackColor = Color.LightGray;
					}
					lastDropNode = curDropNode;
				}
			}
		}

		/// <summary>
		/// A drop on a folder (image 1) or on the root (image 2) moves the site into it; a drop on
		/// a site moves it into that site's parent. A drop on empty space changes nothing.
		/// </summary>
		private void tvFavo_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(!isAdd){
				Point pt = new Point(e.X,e.Y); 
				pt = tvFavo.PointToClient(pt);
				TreeNode targetNode = tvFavo.GetNodeAt(pt);
				if(targetNode != null && (targetNode.ImageIndex == 1 || targetNode.ImageIndex == 2))
				{
					targetNode.Nodes.Add(moveNode);
					dltNode.Remove();
					isModify=true;
				}
				else if (targetNode != null && targetNode.Parent != null)
				{
					// Dropping on a site that sits inside a folder puts the moved site into that
					// same folder.
					targetNode.Parent.Nodes.Add(moveNode);
					dltNode.Remove();
					isModify=true;
				}
				if(lastDropNode != null){
					lastDropNode.BackColor = treeViewItemBackColor;
					lastDropNode = null;
				}
			}
		}

		/// <summary>
		/// Removes the shading when the drag leaves the tree without dropping.
		/// </summary>
		private void tvFavo_DragLeave(object sender, System.EventArgs e)
		{
			if(!isAdd && lastDropNode != null)
			{
				lastDropNode.BackColor = treeViewItemBackColor;
				lastDropNode= null;
			}
		}

		/// <summary>
		/// Mouse event coordinates are already client coordinates, so no conversion is needed here.
		/// </summary>
		private void tvFavo_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!isAdd)
			{
				Point pt = new Point(e.X,e.Y);
				mouseDownNode = tvFavo.GetNodeAt(pt);
			}
		}
		#endregion
		#region 填充TreeView
		/// <summary>
		/// Top-level entries that are not sites become folder nodes, and their SubItems become site
		/// nodes with the URL in Tag; top-level sites become direct children of the root. SubItems
		/// are always treated as sites, whatever their own flag says.
		/// </summary>
		private void FillTreeNodes()
		{
            if (cfg.ASite != null)
            {
                foreach (ASite asite in cfg.ASite)
                {
                    if (!asite.IsNonFolder)
                    {
                        TreeNode node = new TreeNode(asite.siteName, 1, 1);
                        if (asite.SubItems != null)
                        {
                            foreach (ASite subSite in asite.SubItems)
                            {
                                TreeNode subnode = new TreeNode(subSite.siteName, 0, 0);
                                subnode.Tag = subSite.siteURL;
                                node.Nodes.Add(subnode);
                            }
                        }
                        rootNode.Nodes.Add(node);
                    }
                    else
                    {
                        TreeNode node = new TreeNode();
                        node.Text = asite.siteName;
                        node.Tag = asite.siteURL;
                        rootNode.Nodes.Add(node);
                    }

                }
            }
		}
		#endregion
		#region 保存更改
		/// <summary>
		/// Only the two levels below the root are written. Example: a root holding folder A with
		/// two sites and site B gives an array of length 2, where entry 0 has two SubItems and
		/// entry 1 has IsNonFolder true and a URL.
		/// </summary>
		private void SaveTreeViewData()
		{
			ASite[] aSites = new ASite[rootNode.Nodes.Count];
			for(int a=0;a<rootNode.Nodes.Count;a++){
				// ASite is a struct, so the elements start as default values and are filled in
				// place through the array index; a folder keeps a null URL and a site keeps null
				// SubItems.
				aSites[a].siteName = rootNode.Nodes[a].Text;
				if(rootNode.Nodes[a].Tag != null){
					aSites[a].siteURL = (string)rootNode.Nodes[a].Tag;
					aSites[a].IsNonFolder = true;
				}
				else{
					ASite[] subSites = new ASite[rootNode.Nodes[a].Nodes.Count];
					for(int b=0;b<rootNode.Nodes[a].Nodes.Count;b++){
						subSites[b].siteName = rootNode.Nodes[a].Nodes[b].Text;
						subSites[b].siteURL = (string)rootNode.Nodes[a].Nodes[b].Tag;
						subSites[b].IsNonFolder = true;
					}
					aSites[a].SubItems = subSites;
				}
			}
			cfg.ASite = aSites;
			cfg.SaveXML(XMLFilePath);
		}
		#endregion
    }
    
    #region XML序列化类
    /// <summary>
    /// Root type handed to XmlSerializer; its only serialized content is the ASite array.
    /// </summary>
    public class WebSite
    {
        private ASite[] aSite;
        public ASite[] ASite
        {
            get { return aSite; }
            set { aSite = value; }
        }
        /// <summary>
        /// An empty array, not null, so a new model saves as an empty list.
        /// </summary>
        public WebSite() { aSite = new ASite[0]; }
        #region 存档读档
        /// <summary>
        /// StreamWriter replaces any existing file content.
        /// </summary>
        public void SaveXML(string xmlFilePath)
        {
            try
            {
                // The console IME registry value, when 1 or missing, is set to 0 while the
                // serializer runs and set back to 1 in finally, even if the write fails.
                StopConIme();
                XmlSerializer serializer = new XmlSerializer(typeof(WebSite));
                TextWriter output = new StreamWriter(xmlFilePath);
                serializer.Serialize(output, this);
                output.Close();
            }
            finally
            {
                StartConIme();
            }
        }
        /// <summary>
        /// Exceptions from opening or parsing the file reach the caller, and the finally block
        /// still restores the registry value.
        /// </summary>
        public static WebSite LoadXML(string xmlFilePath)
        {
            WebSite webSite = null;
            try
            {
                StopConIme();
                XmlSerializer serializer = new XmlSerializer(typeof(WebSite));
                using (FileStream input = new FileStream(xmlFilePath, FileMode.Open))
                    webSite = (WebSite)serializer.Deserialize(input);
            }
            finally
            {
                StartConIme();
            }
            return webSite;
        }
        // Set when StopConIme writes 0, so that StartConIme puts back only what it changed.
        private static bool conImeStopped;
        private static void StopConIme()
        {
            RegistryKey userKey = Registry.CurrentUser;
            RegistryKey consoleKey = userKey.OpenSubKey("Console", true);
            try
            {
                if (consoleKey.GetValue("LoadConIme").Equals(1))
                {
                    consoleKey.SetValue("LoadConIme", 0);
                    conImeStopped = true;
                }
            }
            catch
            {
                // A missing value makes GetValue return null, and calling Equals on null throws,
                // so the value is written as 0 here.
                consoleKey.SetValue("LoadConIme", 0);
                conImeStopped = true;
            }
            userKey.Close();
            consoleKey.Close();
        }
        private static void StartConIme()
        {
            RegistryKey userKey = Registry.CurrentUser;
            RegistryKey consoleKey = userKey.OpenSubKey("Console", true);
            // The value is raised back to 1 only when StopConIme lowered it and it still reads 0, so
            // any other setting is left as it is.
            if (conImeStopped && consoleKey.GetValue("LoadConIme").Equals(0))
            {
                consoleKey.SetValue("LoadConIme", 1);
            }
            conImeStopped = false;
            userKey.Close();
            consoleKey.Close();
        }
        #endregion
    }
    /// <summary>
    /// One favourite: a site when IsNonFolder is true, otherwise a folder whose sites are in
    /// SubItems.
    /// </summary>
    public struct ASite
    {
        public string siteName;
        public string siteURL;
        public bool isnotFolder;
        private ASite[] subItems;

        public ASite[] SubItems
        {
            get { return subItems; }
            set { subItems = value; }
        }
        /// <summary>
        /// Reads and writes the same field as the public isnotFolder.
        /// </summary>
        public bool IsNonFolder
        {
            get { return isnotFolder; }
            set { isnotFolder = value; }
        }
    }
        #endregion
	
}
