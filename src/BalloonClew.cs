using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// BalloonClew の概要の説明です。
	/// </summary>
	public class BalloonClew : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label Clew;
        private System.Windows.Forms.Timer timerClew;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerShade;
        private System.Windows.Forms.Timer timerBegin;

		// Default Notice Time
		double opacity = 1.0;
		/// <summary>
		/// Seconds the notice stays at full target opacity before fading. noticeClarity is a
		/// transparency percentage, 0 to 100.
		/// </summary>
		int noticeTime = 7;	//Second
		int noticeClarity = 20;

		// clewContent:	Power State, 0: Power Off 1: Power On 2: occuring Balloon that because of playing CD/DVD
		int clewContent;

		/// <summary>
		/// True only through the two-argument constructor. In that case the stored settings are not
		/// read at Load.
		/// </summary>
		bool preview = false;

		public BalloonClew(int content)
		{
			clewContent = content;

			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		//************************************************************************
		// Function    :	BalloonClew (Overloaded Constructor)
		// Description :	Initialization of Form for preview
		// Argument    :	clewTime  : Clue display time
		// Argument    :	clewOpacity :transparency
		// Return      :	void
		//************************************************************************
		public BalloonClew(int clewTime, int clewOpacity)
		{
			// Preview takes the caller's time and transparency, and shows the text for the current
			// power state.
			preview = true;
			noticeTime = clewTime;
			noticeClarity = clewOpacity;
			clewContent = UOPT.currentPowerState;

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
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.Clew = new System.Windows.Forms.Label();
			this.timerClew = new System.Windows.Forms.Timer(this.components);
			this.timerShade = new System.Windows.Forms.Timer(this.components);
			this.timerBegin = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// Clew
			// 
			this.Clew.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Clew.ForeColor = System.Drawing.Color.White;
			this.Clew.Location = new System.Drawing.Point(0, 9);
			this.Clew.Name = "Clew";
			this.Clew.Size = new System.Drawing.Size(308, 38);
			this.Clew.TabIndex = 0;
			this.Clew.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// timerClew
			// 
			this.timerClew.Tick += new System.EventHandler(this.timerClew_Tick);
			// 
			// timerShade
			// 
			this.timerShade.Tick += new System.EventHandler(this.timerShade_Tick);
			// 
			// timerBegin
			// 
			this.timerBegin.Enabled = true;
			this.timerBegin.Tick += new System.EventHandler(this.timerBegin_Tick);
			// 
			// BalloonClew
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(320, 56);
			this.Controls.Add(this.Clew);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BalloonClew";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.Text = "CD/DVD ドライブ省電力設定ユーティリティ";
			this.TopMost = true;
			this.Load += new EventHandler(this.BalloonClew_Load);
			this.Paint += new PaintEventHandler(this.BalloonClew_Paint);
			this.Resize += new System.EventHandler(this.BalloonClew_Resize);
			this.ResumeLayout(false);

        }
		#endregion

        //************************************************************************
        // Function    :	BalloonClew_Load
        // Description :	Load Window
		//					Initialization of Form
		// Argument    :	object sender, System.EventArgs e
        // Return      :	void
        //************************************************************************
        private void BalloonClew_Load(object sender, System.EventArgs e)
        {
			// Make Title label transparent
			Clew.BackColor = Color.Transparent;

            float fSize = Convert.ToSingle(StringTable.FONT_SIZE);
            Font currentFont = new Font(StringTable.FONT_FAMILY, fSize);

            Clew.Font = currentFont;

            // Set notice text according to power state
			switch(clewContent)
			{
				case 0:
					Clew.Text = StringTable.CLEW_CUTOFF;
					break;
				case 1:
					Clew.Text = StringTable.CLEW_PUTON;
					break;
				case 2:
					Clew.Text = StringTable.CLEW_CDPLAYING;
					break;
				// Any state other than 0, 1 or 2 shows the cut-off text.
				default:
					Clew.Text = StringTable.CLEW_CUTOFF;
					break;
			}

			this.Text = StringTable.SETTING_DLG_TITLE;

			// Get clew setting from resgistory if it is not preview
			if (!preview)
			{
				// When not previewing, this overwrites the defaults of 7 seconds and 20 percent.
				Setting.ReadNoticeSetting(out noticeTime, out noticeClarity);
			}

			// Re-caculate for Notice clarity
			this.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Height - 40;
			// Places the balloon 20 px from the right and 40 px from the bottom edge of the
			// primary screen.
			this.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - this.Width - 20;
			// Target opacity, e.g. clarity 20 gives 0.8. Clarity 100 gives 0, so the fade-in ends
			// on its first tick.
			opacity = 1.0 - Convert.ToDouble(noticeClarity) / 100;

			// Timer.Interval must be at least 1, so zero, negative or overflowed products fall
			// back to 100 ms.
			if (noticeTime * 1000 > 0)
			{
				timerClew.Interval = noticeTime * 1000;
			}
			else
			{
				timerClew.Interval = 100;
			}

			// Set TopMost
			this.TopMost = true;
		}

        //************************************************************************
        // Function    :	timerClew_Tick
        // Description :	Set timer for shade Balloon gradually
		// Argument    :	object sender, System.EventArgs e
        // Return      :	void
        //************************************************************************
		private void timerClew_Tick(object sender, System.EventArgs e)
		{
			// Stopped first so the display period fires only once before fading starts.
			timerClew.Enabled = false;
			timerShade.Enabled = true;
		}
        //************************************************************************
        // Function    :	timerShade_Tick
        // Description :	Processing to reduce opacity gradually
		// Argument    :	object sender, System.EventArgs e
        // Return      :	void
        //************************************************************************
		private void timerShade_Tick(object sender, System.EventArgs e)
		{
			if(this.Opacity > 0)
			{
				// Form.Opacity clamps at 0, so this loop ends. From 0.8 at the default 100 ms
				// interval it takes about 27 ticks, roughly 2.7 s.
				this.Opacity -= 0.03;
			}
			else
			{
				timerShade.Enabled = false;
				// The form closes only after it is fully transparent.
				this.Close();
			}
		}

        //************************************************************************
        // Function    :	BalloonClew_Paint
        // Description :	Paint the gradient background
		// Argument    :	object sender, PaintEventArgs e
        // Return      :	void
        //************************************************************************
		private void BalloonClew_Paint(object sender, PaintEventArgs e)
		{
			Graphics gra = e.Graphics;
			// A vertical gradient from dark to light blue fills the whole client area on every
			// paint.
			Color color1 = Color.FromArgb(37, 82, 156);
			Color color2 = Color.FromArgb(119, 157, 207);
			Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(this.ClientRectangle, color1, color2, System.Drawing.Drawing2D.LinearGradientMode.Vertical);

			gra.FillRectangle(brush, this.ClientRectangle);
			brush.Dispose();
		}
        //************************************************************************
        // Function    :	BalloonClew_Resize
        // Description :	Invalidate Balloon when Form loads or change Size.
		// Argument    :	object sender, System.EventArgs e
        // Return      :	void
        //************************************************************************
		private void BalloonClew_Resize(object sender, System.EventArgs e)
		{
			// Forces a repaint so the gradient is rebuilt for the new client rectangle.
			this.Invalidate();
		}

        //************************************************************************
        // Function    :	timerBegin_Tick
        // Description :	timer for opening Balloon gradually
		// Argument    :	object sender, System.EventArgs e
        // Return      :	void
        //************************************************************************
		private void timerBegin_Tick(object sender, System.EventArgs e)
		{
			// timerBegin is enabled in InitializeComponent, so the fade-in starts as soon as the
			// form runs. Steps of 0.06 can overshoot the target by up to one step.
			if(Opacity < opacity)
			{
				Opacity += 0.06;
			}
			else
			{
				timerBegin.Enabled = false;

				double intervalTmp = 0;
				// Subtracts an estimate of the fade-in time from the display time. For example,
				// opacity 0.8 gives 0.8 / 0.06 × 100 × 3 = 4000 ms, so 7000 ms leaves 3000 ms.
				intervalTmp = timerClew.Interval - opacity / 0.06 * 100.0 * 3.0;

				if (intervalTmp > 0)
				{
					timerClew.Interval = System.Convert.ToInt32(intervalTmp);
				}
				else
				{
					// If the estimate exceeds the display time, a 100 ms minimum is used.
					timerClew.Interval = 100;
				}

				timerClew.Enabled = true;
			}
		}
  }
}
