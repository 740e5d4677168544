/*
 * A fixed dialog with a notice label, a checkbox and an OK button whose texts and font are
 * replaced at Load from StringTable, so StringTable.LoadStringResource must have run first. OK
 * saves the checkbox choice through Setting and then closes; closing by any route clears the
 * shared DriverState.isCutOffClewOpen flag.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sony.PELVOVAN.Utility.OPS
{
	/// <summary>
	/// CutOffPowerClew の概要の説明です。
	/// </summary>
	public class CutOffPowerClew : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxNextClew;
        private System.Windows.Forms.Button buttonOK;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CutOffPowerClew()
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
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxNextClew = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(344, 40);
            this.label1.TabIndex = 0;
            this.label1.Text = "次にドライブの電源を入れる際、認識するまでに時間がかかることがあります。";
            // 
            // checkBoxNextClew
            // 
            this.checkBoxNextClew.Cursor = System.Windows.Forms.Cursors.Default;
            this.checkBoxNextClew.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxNextClew.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.checkBoxNextClew.Location = new System.Drawing.Point(16, 56);
            this.checkBoxNextClew.Name = "checkBoxNextClew";
            this.checkBoxNextClew.Size = new System.Drawing.Size(324, 37);
            this.checkBoxNextClew.TabIndex = 1;
            this.checkBoxNextClew.Text = "次回からこの表示をしない。";
            // 
            // buttonOK
            // 
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.buttonOK.Location = new System.Drawing.Point(136, 95);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 25);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // CutOffPowerClew
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(352, 128);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkBoxNextClew);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CutOffPowerClew";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CD/DVD ドライブ省電力設定ユーティリティ";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.CutOffPowerClew_Closing);
            this.Load += new EventHandler(this.CutOffPowerClew_Load);
            this.ResumeLayout(false);

        }
		#endregion

        //************************************************************************
        // Function    :   buttonOK_Click
        // Description :   Call when be clicked ButtonOK
        // Argument    :   object sender, System.EventArgs e
        // Return      :   void
        //************************************************************************
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Only a ticked box saves; an unticked one writes nothing, leaving any earlier saved
            // choice as it was.
            if (checkBoxNextClew.Checked)
            {
                Setting.SaveClewSetting();
            }
            
            Close();
        }

        //************************************************************************
        // Function    :   CutOffPowerClew_Closing
        // Description :   Call at the time of window closing.
        //************************************************************************
        private void CutOffPowerClew_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing runs for the OK button and for the window's close box alike, so the static
            // flag is cleared on both paths.
            DriverState.isCutOffClewOpen = false;
        }

        //************************************************************************
        // Function    :   CutOffPowerClew_Load
        // Description :   Call when be loaded CutOffPowerClew form.
        //************************************************************************
        private void CutOffPowerClew_Load(object sender, System.EventArgs e)
        {
            // FONT_SIZE is text parsed with the current culture, for example "9" gives 9f; an
            // empty or non-numeric value throws FormatException here.
            float fSize = Convert.ToSingle(StringTable.FONT_SIZE);
            Font currentFont = new Font(StringTable.FONT_FAMILY, fSize);


            this.Font = currentFont;
            this.Text = StringTable.SETTING_DLG_TITLE;
            // The designer set a Font on each control, which stops them inheriting the form's
            // Font, so each one is given the same Font again.
            label1.Font = currentFont;
            label1.Text = StringTable.CUTOFF_DLG_LABEL;
            checkBoxNextClew.Font = currentFont;
            checkBoxNextClew.Text = StringTable.CUTOFF_DLG_CHECKBOX;
            buttonOK.Font = currentFont;
            buttonOK.Text = StringTable.CUTOFF_DLG_OK;
        }

 
    }
}
