namespace JalmeRo.view {

	partial class DriverSelector {
		/// <summary>
		/// 設計工具所需的變數。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 清除任何使用中的資源。
		/// </summary>
		/// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
			if (textFont != null) {
				textFont.Dispose();
			}
		}

		#region Windows Form Designer 產生的程式碼

		/// <summary>
		/// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
		/// </summary>
		private void InitializeComponent() {
			this.comboBoxDriver = new System.Windows.Forms.ComboBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textFont
			// 
			this.textFont = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			// 
			// comboBoxDriver
			// 
			this.comboBoxDriver.Font = this.textFont;
			this.comboBoxDriver.FormattingEnabled = true;
			this.comboBoxDriver.Location = new System.Drawing.Point(12, 11);
			this.comboBoxDriver.Name = "comboBoxDriver";
			this.comboBoxDriver.Size = new System.Drawing.Size(110, 21);
			this.comboBoxDriver.TabIndex = 1;
			this.comboBoxDriver.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxDriver_KeyDown);
			// 
			// buttonOK
			// 
			this.buttonOK.Font = this.textFont;
			this.buttonOK.Location = new System.Drawing.Point(128, 9);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(60, 26);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "button1";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(194, 9);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(60, 26);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "button1";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// DriverSelector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(267, 45);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.comboBoxDriver);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DriverSelector";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DriverSelector";
			this.Load += new System.EventHandler(this.DriverSelector_Load);
			this.ResumeLayout(false);

		}

		private System.Drawing.Font textFont;
		private System.Windows.Forms.ComboBox comboBoxDriver;

		#endregion
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
