using System;
using System.ComponentModel;
using System.Windows.Forms;
using SOLRIFENEndpoints;
using PassiveTimer.Desktop.Properties;

namespace PassiveTimerUI
{
  /// <summary>
  /// Says how long the user was idle (counting on while it is open) and offers the window title as
  /// the description to keep. The caller reads the choice from DialogResult: Yes to keep the log,
  /// anything else to discard the time.
  /// </summary>
  public class IdleTrackerPromptDialog : Form
  {
    #region Private Fields

    private readonly TimeSpan _idleTime;
    private readonly IStopwatch _stopwatch;

    private IContainer components;
    private Panel panel1;
    private Label messageLabel;
    private Label descriptionLabel;
    private TextBox descriptionTextBox;
    private CheckBox useUntilCheckBox;
    private DateTimePicker useUntilPicker;
    private Button keepBtn;
    private Button discardBtn;
    private Timer timer1;

    #endregion Private Fields

    #region Public Constructors

    public IdleTrackerPromptDialog(string windowTitle, TimeSpan idleTime, IStopwatch stopwatch)
    {
      this.InitializeComponent();
      this._idleTime = idleTime;
      this._stopwatch = stopwatch;
      this.descriptionTextBox.Text = windowTitle;
      this.useUntilPicker.Value = StaticDateUtils.GetNextHour(DateTime.Now);
      this.ShowIdleTime();
    }

    #endregion Public Constructors

    #region Public Properties

    public string LogDescription => this.descriptionTextBox.Text;

    /// <summary>
    /// The picked time of today, when the box is ticked; otherwise null.
    /// </summary>
    public DateTime? UseUntilUtc => this.useUntilCheckBox.Checked ? DateTime.Today.Add(this.useUntilPicker.Value.TimeOfDay).ToUniversalTime() : (DateTime?)null;

    #endregion Public Properties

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

    private void ShowIdleTime()
    {
      var idleTime = this._idleTime.Add(this._stopwatch.Elapsed);
      this.messageLabel.Text = string.Format(Resources.IdlePromptMessage, string.Format("{0}:{1:mm\\:ss}", (int)idleTime.TotalHours, idleTime));
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
      this.ShowIdleTime();
    }

    private void useUntilCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.useUntilPicker.Enabled = this.useUntilCheckBox.Checked;
    }

    #endregion Private Methods

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panel1 = new System.Windows.Forms.Panel();
      this.messageLabel = new System.Windows.Forms.Label();
      this.descriptionLabel = new System.Windows.Forms.Label();
      this.descriptionTextBox = new System.Windows.Forms.TextBox();
      this.useUntilCheckBox = new System.Windows.Forms.CheckBox();
      this.useUntilPicker = new System.Windows.Forms.DateTimePicker();
      this.keepBtn = new System.Windows.Forms.Button();
      this.discardBtn = new System.Windows.Forms.Button();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // messageLabel
      // 
      this.messageLabel.AutoSize = true;
      this.messageLabel.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.messageLabel.Location = new System.Drawing.Point(20, 20);
      this.messageLabel.MaximumSize = new System.Drawing.Size(450, 0);
      this.messageLabel.Name = "messageLabel";
      this.messageLabel.TabIndex = 0;
      // 
      // descriptionLabel
      // 
      this.descriptionLabel.AutoSize = true;
      this.descriptionLabel.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.descriptionLabel.Location = new System.Drawing.Point(20, 70);
      this.descriptionLabel.Name = "descriptionLabel";
      this.descriptionLabel.TabIndex = 1;
      this.descriptionLabel.Text = PassiveTimer.Desktop.Properties.Resources.IdlePromptDescription;
      // 
      // descriptionTextBox
      // 
      this.descriptionTextBox.Location = new System.Drawing.Point(20, 92);
      this.descriptionTextBox.Name = "descriptionTextBox";
      this.descriptionTextBox.Size = new System.Drawing.Size(455, 22);
      this.descriptionTextBox.TabIndex = 2;
      // 
      // useUntilCheckBox
      // 
      this.useUntilCheckBox.AutoSize = true;
      this.useUntilCheckBox.Location = new System.Drawing.Point(20, 130);
      this.useUntilCheckBox.Name = "useUntilCheckBox";
      this.useUntilCheckBox.TabIndex = 3;
      this.useUntilCheckBox.Text = PassiveTimer.Desktop.Properties.Resources.IdlePromptUseUntil;
      this.useUntilCheckBox.UseVisualStyleBackColor = true;
      this.useUntilCheckBox.CheckedChanged += new System.EventHandler(this.useUntilCheckBox_CheckedChanged);
      // 
      // useUntilPicker
      // 
      this.useUntilPicker.Enabled = false;
      this.useUntilPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
      this.useUntilPicker.Location = new System.Drawing.Point(250, 128);
      this.useUntilPicker.Name = "useUntilPicker";
      this.useUntilPicker.ShowUpDown = true;
      this.useUntilPicker.Size = new System.Drawing.Size(120, 22);
      this.useUntilPicker.TabIndex = 4;
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.panel1.Controls.Add(this.messageLabel);
      this.panel1.Controls.Add(this.descriptionLabel);
      this.panel1.Controls.Add(this.descriptionTextBox);
      this.panel1.Controls.Add(this.useUntilCheckBox);
      this.panel1.Controls.Add(this.useUntilPicker);
      this.panel1.Location = new System.Drawing.Point(-2, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(498, 170);
      this.panel1.TabIndex = 5;
      // 
      // keepBtn
      // 
      this.keepBtn.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.keepBtn.Location = new System.Drawing.Point(363, 190);
      this.keepBtn.Name = "keepBtn";
      this.keepBtn.Size = new System.Drawing.Size(115, 26);
      this.keepBtn.TabIndex = 6;
      this.keepBtn.Text = PassiveTimer.Desktop.Properties.Resources.IdlePromptKeep;
      this.keepBtn.UseVisualStyleBackColor = true;
      // 
      // discardBtn
      // 
      this.discardBtn.DialogResult = System.Windows.Forms.DialogResult.No;
      this.discardBtn.Location = new System.Drawing.Point(15, 190);
      this.discardBtn.Name = "discardBtn";
      this.discardBtn.Size = new System.Drawing.Size(115, 26);
      this.discardBtn.TabIndex = 7;
      this.discardBtn.Text = PassiveTimer.Desktop.Properties.Resources.IdlePromptDiscard;
      this.discardBtn.UseVisualStyleBackColor = true;
      // 
      // timer1
      // 
      this.timer1.Enabled = true;
      this.timer1.Interval = 1000;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // IdleTrackerPromptDialog
      // 
      this.AcceptButton = this.keepBtn;
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.discardBtn;
      this.ClientSize = new System.Drawing.Size(495, 228);
      this.Controls.Add(this.keepBtn);
      this.Controls.Add(this.discardBtn);
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "IdleTrackerPromptDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = PassiveTimer.Desktop.Properties.Resources.IdlePromptTitle;
      this.TopMost = true;
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
