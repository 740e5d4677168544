/*
 * Lets the user switch desktop balloon notices on or off and choose their display time and
 * transparency. Load sets the font and every caption from StringTable, then shows the values read
 * through Setting. Moving the time bar keeps labelTime in step. OK writes the check box and both
 * bars through Setting and closes, Preview opens a BalloonClew built from the bars without storing
 * anything, and Cancel only closes. Each of these closes runs the Closing handler, which clears
 * the shared DriverState.isDesktopInformOpen flag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// Settings dialog of the desktop notices shown by BalloonClew: on or off, display time and
	/// transparency.
	/// </summary>
	public class DesktopInform : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox checkBoxEnable;
		private System.Windows.Forms.Label labelDuration;
		private System.Windows.Forms.Label labelDurationShort;
		/// <summary>
		/// Display time in seconds, from 3 to 30 with a tick every 3; Load replaces the designer
		/// value 7 with the stored time.
		/// </summary>
		private System.Windows.Forms.TrackBar trackBarTime;
		private System.Windows.Forms.Label labelDurationLong;
		private System.Windows.Forms.Label label3S;
		private System.Windows.Forms.Label label15S;
		private System.Windows.Forms.Label label30S;
		private System.Windows.Forms.Label labelTime;
		private System.Windows.Forms.Label labelTrans;
		private System.Windows.Forms.Label labelTransOpaque;
		/// <summary>
		/// Transparency from 0 to 100 with ticks every 10, with the opaque caption at the low end
		/// and the clear caption at the high end.
		/// </summary>
		private System.Windows.Forms.TrackBar trackBarClarity;
		private System.Windows.Forms.Label labelTransClear;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonPreview;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DesktopInform()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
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

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// AcceptButton and CancelButton make Enter act as OK and Esc as Cancel. The time bar's
		/// Value is set before its ValueChanged handler is attached, so the handler does not run
		/// during layout.
		/// </summary>
		private void InitializeComponent()
		{
			this.checkBoxEnable = new System.Windows.Forms.CheckBox();
			this.labelDuration = new System.Windows.Forms.Label();
			this.labelDurationShort = new System.Windows.Forms.Label();
			this.trackBarTime = new System.Windows.Forms.TrackBar();
			this.labelDurationLong = new System.Windows.Forms.Label();
			this.label3S = new System.Windows.Forms.Label();
			this.label15S = new System.Windows.Forms.Label();
			this.label30S = new System.Windows.Forms.Label();
			this.labelTime = new System.Windows.Forms.Label();
			this.labelTrans = new System.Windows.Forms.Label();
			this.labelTransOpaque = new System.Windows.Forms.Label();
			this.trackBarClarity = new System.Windows.Forms.TrackBar();
			this.labelTransClear = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonPreview = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.trackBarTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarClarity)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxEnable
			// 
			this.checkBoxEnable.Location = new System.Drawing.Point(16, 12);
			this.checkBoxEnable.Name = "checkBoxEnable";
			this.checkBoxEnable.Size = new System.Drawing.Size(360, 24);
			this.checkBoxEnable.TabIndex = 0;
			// 
			// labelDuration
			// 
			this.labelDuration.Location = new System.Drawing.Point(16, 44);
			this.labelDuration.Name = "labelDuration";
			this.labelDuration.Size = new System.Drawing.Size(240, 18);
			// 
			// labelDurationShort
			// 
			this.labelDurationShort.Location = new System.Drawing.Point(16, 72);
			this.labelDurationShort.Name = "labelDurationShort";
			this.labelDurationShort.Size = new System.Drawing.Size(70, 18);
			this.labelDurationShort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// trackBarTime
			// 
			this.trackBarTime.Location = new System.Drawing.Point(90, 66);
			this.trackBarTime.Maximum = 30;
			this.trackBarTime.Minimum = 3;
			this.trackBarTime.Name = "trackBarTime";
			this.trackBarTime.Size = new System.Drawing.Size(210, 45);
			this.trackBarTime.TabIndex = 1;
			this.trackBarTime.TickFrequency = 3;
			this.trackBarTime.Value = 7;
			this.trackBarTime.ValueChanged += new System.EventHandler(this.trackBarTime_ValueChanged);
			// 
			// labelDurationLong
			// 
			this.labelDurationLong.Location = new System.Drawing.Point(304, 72);
			this.labelDurationLong.Name = "labelDurationLong";
			this.labelDurationLong.Size = new System.Drawing.Size(84, 18);
			// 
			// label3S
			// 
			this.label3S.Location = new System.Drawing.Point(90, 106);
			this.label3S.Name = "label3S";
			this.label3S.Size = new System.Drawing.Size(50, 18);
			// 
			// label15S
			// 
			this.label15S.Location = new System.Drawing.Point(170, 106);
			this.label15S.Name = "label15S";
			this.label15S.Size = new System.Drawing.Size(50, 18);
			this.label15S.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label30S
			// 
			this.label30S.Location = new System.Drawing.Point(250, 106);
			this.label30S.Name = "label30S";
			this.label30S.Size = new System.Drawing.Size(50, 18);
			this.label30S.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelTime
			// 
			this.labelTime.Location = new System.Drawing.Point(260, 44);
			this.labelTime.Name = "labelTime";
			this.labelTime.Size = new System.Drawing.Size(116, 18);
			// 
			// labelTrans
			// 
			this.labelTrans.Location = new System.Drawing.Point(16, 134);
			this.labelTrans.Name = "labelTrans";
			this.labelTrans.Size = new System.Drawing.Size(240, 18);
			// 
			// labelTransOpaque
			// 
			this.labelTransOpaque.Location = new System.Drawing.Point(16, 162);
			this.labelTransOpaque.Name = "labelTransOpaque";
			this.labelTransOpaque.Size = new System.Drawing.Size(70, 18);
			this.labelTransOpaque.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// trackBarClarity
			// 
			this.trackBarClarity.Location = new System.Drawing.Point(90, 156);
			this.trackBarClarity.Maximum = 100;
			this.trackBarClarity.Name = "trackBarClarity";
			this.trackBarClarity.Size = new System.Drawing.Size(210, 45);
			this.trackBarClarity.TabIndex = 2;
			this.trackBarClarity.TickFrequency = 10;
			this.trackBarClarity.Value = 20;
			// 
			// labelTransClear
			// 
			this.labelTransClear.Location = new System.Drawing.Point(304, 162);
			this.labelTransClear.Name = "labelTransClear";
			this.labelTransClear.Size = new System.Drawing.Size(84, 18);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(116, 212);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 25);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonPreview
			// 
			this.buttonPreview.Location = new System.Drawing.Point(204, 212);
			this.buttonPreview.Name = "buttonPreview";
			this.buttonPreview.Size = new System.Drawing.Size(80, 25);
			this.buttonPreview.TabIndex = 4;
			this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(292, 212);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 25);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// DesktopInform
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(396, 250);
			this.Controls.Add(this.checkBoxEnable);
			this.Controls.Add(this.labelDuration);
			this.Controls.Add(this.labelDurationShort);
			this.Controls.Add(this.trackBarTime);
			this.Controls.Add(this.labelDurationLong);
			this.Controls.Add(this.label3S);
			this.Controls.Add(this.label15S);
			this.Controls.Add(this.label30S);
			this.Controls.Add(this.labelTime);
			this.Controls.Add(this.labelTrans);
			this.Controls.Add(this.labelTransOpaque);
			this.Controls.Add(this.trackBarClarity);
			this.Controls.Add(this.labelTransClear);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonPreview);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DesktopInform";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DesktopInform_Closing);
			this.Load += new System.EventHandler(this.DesktopInform_Load);
			((System.ComponentModel.ISupportInitialize)(this.trackBarTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarClarity)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//************************************************************************
		// Function    :	DesktopInform_Load
		// Description :	Set the localized font and texts, then the stored values
		// Argument    :	object sender, System.EventArgs e
		// Return      :	void
		//************************************************************************
		private void DesktopInform_Load(object sender, System.EventArgs e)
		{
			// Convert.ToSingle parses with the current culture; a size string that is not a number
			// throws, and the form does not finish loading.
			float fSize = Convert.ToSingle(StringTable.FONT_SIZE);
			this.Font = new Font(StringTable.FONT_FAMILY, fSize);

			// The designer sets no caption, so every visible text comes from StringTable here.
			this.Text = StringTable.ALERT_DLG_TITLE;
			checkBoxEnable.Text = StringTable.ALERT_DLG_ENABLE;
			labelDuration.Text = StringTable.ALERT_DLG_DURATION;
			labelDurationShort.Text = StringTable.ALERT_DLG_DURATION_LABEL1;
			labelDurationLong.Text = StringTable.ALERT_DLG_DURATION_LABEL2;
			label3S.Text = StringTable.ALERT_DLG_DURATION_3S;
			label15S.Text = StringTable.ALERT_DLG_DURATION_15S;
			label30S.Text = StringTable.ALERT_DLG_DURATION_30S;
			labelTrans.Text = StringTable.ALERT_DLG_TRANS;
			labelTransOpaque.Text = StringTable.ALERT_DLG_TRANS_LABEL1;
			labelTransClear.Text = StringTable.ALERT_DLG_TRANS_LABEL2;
			buttonOK.Text = StringTable.ALERT_DLG_OK;
			buttonPreview.Text = StringTable.ALERT_DLG_PREVIEW;
			buttonCancel.Text = StringTable.ALERT_DLG_CANCEL;

			int noticeTime;
			int noticeClarity;
			Setting.ReadNoticeSetting(out noticeTime, out noticeClarity);

			checkBoxEnable.Checked = Setting.ReadBalloonSetting();
			// TrackBar.Value throws ArgumentOutOfRangeException for a stored time outside 3..30 or
			// a clarity outside 0..100, so Load relies on the stored pair being in range.
			trackBarTime.Value = noticeTime;
			trackBarClarity.Value = noticeClarity;
			// ValueChanged fires only on a change. A stored time of 7 matches the designer value
			// and raises no event, so without this line labelTime would stay blank.
			labelTime.Text = trackBarTime.Value + StringTable.COM_SECOND;
		}

		//************************************************************************
		// Function    :	trackBarTime_ValueChanged
		// Description :	Show the chosen display time
		// Argument    :	object sender, System.EventArgs e
		// Return      :	void
		//************************************************************************
		private void trackBarTime_ValueChanged(object sender, System.EventArgs e)
		{
			// A value of 15 shows "15" followed by COM_SECOND.
			labelTime.Text = trackBarTime.Value + StringTable.COM_SECOND;
		}

		//************************************************************************
		// Function    :	buttonOK_Click
		// Description :	Store both settings and close
		// Argument    :	object sender, System.EventArgs e
		// Return      :	void
		//************************************************************************
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Separate calls store the enable flag and the bars, so time and clarity are saved
			// even when notices are turned off.
			Setting.SaveBalloonSetting(checkBoxEnable.Checked);
			Setting.SaveNoticeSetting(trackBarTime.Value, trackBarClarity.Value);

			Close();
		}

		//************************************************************************
		// Function    :	buttonPreview_Click
		// Description :	Show the balloon with the values on screen; nothing is stored
		// Argument    :	object sender, System.EventArgs e
		// Return      :	void
		//************************************************************************
		private void buttonPreview_Click(object sender, System.EventArgs e)
		{
			// Each click builds a new balloon from the bars as they stand. The dialog keeps no
			// reference to it, so an earlier preview is not closed here.
			BalloonClew previewClew = new BalloonClew(trackBarTime.Value, trackBarClarity.Value);
			previewClew.Show();
		}

		//************************************************************************
		// Function    :	buttonCancel_Click
		// Description :	Close without storing
		// Argument    :	object sender, System.EventArgs e
		// Return      :	void
		//************************************************************************
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		//************************************************************************
		// Function    :	DesktopInform_Closing
		// Description :	Runs on every close path, so the menu can open the dialog again
		// Argument    :	object sender, System.ComponentModel.CancelEventArgs e
		// Return      :	void
		//************************************************************************
		private void DesktopInform_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// e.Cancel stays false, so the close always goes ahead. Clearing the flag here covers
			// OK, Cancel, Esc and the title-bar close alike.
			DriverState.isDesktopInformOpen = false;
		}
	}
}
