namespace SOLRIFEN.Drivers.TaskManager
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.appIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openLocalDocumentsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.pauseTimeMonitorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseTimeMonitorContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem15Min = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem30Min = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemEndOfHour = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem1Hour = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTomorrow = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeTimeMonitorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showTimeMonitorDialogMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.contextMenuStrip1.SuspendLayout();
            this.pauseTimeMonitorContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // appIcon
            // 
            this.appIcon.ContextMenuStrip = this.contextMenuStrip1;
            this.appIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("appIcon.Icon")));
            this.appIcon.Text = "Onvio";
            this.appIcon.Visible = true;
            this.appIcon.DoubleClick += new System.EventHandler(this.AppIconOnDoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openLocalDocumentsMenuItem,
            this.updateNowToolStripMenuItem,
            this.toolStripSeparator1,
            this.pauseTimeMonitorMenuItem,
            this.resumeTimeMonitorMenuItem,
            this.showTimeMonitorDialogMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(43, 148);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // openLocalDocumentsMenuItem
            // 
            this.openLocalDocumentsMenuItem.Name = "openLocalDocumentsMenuItem";
            this.openLocalDocumentsMenuItem.Size = new System.Drawing.Size(42, 22);
            this.openLocalDocumentsMenuItem.Click += new System.EventHandler(this.OpenLocalDocumentsToolStripMenuItem_Click);
            // 
            // updateNowToolStripMenuItem
            // 
            this.updateNowToolStripMenuItem.Name = "updateNowToolStripMenuItem";
            this.updateNowToolStripMenuItem.Size = new System.Drawing.Size(42, 22);
            this.updateNowToolStripMenuItem.Click += new System.EventHandler(this.updateNowToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.toolStripSeparator1.Size = new System.Drawing.Size(39, 6);
            // 
            // pauseTimeMonitorMenuItem
            // 
            this.pauseTimeMonitorMenuItem.DropDown = this.pauseTimeMonitorContextMenuStrip;
            this.pauseTimeMonitorMenuItem.Name = "pauseTimeMonitorMenuItem";
            this.pauseTimeMonitorMenuItem.Size = new System.Drawing.Size(42, 22);
            // 
            // pauseTimeMonitorContextMenuStrip
            // 
            this.pauseTimeMonitorContextMenuStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.pauseTimeMonitorContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem15Min,
            this.menuItem30Min,
            this.menuItemEndOfHour,
            this.menuItem1Hour,
            this.menuItemTomorrow});
            this.pauseTimeMonitorContextMenuStrip.Name = "pauseTimeMonitorContextMenuStrip";
            this.pauseTimeMonitorContextMenuStrip.OwnerItem = this.pauseTimeMonitorMenuItem;
            this.pauseTimeMonitorContextMenuStrip.Size = new System.Drawing.Size(68, 114);
            // 
            // menuItem15Min
            // 
            this.menuItem15Min.Name = "menuItem15Min";
            this.menuItem15Min.Size = new System.Drawing.Size(67, 22);
            this.menuItem15Min.Click += new System.EventHandler(this.menuItem15Min_Click);
            // 
            // menuItem30Min
            // 
            this.menuItem30Min.Name = "menuItem30Min";
            this.menuItem30Min.Size = new System.Drawing.Size(67, 22);
            this.menuItem30Min.Click += new System.EventHandler(this.menuItem30Min_Click);
            // 
            // menuItemEndOfHour
            // 
            this.menuItemEndOfHour.Name = "menuItemEndOfHour";
            this.menuItemEndOfHour.Size = new System.Drawing.Size(67, 22);
            this.menuItemEndOfHour.Click += new System.EventHandler(this.menuItemEndOfHour_Click);
            // 
            // menuItem1Hour
            // 
            this.menuItem1Hour.Name = "menuItem1Hour";
            this.menuItem1Hour.Size = new System.Drawing.Size(67, 22);
            this.menuItem1Hour.Click += new System.EventHandler(this.menuItem1Hour_Click);
            // 
            // menuItemTomorrow
            // 
            this.menuItemTomorrow.Name = "menuItemTomorrow";
            this.menuItemTomorrow.Size = new System.Drawing.Size(67, 22);
            this.menuItemTomorrow.Click += new System.EventHandler(this.menuItemTomorrow_Click);
            // 
            // resumeTimeMonitorMenuItem
            // 
            this.resumeTimeMonitorMenuItem.Name = "resumeTimeMonitorMenuItem";
            this.resumeTimeMonitorMenuItem.Size = new System.Drawing.Size(42, 22);
            this.resumeTimeMonitorMenuItem.Click += new System.EventHandler(this.resumeTimeMonitorMenuItem_Click);
            // 
            // showTimeMonitorDialogMenuItem
            // 
            this.showTimeMonitorDialogMenuItem.Name = "showTimeMonitorDialogMenuItem";
            this.showTimeMonitorDialogMenuItem.Size = new System.Drawing.Size(42, 22);
            this.showTimeMonitorDialogMenuItem.Click += new System.EventHandler(this.showTimeMonitorDialogMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(39, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(42, 22);
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(601, 341);
            this.elementHost1.TabIndex = 1;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(601, 341);
            this.Controls.Add(this.elementHost1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(612, 363);
            this.Name = "Form1";
            this.Opacity = 0D;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_Closing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.contextMenuStrip1.ResumeLayout(false);
            this.pauseTimeMonitorContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.NotifyIcon appIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem openLocalDocumentsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.ToolStripMenuItem updateNowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem pauseTimeMonitorMenuItem;
        private System.Windows.Forms.ContextMenuStrip pauseTimeMonitorContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuItem15Min;
        private System.Windows.Forms.ToolStripMenuItem menuItem30Min;
        private System.Windows.Forms.ToolStripMenuItem menuItem1Hour;
        private System.Windows.Forms.ToolStripMenuItem menuItemEndOfHour;
        private System.Windows.Forms.ToolStripMenuItem menuItemTomorrow;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem resumeTimeMonitorMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showTimeMonitorDialogMenuItem;
    }
}
