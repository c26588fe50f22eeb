using ABBInternal.GUISupport;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RobotStudio.UI.DataRecorder
{
   partial class SignalRecordingsCtrl
   {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalRecordingsCtrl));
         this.menuItemAnalyze = new System.Windows.Forms.ToolStripMenuItem();
         this.menuItemExport = new System.Windows.Forms.ToolStripMenuItem();
         this.menuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
         this.menuItemRename = new System.Windows.Forms.ToolStripMenuItem();
         this.stripItemViewBy = new System.Windows.Forms.ToolStripSplitButton();
         this.stripItemViewByToday = new System.Windows.Forms.ToolStripMenuItem();
         this.stripItemViewByOrder = new System.Windows.Forms.ToolStripMenuItem();
         this.stripItemViewByDate = new System.Windows.Forms.ToolStripMenuItem();
         this.stripItemViewByDuration = new System.Windows.Forms.ToolStripMenuItem();
         this.headerName = new System.Windows.Forms.ColumnHeader();
         this.listViewRecordings = new System.Windows.Forms.ListView();
         this.headerDuration = new System.Windows.Forms.ColumnHeader();
         var headerSize = new System.Windows.Forms.ColumnHeader();
         var contextMenuSessions = new System.Windows.Forms.ContextMenuStrip(this.components);
         var toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
         var toolStripSessions = new System.Windows.Forms.ToolStrip();
         contextMenuSessions.SuspendLayout();
         toolStripSessions.SuspendLayout();
         this.SuspendLayout();
         // 
         // contextMenuSessions
         // 
         contextMenuSessions.Items.AddRange(new ToolStripItem[] {
            this.menuItemAnalyze,
            this.menuItemExport,
            toolStripSeparator1,
            this.menuItemDelete,
            this.menuItemRename});
         contextMenuSessions.Name = "contextMenuSessions";
         resources.ApplyResources(contextMenuSessions, "contextMenuSessions");
         contextMenuSessions.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuSessions_Opening);
         // 
         // menuItemAnalyze
         // 
         resources.ApplyResources(this.menuItemAnalyze, "menuItemAnalyze");
         this.menuItemAnalyze.Name = "menuItemAnalyze";
         this.menuItemAnalyze.Click += new System.EventHandler(this.menuItemAnalyze_Click);
         // 
         // menuItemExport
         // 
         this.menuItemExport.Name = "menuItemExport";
         resources.ApplyResources(this.menuItemExport, "menuItemExport");
         this.menuItemExport.Click += new System.EventHandler(this.menuItemExport_Click);
         // 
         // toolStripSeparator1
         // 
         toolStripSeparator1.Name = "toolStripSeparator1";
         resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
         // 
         // menuItemDelete
         // 
         this.menuItemDelete.Name = "menuItemDelete";
         resources.ApplyResources(this.menuItemDelete, "menuItemDelete");
         this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
         // 
         // menuItemRename
         // 
         this.menuItemRename.Name = "menuItemRename";
         resources.ApplyResources(this.menuItemRename, "menuItemRename");
         this.menuItemRename.Click += new System.EventHandler(this.menuItemRename_Click);
         // 
         // toolStripSessions
         // 
         toolStripSessions.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
         toolStripSessions.Items.AddRange(new ToolStripItem[] {
            this.stripItemViewBy});
         resources.ApplyResources(toolStripSessions, "toolStripSessions");
         toolStripSessions.Name = "toolStripSessions";
         toolStripSessions.TabStop = true;
         // 
         // stripItemViewBy
         // 
         this.stripItemViewBy.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
         this.stripItemViewBy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
         this.stripItemViewBy.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stripItemViewByToday,
            this.stripItemViewByOrder,
            this.stripItemViewByDate,
            this.stripItemViewByDuration});
         resources.ApplyResources(this.stripItemViewBy, "stripItemViewBy");
         this.stripItemViewBy.Name = "stripItemViewBy";
         this.stripItemViewBy.ButtonClick += new System.EventHandler(this.toolStripViewBy_ButtonClick);
         // 
         // stripItemViewByToday
         // 
         this.stripItemViewByToday.AutoToolTip = true;
         this.stripItemViewByToday.Name = "stripItemViewByToday";
         resources.ApplyResources(this.stripItemViewByToday, "stripItemViewByToday");
         this.stripItemViewByToday.Click += new System.EventHandler(this.toolStripViewBy_ButtonClick);
         // 
         // stripItemViewByOrder
         // 
         this.stripItemViewByOrder.AutoToolTip = true;
         this.stripItemViewByOrder.Name = "stripItemViewByOrder";
         resources.ApplyResources(this.stripItemViewByOrder, "stripItemViewByOrder");
         this.stripItemViewByOrder.Click += new System.EventHandler(this.toolStripViewBy_ButtonClick);
         // 
         // stripItemViewByDate
         // 
         this.stripItemViewByDate.AutoToolTip = true;
         this.stripItemViewByDate.Name = "stripItemViewByDate";
         resources.ApplyResources(this.stripItemViewByDate, "stripItemViewByDate");
         this.stripItemViewByDate.Click += new System.EventHandler(this.toolStripViewBy_ButtonClick);
         // 
         // stripItemViewByDuration
         // 
         this.stripItemViewByDuration.AutoToolTip = true;
         this.stripItemViewByDuration.Name = "stripItemViewByDuration";
         resources.ApplyResources(this.stripItemViewByDuration, "stripItemViewByDuration");
         this.stripItemViewByDuration.Click += new System.EventHandler(this.toolStripViewBy_ButtonClick);
         // 
         // headerSize
         // 
         resources.ApplyResources(headerSize, "headerSize");
         // 
         // headerName
         // 
         resources.ApplyResources(this.headerName, "headerName");
         // 
         // listViewRecordings
         // 
         this.listViewRecordings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.headerName,
            this.headerDuration,
            headerSize});
         this.listViewRecordings.ContextMenuStrip = contextMenuSessions;
         resources.ApplyResources(this.listViewRecordings, "listViewRecordings");
         this.listViewRecordings.FullRowSelect = true;
         this.listViewRecordings.GridLines = true;
         this.listViewRecordings.LabelEdit = true;
         this.listViewRecordings.Name = "listViewRecordings";
         this.listViewRecordings.ShowItemToolTips = true;
         this.listViewRecordings.Sorting = System.Windows.Forms.SortOrder.Descending;
         this.listViewRecordings.UseCompatibleStateImageBehavior = false;
         this.listViewRecordings.View = System.Windows.Forms.View.Details;
         this.listViewRecordings.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewRecordings_AfterLabelEdit);
         this.listViewRecordings.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewRecordings_ColumnClick);
         this.listViewRecordings.ItemActivate += new System.EventHandler(this.listViewRecordings_ItemActivate);
         this.listViewRecordings.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewRecordings_KeyDown);
         // 
         // headerDuration
         // 
         resources.ApplyResources(this.headerDuration, "headerDuration");
         // 
         // SignalRecordingsCtrl
         // 
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.listViewRecordings);
         this.Controls.Add(toolStripSessions);
         this.Name = "SignalRecordingsCtrl";
         this.Load += new System.EventHandler(this.SignalRecordingsCtrl_Load);
         contextMenuSessions.ResumeLayout(false);
         toolStripSessions.ResumeLayout(false);
         toolStripSessions.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion

      ToolStripMenuItem menuItemAnalyze;
      ToolStripMenuItem menuItemExport;
      ToolStripMenuItem menuItemDelete;
      ToolStripSplitButton stripItemViewBy;
      ToolStripMenuItem stripItemViewByOrder;
      ToolStripMenuItem stripItemViewByDate;
      ToolStripMenuItem stripItemViewByDuration;
      ListView listViewRecordings;
      ColumnHeader headerDuration;
      ToolStripMenuItem stripItemViewByToday;
      ToolStripMenuItem menuItemRename;
      ColumnHeader headerName;
   }
}
