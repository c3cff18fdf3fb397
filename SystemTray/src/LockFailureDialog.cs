/*
 * Shows a fixed-size dialog with an error icon and a resource message, offering three choices.
 * Each button's Click handler sets DialogResult and closes the form. The save-locally choice first
 * opens a folder browser and keeps any chosen folder in SelectedPath. A caller builds it with an
 * id, shows it modally, then reads DialogResult, Id and SelectedPath.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SystemTray.Properties;

namespace SystemTray
{
    /// <summary>
    /// The caller reads the choice from DialogResult: Cancel for cancel, OK for save locally, Yes
    /// for save as new file.
    /// </summary>
    public class LockFailureDialog : Form
    {
        #region Public Fields

        /// <summary>
        /// The id given to the constructor, kept for the caller once the dialog closes.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Set only when the folder browser returns OK; otherwise it keeps its earlier value, null
        /// on a new dialog.
        /// </summary>
        public string SelectedPath { get; set; }

        #endregion Public Fields

        #region Private Fields

        private IContainer components;
        private Button saveLocalBtn;
        private Button saveNewBtn;
        private Button cancelBtn;
        private Label label1;
        private Panel panel1;
        private PictureBox pictureBox1;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// InitializeComponent must run first, because it creates the buttons and attaches their
        /// Click handlers. The dialog stores Id but never reads it.
        /// </summary>
        public LockFailureDialog(string id)
        {
            this.InitializeComponent();
            this.Id = id;
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void saveLocalBtn_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            // The folder browser is modal over this dialog, so the result is set only after the
            // user closes it.
            if ((folderBrowserDialog1.ShowDialog() == DialogResult.OK))
            {
                this.SelectedPath = folderBrowserDialog1.SelectedPath;
            }

            // OK is returned even when the folder browser was cancelled, so the caller must check
            // SelectedPath as well.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void saveNewBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        #endregion Private Methods

        /// <summary>
        /// SuspendLayout and the matching ResumeLayout calls batch layout while the controls are
        /// placed. The label's MaximumSize of 300 by 0 makes its text wrap at 300 wide, with no
        /// limit on height.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemTray.LockFailureDialog));
            this.saveLocalBtn = new System.Windows.Forms.Button();
            this.saveNewBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // saveLocalBtn
            // 
            this.saveLocalBtn.Location = new System.Drawing.Point(363, 190);
            this.saveLocalBtn.Name = "saveLocalBtn";
            this.saveLocalBtn.Size = new System.Drawing.Size(115, 26);
            this.saveLocalBtn.TabIndex = 0;
            this.saveLocalBtn.Text = SystemTray.Properties.Resources.SaveLocally;
            this.saveLocalBtn.UseVisualStyleBackColor = true;
            this.saveLocalBtn.Click += new System.EventHandler(this.saveLocalBtn_Click);
            // 
            // saveNewBtn
            // 
            this.saveNewBtn.Location = new System.Drawing.Point(217, 190);
            this.saveNewBtn.Name = "saveNewBtn";
            this.saveNewBtn.Size = new System.Drawing.Size(140, 26);
            this.saveNewBtn.TabIndex = 1;
            this.saveNewBtn.Text = SystemTray.Properties.Resources.SaveAsNewFile;
            this.saveNewBtn.UseVisualStyleBackColor = true;
            this.saveNewBtn.Click += new System.EventHandler(this.saveNewBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Location = new System.Drawing.Point(15, 190);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(89, 26);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = SystemTray.Properties.Resources.Cancel;
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label1.Location = new System.Drawing.Point(103, 68);
            this.label1.MaximumSize = new System.Drawing.Size(300, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(299, 40);
            this.label1.TabIndex = 3;
            this.label1.Text = SystemTray.Properties.Resources.SyncFailureLock;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(-2, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(498, 170);
            this.panel1.TabIndex = 4;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = SystemTray.Properties.Resources.error;
            this.pictureBox1.Location = new System.Drawing.Point(40, 72);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(34, 36);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // LockFailureDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 228);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.saveNewBtn);
            this.Controls.Add(this.saveLocalBtn);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LockFailureDialog";
            this.Text = "Onvio Link";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }

}
