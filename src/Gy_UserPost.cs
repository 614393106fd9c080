/*
 * Lets an operator tick which posts a user holds, or which users hold a post, and sends the ticked
 * pairs to the web service. With the post radio button checked (the start state), tvUser lists
 * users without checkboxes, and selecting one loads that user's posts into the checkable
 * tvFunction. With the user button checked, the two trees swap roles: selecting a post loads its
 * users into a checkable tvUser. Every request is a DataSet whose OperationData table carries
 * DataBasesName and runs through StaticVariable.sZENLEREXWebService; replies come back in
 * BaseSetDataTable, or, on failure, in the first row of Exception. The first load of each tree
 * builds its nodes, and later loads only refresh the ticks, while typing a filter rebuilds the
 * user tree from a cached list with no service call.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;

using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Gy
{
    /// <summary>
    /// Gy_UserPost 的摘要说明。
    /// </summary>
    public class Gy_UserPost : ZENLEREX.Win.Frm.FrmBaseInput
    {
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.ToolBar toolBarBase;
        public System.Windows.Forms.ImageList imageListBase;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.ToolBarButton ExitButton;
        private System.Windows.Forms.ToolBarButton SaveButton;
        private System.Data.DataTable StaticFunctionTable = null;
        private System.Windows.Forms.TreeView tvFunction;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView tvUser;
        private System.Windows.Forms.Splitter splitter1;
        private int SelectChanged = 0;
        private string MenuListCodeScheme = "";
        private System.Windows.Forms.ImageList UserImageList;
        private System.Windows.Forms.ToolBarButton SelectButton;
        private System.Windows.Forms.ToolBarButton CopyButton;
        private System.Windows.Forms.ToolBarButton QueryButton;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.RadioButton ButUser;
        private System.Windows.Forms.RadioButton ButPost;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.HelpProvider helpProviderBase;
        /// <summary>
        /// Cached copy of the last user list fetched from the service, with an extra NameToChar
        /// column. The filter box searches it, and when saving in user mode its Flag column
        /// supplies the ticks of users the filter has hidden.
        /// </summary>
        private System.Data.DataTable Dt_UserPostData;
        private System.Windows.Forms.TextBox txtUser;
        /// <summary>
        /// Set to 1 by the filter box so that the next QueryAllUserOperation filters the cache
        /// instead of calling the service; that method sets it back to 0.
        /// </summary>
        private int UserPostChange = 0;
        /// <summary>
        /// While 0, a user query builds the user tree from scratch; once RightSetting_Load sets it
        /// to 1, queries only update the ticks of existing nodes.
        /// </summary>
        int SelectUser = 0;
        /// <summary>
        /// Same rule as SelectUser, for the post tree filled by QueryOperation.
        /// </summary>
        int SelectPost = 0;
        private string _DataBasesName;

        public Gy_UserPost()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Database name that every request puts in its OperationData row; it must be set before
        /// the form loads.
        /// </summary>
        public string DataBasesName
        {
            get { return _DataBasesName; }
            set { _DataBasesName = value; }
        }

        #region 窗体设计
        /// <summary>
        /// Owns both image lists, which were created with this container, so Dispose releases them
        /// along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Gy_UserPost));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.ButPost = new System.Windows.Forms.RadioButton();
            this.ButUser = new System.Windows.Forms.RadioButton();
            this.toolBarBase = new System.Windows.Forms.ToolBar();
            this.SaveButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.CopyButton = new System.Windows.Forms.ToolBarButton();
            this.SelectButton = new System.Windows.Forms.ToolBarButton();
            this.QueryButton = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.imageListBase = new System.Windows.Forms.ImageList(this.components);
            this.tvFunction = new System.Windows.Forms.TreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tvUser = new System.Windows.Forms.TreeView();
            this.UserImageList = new System.Windows.Forms.ImageList(this.components);
            this.helpProviderBase = new System.Windows.Forms.HelpProvider();
            this.label1 = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.toolBarBase);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(912, 104);
            this.panel1.TabIndex = 13;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtUser);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.ButPost);
            this.panel3.Controls.Add(this.ButUser);
            this.panel3.Location = new System.Drawing.Point(0, 42);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1300, 70);
            this.panel3.TabIndex = 14;
            // 
            // ButPost
            // 
            this.ButPost.Checked = true;
            this.ButPost.Location = new System.Drawing.Point(208, 8);
            this.ButPost.Name = "ButPost";
            this.ButPost.Size = new System.Drawing.Size(48, 24);
            this.ButPost.TabIndex = 1;
            this.ButPost.TabStop = true;
            this.ButPost.Text = "岗位";
            this.ButPost.CheckedChanged += new System.EventHandler(this.ButPost_CheckedChanged);
            // 
            // ButUser
            // 
            this.ButUser.Location = new System.Drawing.Point(8, 8);
            this.ButUser.Name = "ButUser";
            this.ButUser.Size = new System.Drawing.Size(48, 24);
            this.ButUser.TabIndex = 0;
            this.ButUser.Text = "用户";
            // 
            // toolBarBase
            // 
            this.toolBarBase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.toolBarBase.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.SaveButton,
            this.toolBarButton1,
            this.CopyButton,
            this.SelectButton,
            this.QueryButton,
            this.ExitButton});
            this.toolBarBase.ButtonSize = new System.Drawing.Size(37, 39);
            this.toolBarBase.Divider = false;
            this.toolBarBase.Dock = System.Windows.Forms.DockStyle.None;
            this.toolBarBase.DropDownArrows = true;
            this.toolBarBase.ImageList = this.imageListBase;
            this.toolBarBase.Location = new System.Drawing.Point(10, 1);
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.ShowToolTips = true;
            this.toolBarBase.Size = new System.Drawing.Size(913, 43);
            this.toolBarBase.TabIndex = 13;
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            // 
            // SaveButton
            // 
            this.SaveButton.ImageIndex = 13;
            this.SaveButton.Tag = "SaveButton";
            this.SaveButton.Text = "保存";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // CopyButton
            // 
            this.CopyButton.ImageIndex = 16;
            this.CopyButton.Tag = "CopyButton";
            this.CopyButton.Text = "复制";
            this.CopyButton.Visible = false;
            // 
            // SelectButton
            // 
            this.SelectButton.ImageIndex = 11;
            this.SelectButton.Tag = "SelectButton";
            this.SelectButton.Text = "定位";
            this.SelectButton.Visible = false;
            // 
            // QueryButton
            // 
            this.QueryButton.ImageIndex = 11;
            this.QueryButton.Tag = "QueryButton";
            this.QueryButton.Text = "查询";
            this.QueryButton.Visible = false;
            // 
            // ExitButton
            // 
            this.ExitButton.ImageIndex = 10;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            // 
            // imageListBase
            // 
            this.imageListBase.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListBase.ImageSize = new System.Drawing.Size(20, 20);
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
            this.imageListBase.TransparentColor = System.Drawing.Color.FromArgb(((System.Byte)(213)), ((System.Byte)(221)), ((System.Byte)(231)));
            // 
            // tvFunction
            // 
            this.tvFunction.CheckBoxes = true;
            this.tvFunction.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvFunction.HideSelection = false;
            this.tvFunction.ImageIndex = -1;
            this.tvFunction.Indent = 19;
            this.tvFunction.ItemHeight = 16;
            this.tvFunction.Location = new System.Drawing.Point(204, 0);
            this.tvFunction.Name = "tvFunction";
            this.tvFunction.SelectedImageIndex = -1;
            this.tvFunction.Size = new System.Drawing.Size(708, 454);
            this.tvFunction.TabIndex = 28;
            this.tvFunction.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvFunction_AfterCheck);
            this.tvFunction.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFunction_AfterSelect);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tvFunction);
            this.panel2.Controls.Add(this.splitter1);
            this.panel2.Controls.Add(this.tvUser);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 104);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(912, 454);
            this.panel2.TabIndex = 29;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(200, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(4, 454);
            this.splitter1.TabIndex = 30;
            this.splitter1.TabStop = false;
            // 
            // tvUser
            // 
            this.tvUser.Dock = System.Windows.Forms.DockStyle.Left;
            this.tvUser.HideSelection = false;            
            this.tvUser.ImageList = this.UserImageList;
            this.tvUser.Location = new System.Drawing.Point(0, 0);
            this.tvUser.Name = "tvUser";
            this.tvUser.Size = new System.Drawing.Size(200, 454);
            this.tvUser.TabIndex = 29;
            this.tvUser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvUser_AfterSelect);
            // 
            // UserImageList
            // 
            this.UserImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.UserImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.UserImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("UserImageList.ImageStream")));
            this.UserImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "过滤条件:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(64, 34);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(136, 21);
            this.txtUser.TabIndex = 3;
            this.txtUser.Text = "";
            this.txtUser.TextChanged += new System.EventHandler(this.txtUser_TextChanged);
            // 
            // Gy_UserPost
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(236)), ((System.Byte)(243)));
            this.ClientSize = new System.Drawing.Size(912, 558);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.helpProviderBase.SetHelpKeyword(this, "");
            this.helpProviderBase.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.Name = "Gy_UserPost";
            this.helpProviderBase.SetShowHelp(this, true);
            this.StateExplain = false;
            this.Text = "用户拥有岗位";
            this.Load += new System.EventHandler(this.RightSetting_Load);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region 按钮事件处理
        /// <summary>
        /// 窗口初始化数据
        /// </summary>
        private void RightSetting_Load(object sender, System.EventArgs e)
        {
            // Builds the user tree. In post mode, AddUserTreeNode selects its root, which fires
            // tvUser_AfterSelect, and that call builds the post tree through QueryOperation.
            QueryAllUserOperation(tvUser);
            if (tvUser.Nodes.Count > 0)
            {
                // Resetting the flags only after this point keeps the first round of queries on
                // the build-from-scratch paths.
                tvUser.SelectedNode = tvUser.Nodes[0];
                SelectChanged = 0;
            }
            helpProviderBase.HelpNamespace = StaticVariable.HelpNamespace;
            helpProviderBase.SetHelpKeyword(this, "用户权限管理");

            SelectUser = 1;
            SelectPost = 1;
        }

        /// <summary>
        /// 窗口上工具栏按钮的响应事件
        /// </summary>
        private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            // Dispatches on the button Tag string; a button without a Tag, or with a Tag not
            // listed here, does nothing.
            if (e.Button.Tag == null)
            {
                return;
            }
            switch (e.Button.Tag.ToString())
            {
                case "SaveButton":        // 保存
                    SaveRightSetting();
                    SelectChanged = 0;
                    break;
                case "SysHelpButton":     // 帮助
                    SendKeys.Send("{F1}");
                    break;
                case "ExitButton":        // 退出
                    this.Close();
                    break;
            }
        }

		#endregion

        #region 数据处理
        /// <summary>
        /// 整理查询数据
        /// </summary>
        private DataTable GetRightData()
        {
            // Builds the (UserCode, PostCode) pairs to save. In post mode, each ticked post is
            // paired with the one selected user; in user mode, each ticked user is paired with the
            // one selected post.
            if (ButPost.Checked)
            {
                // Only ticked leaf nodes are gathered, so the root node that groups the posts is
                // never saved as a post.
                DataTable dtCheckPost = CallRecursive(tvFunction);
                DataTable dtAllPost = GetDistinctCode(MenuListCodeScheme, dtCheckPost);

                DataTable dtTreeTable = new DataTable("TreeTable");
                dtTreeTable.Columns.Add("UserCode");
                dtTreeTable.Columns.Add("PostCode");

                // This assumes the tree has a selected node whenever it has nodes;
                // SaveRightSetting has already refused a selected node that has children.
                string sUserCode = "";
                if (tvUser.Nodes.Count > 0)
                    sUserCode = tvUser.SelectedNode.Tag.ToString();

                DataRow Drow = null;

                // For example, ticked posts A01 and B02 with user U1 selected give two rows: (U1,
                // A01) and (U1, B02).
                for (int i = 0; i < dtAllPost.Rows.Count; i++)
                {
                    Drow = dtTreeTable.NewRow();

                    Drow["UserCode"] = sUserCode;
                    string sPostCode = dtAllPost.Rows[i]["Value"].ToString();
                    Drow["PostCode"] = sPostCode;

                    dtTreeTable.Rows.Add(Drow);
                }

                return dtTreeTable;
            }
            else
            {
                // The ticked users come from the tree that is visible now, which may have been
                // narrowed by the filter box.
                DataTable dtCheckUser = CallRecursive(tvUser);
                // Users hidden by the filter keep the Flag of the cached list, so the set stays whole.
                if (tvUser.Nodes.Count > 0)
                    foreach (DataRow dr in Dt_UserPostData.Rows)
                        if (dr["Flag"].ToString() == "1" && CallRecursive(tvUser, dr["UserCode"].ToString().Trim()) == null)
                            dtCheckUser.Rows.Add(dr["UserCode"].ToString().Trim());
                // A user who is both visible and ticked, and whose cached Flag is also 1, is added
                // only once, because duplicates are removed here.
                DataTable dtAllUser = GetDistinctCode(MenuListCodeScheme, dtCheckUser);

                DataTable dtTreeTable = new DataTable("TreeTable");
                dtTreeTable.Columns.Add("UserCode");
                dtTreeTable.Columns.Add("PostCode");

                string sPostCode = "";
                if (tvFunction.Nodes.Count > 0)
                    sPostCode = tvFunction.SelectedNode.Tag.ToString();

                DataRow Drow = null;

                for (int i = 0; i < dtAllUser.Rows.Count; i++)
                {
                    Drow = dtTreeTable.NewRow();

                    Drow["PostCode"] = sPostCode;
                    string sUserCode = dtAllUser.Rows[i]["Value"].ToString();
                    Drow["UserCode"] = sUserCode;

                    dtTreeTable.Rows.Add(Drow);
                }

                return dtTreeTable;
            }
        }
        /// <summary>
        /// 保存权限至服务器
        /// </summary>
        private bool SaveRightSetting()
        {
            // Refuses to save while a node with children is selected, so a group node is never
            // used as the single user or post being saved.
            if (ButPost.Checked)
            {
                if (tvUser.Nodes.Count > 0)
                {
                    if (tvUser.SelectedNode.Nodes.Count>0)
                    {
                        MessageWindow.Show("请先选择拥有此岗位的用户！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            else
            {
                if(tvFunction.Nodes.Count>0)
                {
                    if(tvFunction.SelectedNode.Nodes.Count>0)
                    {
                        MessageWindow.Show("请先选择拥有此用户的岗位！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            // Tells the service which side is fixed: "1" means a user with its posts, and "0"
            // means a post with its users.
            string sUserOrPost;
            if (ButPost.Checked)
                sUserOrPost = "1";
            else sUserOrPost = "0";
            // The upload holds two tables: one OperationData row naming the fixed code, and a
            // TreeTable with every pair that should exist after the save.
            DataTable dtRightData = GetRightData();

			AccessDataSet datasetManage = new AccessDataSet();
            DataSet dsUpLoad = datasetManage.CreatInDataSet("Gy_UserPost_SavePrjRight");
            DataTable dtOperationData = new DataTable("OperationData");

            dtOperationData.Columns.Add("DataBasesName");
            dtOperationData.Columns.Add("Code");
            dtOperationData.Columns.Add("UserOrPost");
            DataRow rowData = dtOperationData.NewRow();

            rowData["DataBasesName"] = DataBasesName;
            string sCode = "";
            if (ButPost.Checked)
            {
                if (tvUser.Nodes.Count > 0)
                    sCode = tvUser.SelectedNode.Tag.ToString().Trim();
                rowData["Code"] = sCode;
            }
            else
            {
                if (tvFunction.Nodes.Count > 0)
                    sCode = tvFunction.SelectedNode.Tag.ToString().Trim();
                rowData["Code"] = sCode;
            }
            rowData["UserOrPost"] = sUserOrPost;
            dtOperationData.Rows.Add(rowData);
            dsUpLoad.Tables.Add(dtOperationData);
            dsUpLoad.Tables.Add(dtRightData);

            // An empty fixed code ends the save before the service call, and no message is shown.
            if (sCode == "")
                return false;

            DataSet dsDownLoad = new DataSet();
            // On success, dsDownLoad is not read; only the message is shown.
            if (StaticVariable.sZENLEREXWebService.Execute(dsUpLoad, ref dsDownLoad))
            {
                //消息窗口
                MessageWindow.Show("保存成功！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            else
            {
                // On failure, the text shown is the first Message in the Exception table the
                // service returned.
                MessageWindow.Show(dsDownLoad.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// 查询权限
        /// </summary>
        private bool QueryOperation(TreeView tv)
        {
			// Asks the service for all posts, with a Flag per post for the user selected in
			// tvUser. It is called from tvUser_AfterSelect, so a selected node exists.
			AccessDataSet datasetManage = new AccessDataSet();

            DataSet dsUpLoad = datasetManage.CreatInDataSet("Gy_UserPost_UserTree");
            DataTable dtOperationData = new DataTable("OperationData");

            dtOperationData.Columns.Add("DataBasesName");
            dtOperationData.Columns.Add("UserCode");
            DataRow rowData = dtOperationData.NewRow();
            rowData["DataBasesName"] = DataBasesName;
            // On the first load the root node is selected, and its Tag is an empty string, so the
            // request carries no user code.
            rowData["UserCode"] = tvUser.SelectedNode.Tag.ToString();

            dtOperationData.Rows.Add(rowData);
            dsUpLoad.Tables.Add(dtOperationData);
            DataSet dsDownLoad = new DataSet();

            if (StaticVariable.sZENLEREXWebService.Execute(dsUpLoad, ref dsDownLoad))
            {
                StaticFunctionTable = dsDownLoad.Tables["BaseSetDataTable"].Copy();
                DataTable dtPostData = dsDownLoad.Tables["BaseSetDataTable"].Copy();

                // The first call builds the post tree; later calls only set each existing node's
                // tick from its row's Flag, inside BeginUpdate and EndUpdate to avoid a redraw per
                // node.
                if (SelectPost == 0)
                    AddTreeNode(dtPostData, tv);
                else
                {
                    tvFunction.BeginUpdate();
                    PostTreeCallRecursive(tvFunction, dtPostData);
                    tvFunction.EndUpdate();
                }

                return true;
            }
            else
            {
                //消息窗口
                MessageWindow.Show(dsDownLoad.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A failed query empties the user tree after the error is shown.
                tvUser.Nodes.Clear();
                return false;
            }
        }

        /// <summary>
        /// 查询权限
        /// </summary>
        private bool QueryAllUserOperation(TreeView tv)
        {
            // Has two paths. When UserPostChange is 0, it asks the service for the user list, with
            // flags for the selected post in user mode. When UserPostChange is 1, it only filters
            // the cached list.
            string sUserOrPost = "";
            if (ButPost.Checked)
                sUserOrPost = "1";
            else
                sUserOrPost = "0";
			AccessDataSet datasetManage = new AccessDataSet();

            DataSet dsUpLoad = datasetManage.CreatInDataSet("Gy_UserPost_AllProject");
            DataTable dtOperationData = new DataTable("OperationData");

            dtOperationData.Columns.Add("DataBasesName");
            dtOperationData.Columns.Add("UserOrPost");
            DataRow rowData = dtOperationData.NewRow();
            rowData["DataBasesName"] = DataBasesName;
            rowData["UserOrPost"] = sUserOrPost;

            // The PostCode column is added only in user mode, and it reads the selected post, so
            // tvFunction must have a selection by then.
            if (ButUser.Checked)
            {
                dtOperationData.Columns.Add("PostCode");
                rowData["PostCode"] = tvFunction.SelectedNode.Tag.ToString();
            }

            dtOperationData.Rows.Add(rowData);
            dsUpLoad.Tables.Add(dtOperationData);

            string sFilter = txtUser.Text.Trim();
            DataRow[] rows = null;
            DataSet dsDownLoad = new DataSet();
            if (UserPostChange == 0)
            {
                if (StaticVariable.sZENLEREXWebService.Execute(dsUpLoad, ref dsDownLoad))
                {
                    DataTable dtUserData = dsDownLoad.Tables["BaseSetDataTable"];

                    // On the first load the tree is built; afterwards only ticks change, so a
                    // filtered tree keeps its reduced set of nodes.
                    if (SelectUser == 0)
                        AddUserTreeNode(dtUserData, tv);
                    else
                    {
                        tvUser.BeginUpdate();
                        UserTreeCallRecursive(tvUser, dtUserData);
                        tvUser.EndUpdate();
                    }
                    // The cache is replaced on every service load, and NameToChar is filled from
                    // CommonFunction.GetFirstLetter of each UserName so that the filter can match
                    // it as well as the code.
                    Dt_UserPostData = dtUserData.Copy();
                    Dt_UserPostData.Columns.Add("NameToChar");
                    for (int i = 0; i < Dt_UserPostData.Rows.Count; i++)
                        Dt_UserPostData.Rows[i]["NameToChar"] = CommonFunction.GetFirstLetter(Dt_UserPostData.Rows[i]["UserName"].ToString().Trim());
                    return true;
                }
                else
                {
                    //消息窗口
                    MessageWindow.Show(dsDownLoad.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tvUser.Nodes.Clear();
                    return false;
                }
            }
            else
            {
                // Filter path: it requires the root node at tvUser.Nodes[0], which
                // txtUser_TextChanged checks before calling.
                DataTable dtUser = Dt_UserPostData;
                // The ticks shown, saved or not, go into the cached list before the tree is rebuilt from it.
                foreach (TreeNode tn in tvUser.Nodes[0].Nodes)
                    foreach (DataRow dr in dtUser.Rows)
                        if (dr["UserCode"].ToString().Trim() == tn.Tag.ToString())
                            dr["Flag"] = tn.Checked ? 1 : 0;
                // The LIKE wildcards and brackets are bracketed, and single quotes doubled, so the
                // text stays a literal prefix. For example, o'b becomes o''b and a* becomes a[*].
                string sEscapedFilter = Regex.Replace(sFilter, @"[\[\]*%]", "[$0]").Replace("'", "''");
                rows = dtUser.Select("UserCode LIKE '" + sEscapedFilter + "%' OR NameToChar LIKE '" + sEscapedFilter + "%'");
                DataTable dtCopyTable;
                // When nothing matches, the tree keeps its previous nodes instead of going empty.
                if (rows.Length > 0)
                {
                    dtCopyTable = Dt_UserPostData.Clone();
                    foreach (DataRow row in rows)
                    {
                        dtCopyTable.Rows.Add(row.ItemArray);
                    }
                    AddUserTreeNode(dtCopyTable, tv);
                }

                // Selecting the first user fires tvUser_AfterSelect, so in post mode that user's
                // posts are loaded.
                TreeNode RootNode = tvUser.Nodes[0];
                tvUser.SelectedNode = RootNode.Nodes[0];
                UserPostChange = 0;
                return true;

            }
        }

        /// <summary>
        /// 树控件增加节点
        /// </summary>
        private void AddTreeNode(DataTable dtCodeHelp, TreeView tvTree)
        {
            // An empty result clears the tree. Otherwise, every post goes under a single root
            // "用户岗位" whose Tag is "0".
            if (dtCodeHelp.Rows.Count == 0)
            {
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                tvTree.EndUpdate();
            }
            else
            {
                string sNameKey = "PostName";
                string sCodeKey = "PostCode";
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                TreeNode node = new TreeNode("用户岗位");
                node.Tag = "0";
                node.Checked = false;
                tvTree.Nodes.Add(node);
                for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
                {
                    DataRow tDrow = dtCodeHelp.Rows[i];
                    string sName = tDrow[sNameKey].ToString().Trim();
                    string sCode = tDrow[sCodeKey].ToString().Trim();
                    // The parent is always "0", so each post is attached to the root:
                    // CallRecursive visits the root first, and the root's Tag matches.
                    string sParentNode = "0";
                    // Flag must be an integer string, or Int32.Parse throws; 1 ticks the node, and
                    // any other number leaves it unticked.
                    int Flag = Int32.Parse(tDrow["Flag"].ToString());
                    // For example, PostCode "A01", PostName "Sales" and Flag "1" give a ticked
                    // node "(A01)Sales" whose Tag is "A01".
                    TreeNode tNode = new TreeNode("(" + sCode + ")" + sName);
                    tNode.Tag = sCode;
                    if (Flag == 1)
                        tNode.Checked = true;

                    if (sParentNode == "")
                    {
                        tvTree.Nodes.Add(tNode);
                        tNode.Expand();
                    }
                    else
                    {
                        TreeNode tnFindNode = CallRecursive(tvTree, sParentNode);
                        if (tnFindNode != null)
                            tnFindNode.Nodes.Add(tNode);
                    }
                }
                TreeNodeCollection tncAllCode = tvTree.Nodes;
                foreach (TreeNode tnCode in tncAllCode)
                    tnCode.Expand();
                tvTree.EndUpdate();
                // Selecting the root fires AfterSelect; in user mode, tvFunction_AfterSelect then
                // queries the users for the root Tag "0".
                if (tvTree.Nodes.Count > 0)
                    tvTree.SelectedNode = tvTree.Nodes[0];
            }
        }

        /// <summary>
        /// Rebuilds the user tree as the root "系统用户", with an empty Tag, and one child per row,
        /// labelled and ticked the same way as in AddTreeNode.
        /// </summary>
        private void AddUserTreeNode(DataTable dtCodeHelp, TreeView tvTree)
        {
            if (dtCodeHelp.Rows.Count == 0)
            {
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                tvTree.EndUpdate();

            }
            else
            {
                string sNameKey = "UserName";
                string sCodeKey = "UserCode";
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                TreeNode node = new TreeNode("系统用户");
                node.Tag = "";
                tvTree.Nodes.Add(node);
                for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
                {
                    DataRow tDrow = dtCodeHelp.Rows[i];
                    string sName = tDrow[sNameKey].ToString().Trim();
                    string sCode = tDrow[sCodeKey].ToString().Trim();
                    // Same rule as for posts: Flag must parse as an integer, and only 1 ticks the
                    // node.
                    int Flag = Int32.Parse(tDrow["Flag"].ToString());
                    TreeNode tNode = new TreeNode("(" + sCode + ")" + sName);
                    tNode.Tag = sCode;
                    if (Flag == 1)
                        tNode.Checked = true;

                    node.Nodes.Add(tNode);
                }
                tvTree.ExpandAll();

                tvTree.EndUpdate();
                // Only post mode selects the root here, and that selection starts the post query
                // through tvUser_AfterSelect; in user mode the selection is left to the caller.
                if (ButPost.Checked && tvTree.Nodes.Count > 0)
                    tvTree.SelectedNode = tvTree.Nodes[0];
            }
        }

        /// <summary>
        ///递归查询树节点
        /// </summary>
        private TreeNode GetRecursive(TreeNode treeNode, String sKey)
        {
            // Depth-first search for the first node whose Tag text equals sKey, checking the node
            // itself before its children, in order. It returns null if nothing matches.
            if ((treeNode.Tag != null) && (treeNode.Tag.ToString() == sKey))
            {
                return treeNode;
            }
            else 
            {
                foreach (TreeNode tn in treeNode.Nodes)
                {
                    var rtn = GetRecursive(tn, sKey);
                    if (rtn != null)
                        return rtn;
                }
                
                return null;
            }
        }

        /// <summary>
        /// 调用递归查询树节点
        /// </summary>
        private TreeNode CallRecursive(TreeView treeView, string sKey)
        {
            // Searches each top-level node in turn and returns the first match found across the
            // whole tree.
            TreeNodeCollection nodes = treeView.Nodes;
            foreach (TreeNode n in nodes)
            {
                var rtn = GetRecursive(n, sKey);
                if(rtn!=null)
                    return rtn;
            }
            return null;
        }

        /// <summary>
        /// 获取已选的节点
        /// </summary>
        private DataTable CallRecursive(TreeView treeView)
        {
            // Returns one NodeTag row per ticked leaf node at any depth. A ticked node that has
            // children is not listed itself; only its ticked leaves are.
            DataTable dtCheck= new DataTable("CheckTable");
            DataRow Drow=null;

            dtCheck.Columns.Add("NodeTag");
            dtCheck.Columns.Add("NodeIndex");

            TreeNodeCollection nodes = treeView.Nodes;
            foreach (TreeNode treeNode in nodes)
            {
                if(treeNode.Checked)
                {
                    if(treeNode.Nodes.Count==0)
                    {
                        Drow=dtCheck.NewRow();
                        Drow["NodeTag"]=treeNode.Tag.ToString();
                        dtCheck.Rows.Add(Drow);
                    }
                }

                // Walks the children of every top-level node, ticked or not, so a ticked leaf
                // under an unticked parent is still collected.
                GetRecursive(treeNode,dtCheck);
            }
            return dtCheck;
        }

        /// <summary>
        /// 递归将选中的节点放到DataTable
        /// </summary>
        private void GetRecursive(TreeNode treeNode,DataTable dtCheck)
        {
            DataRow Drow=null;

            // Same leaf-only rule as CallRecursive(TreeView), applied level by level down the
            // subtree.
            foreach (TreeNode tn in treeNode.Nodes)
            {
                if(tn.Checked)
                    if(tn.Nodes.Count==0)
                    {
                        Drow=dtCheck.NewRow();
                        Drow["NodeTag"]=tn.Tag.ToString();
                        dtCheck.Rows.Add(Drow);
                    }
                GetRecursive(tn,dtCheck);
            }
        }
        /// <summary>
        /// 递归设置
        /// </summary>
        private void CheckRecursive(TreeNode treeNode,bool CheckFlag)
        {
            // Gives every descendant the same check state as the node; for example, ticking the
            // root of the post tree ticks every post.
            foreach (TreeNode tn in treeNode.Nodes)
            {
                tn.Checked=CheckFlag;
                CheckRecursive(tn,CheckFlag);
            }

        }

        private void tvFunction_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            SelectChanged = 1;
            // Setting Checked on the children raises AfterCheck again for each of them, so the
            // cascade also runs through these nested events.
            CheckRecursive(e.Node,e.Node.Checked);	
        }

        private void tvUser_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Runs in both modes: in post mode it loads the posts for the selected user, and in
            // user mode it refreshes the ticks on the post tree, whose checkboxes are then hidden.
            QueryOperation(tvFunction);	
            SelectChanged = 0;

        }

        /// <summary>
        /// 去除重复的节点编码
        /// </summary>
        private DataTable GetDistinctCode(string CodeRule, DataTable dtCheck)
        {
            // Copies the NodeTag values into a one-column table, keeping only the first row for
            // each value, in their original order.
            DataTable tmpTable = new DataTable("AllNode");
            tmpTable.Columns.Add("Value");
            DataRow Drow = null;

            string sValue = "";

            foreach (DataRow dr in dtCheck.Rows)
            {
                sValue = dr["NodeTag"].ToString();

                // The value is placed inside a quoted DataTable.Select filter, so a match means
                // the value is already in the table.
                if (tmpTable.Select("Value='" + sValue + "'").Length <= 0)
                {
                    Drow = tmpTable.NewRow();
                    Drow["Value"] = sValue;
                    tmpTable.Rows.Add(Drow);
                }
            }
            return tmpTable;
        }

        /// <summary>
        /// Sets a node's tick from the first row whose UserCode equals its trimmed Tag, and leaves
        /// nodes with no matching row unchanged. It returns null in every case, so the caller
        /// visits the whole tree.
        /// </summary>
        private TreeNode UserTreeGetRecursive(TreeNode treeNode, DataTable dt)
        {
            if (treeNode.Tag != null)
            {
                string sTag = treeNode.Tag.ToString().Trim();
                DataRow[] rows = dt.Select("UserCode='" + sTag + "'");
                if ((rows != null) && (rows.Length > 0))
                {
                    int flag = Convert.ToInt32(rows[0]["Flag"].ToString());
                    treeNode.Checked = flag == 1;
                }
            }
            foreach (TreeNode tn in treeNode.Nodes)
            {
                var rtn = UserTreeGetRecursive(tn,dt);
                if (rtn != null)
                    return rtn;
            }
            return null;
        }

        /// <summary>
        /// Applies UserTreeGetRecursive to every top-level node and its subtree.
        /// </summary>
        private TreeNode UserTreeCallRecursive(TreeView treeView,DataTable dt)
        {
            TreeNodeCollection nodes = treeView.Nodes;
            foreach (TreeNode n in nodes)
            {
                var rtn = UserTreeGetRecursive(n, dt);
                if (rtn != null)
                    return rtn;
            }
            return null;
        }

        /// <summary>
        /// Same as UserTreeGetRecursive, but it matches nodes by PostCode.
        /// </summary>
        private TreeNode PostTreeGetRecursive(TreeNode treeNode, DataTable dt)
        {
            if (treeNode.Tag != null)
            {
                string sTag = treeNode.Tag.ToString().Trim();
                DataRow[] rows = dt.Select("PostCode='" + sTag + "'");
                if ((rows != null) && (rows.Length > 0))
                {
                    int flag = Convert.ToInt32(rows[0]["Flag"].ToString());
                    treeNode.Checked = flag == 1;
                }
            }
            foreach (TreeNode tn in treeNode.Nodes)
            {
                var rtn = PostTreeGetRecursive(tn, dt);
                if (rtn != null)
                    return rtn;
            }
            return null;
        }

        /// <summary>
        /// Applies PostTreeGetRecursive to every top-level node and its subtree.
        /// </summary>
        private TreeNode PostTreeCallRecursive(TreeView treeView, DataTable dt)
        {
            TreeNodeCollection nodes = treeView.Nodes;
            foreach (TreeNode n in nodes)
            {
                var rtn = PostTreeGetRecursive(n, dt);
                if (rtn != null)
                    return rtn;
            }
            return null;
        }
        #endregion



        /// <summary>
        /// Raised both when post mode is turned on and when it is turned off, because the two radio
        /// buttons share one group.
        /// </summary>
        private void ButPost_CheckedChanged(object sender, System.EventArgs e)
        {
            if(ButPost.Checked)
            {
                string sCode="";
                // Remembers the selected code so that the same item can be selected again after
                // the checkboxes switch sides.
                if(tvUser.Nodes.Count>0)
                    sCode = tvUser.SelectedNode.Tag.ToString().Trim();
                tvUser.CheckBoxes = false;
                tvFunction.CheckBoxes = true;
                tvUser.ExpandAll();
                if(tvUser.Nodes.Count>0)
                {
                    // Selects the root, then the child whose Tag equals the remembered code. Each
                    // change of selection fires AfterSelect, and if no child matches, the root
                    // stays selected.
                    tvUser.SelectedNode = tvUser.Nodes[0];
                    TreeNode node = tvUser.Nodes[0];
                    for(int i=0;i<node.Nodes.Count;i++)
                    {
                        if(node.Nodes[i].Tag.ToString().Trim()==sCode.Trim())
                        {
                            tvUser.SelectedNode = node.Nodes[i];
                            break;
                        }
                    }
                }
            }
            else
            {
                // User mode: the selected post is remembered so that it can be selected again.
                string sCode="";
                if(tvFunction.Nodes.Count>0)
                    sCode = tvFunction.SelectedNode.Tag.ToString().Trim();
                tvUser.CheckBoxes = true;
                tvFunction.CheckBoxes = false;
 
                // Selecting the root and then the matching post fires tvFunction_AfterSelect each
                // time, and each call reloads the users for the post that is then selected.
                tvFunction.ExpandAll();
                if(tvFunction.Nodes.Count>0)
                {
                    tvFunction.SelectedNode = tvFunction.Nodes[0];
                    TreeNode node = tvFunction.Nodes[0];
                    for(int i=0;i<node.Nodes.Count;i++)
                    {
                        if(node.Nodes[i].Tag.ToString().Trim()==sCode.Trim())
                        {
                            tvFunction.SelectedNode = node.Nodes[i];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only in user mode does choosing a post reload the user list with each user's flag for
        /// that post.
        /// </summary>
        private void tvFunction_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (ButUser.Checked)
                QueryAllUserOperation(tvUser);	
        }

        /// <summary>
        /// Each keystroke filters the cached user list; the call is skipped while the user tree is
        /// empty, because the filter path reads its root node.
        /// </summary>
        private void txtUser_TextChanged(object sender, System.EventArgs e)
        {
            if (tvUser.Nodes.Count > 0)
            {
                UserPostChange = 1;
                QueryAllUserOperation(tvUser);
            }
        }

       
    }
}
