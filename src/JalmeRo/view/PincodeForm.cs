/*
 * Window that asks for a PIN with masked input and records whether the user confirmed it. The
 * caption text, license title and PFX flag live in static fields set through InputVar, InputTitle
 * and isUsingPFX, so every instance shares them and they must be set before the form loads. After
 * the form closes, IsCancel shows whether it was confirmed, and GetPincode returns the typed text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;




using JalmeRo;

namespace JalmeRo.view
{
	/// <summary>
	/// PIN 碼輸入視窗。
	/// </summary>
	public class PincodeForm : System.Windows.Forms.Form
	{
        ///<summary>
        /// 必要的設計工具變數。
        ///</summary>
        private System.ComponentModel.IContainer components;
        private static string LicenseTitle="";
        private static string uPKI_Var="";
        private static bool PFXFlag = false;
        /// <summary>
        /// Starts as true, so closing with Cancel or the window's close box counts as cancelled;
        /// only the OK button and the Enter key set it to false.
        /// </summary>
        private bool _isCancel = true;

        public static void InputTitle(string Title)
        {
            // A null or empty title is stored as "", which the Load handler uses to blank the
            // license label.
            if ( String.IsNullOrEmpty ( Title ) ) {
                PincodeForm.LicenseTitle = "";
                return;
            }
            PincodeForm.LicenseTitle = Title;
        }

        public static void InputVar(String uPKIVar)
        {
            PincodeForm.uPKI_Var = uPKIVar;
        }

        public static void isUsingPFX(Boolean isUsing)
        {
            PincodeForm.PFXFlag = isUsing;
        }

        public Boolean IsCancel
        {
            get { return _isCancel; }
            set { _isCancel = value; }
        }

        private System.Drawing.Font textFont;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelInputPin;
		private System.Windows.Forms.TextBox textBoxPincode;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label labelwarning1;
		private System.Windows.Forms.Label labelwarning2;
        private System.Windows.Forms.Label labelPinCode;
        private System.Windows.Forms.Label labelLicenseTitle;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label labelCopyright;

        public PincodeForm()
		{
			//
			// Windows 窗體設計工具支援的必要項
			//
			InitializeComponent();
		}

        public String GetPincode()
        {
            return textBoxPincode.Text;
        }

        private void PincodeForm_Load(object sender, System.EventArgs e)
        {
            // The static values are read here, in the Load handler, so changing them after the
            // form has loaded has no effect on it.
            this.Text = "uPKI 元件版本: " + PincodeForm.uPKI_Var;
            buttonOK.Text = MessageResource.BUTTON_OK;
            labelInputPin.Text = MessageResource.LABEL_INPUT_PINCODE;
            buttonCancel.Text = MessageResource.BUTTON_CANCEL;
            labelCopyright.Text = "Copyright 2011 Sample Software Ltd. All rights reserved.";

            if (PincodeForm.LicenseTitle.Equals(""))
            {
                labelLicenseTitle.Text = "";
            }
            else
            {
                labelLicenseTitle.Text = "本產品的使用權係授權予: " + PincodeForm.LicenseTitle;
            }

            textBoxPincode.Focus();

            labelwarning1.Text = MessageResource.LABEL_WARNING_1;

            // With a PFX in use the second warning is hidden by clearing its text rather than
            // removing the label.
            if (PincodeForm.PFXFlag == true)
            {
                labelwarning2.Text = "";
            }
            else
            {
                labelwarning2.Text = MessageResource.LABEL_WARNING_2;
            }

            ToolTip tp = new ToolTip();   //tooltip是一个控件，不是属性  
            //SetToolTip为第一个参数是控件名，第二个参数是内容  
            tp.SetToolTip(labelCopyright, "本產品依照以下專利號碼規範接受保護\n台灣 202651 ; 台灣 I237772\n美國 6999010 ; 日本 3802540\n大陸 429483"); 

        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            _isCancel = false;
            Close();
        }

        private void textBoxPincode_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter confirms the PIN the same way the OK button does; every other key is left to
            // the text box.
            if( e.KeyCode == Keys.Return )
            {
                _isCancel = false;
                Close();
            }
        }

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The component container is disposed only during explicit disposal, not when called
            // from a finalizer.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
            if ( textFont != null ) {
                textFont.Dispose();
            }
        }

        #region Windows Form 設計工具產生的程式碼
        /// <summary>
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelInputPin = new System.Windows.Forms.Label();
            this.textBoxPincode = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelwarning2 = new System.Windows.Forms.Label();
            this.labelwarning1 = new System.Windows.Forms.Label();
            this.labelPinCode = new System.Windows.Forms.Label();
            this.labelLicenseTitle = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.labelCopyright = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textFont
            // 
            this.textFont = new System.Drawing.Font ( "新細明體", 9.75F, System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
            // 
            // buttonOK
            // 
            this.buttonOK.Font = this.textFont;
            this.buttonOK.Location = new System.Drawing.Point(208, 34);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(60, 26);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "PINCODE_FORM_BUTTON_OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = this.textFont;
            this.buttonCancel.Location = new System.Drawing.Point(283, 34);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(60, 26);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "PINCODE_FORM_BUTTON_CANCEL";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelInputPin
            // 
            this.labelInputPin.AutoSize = true;
            this.textFont = new System.Drawing.Font ( "新細明體", 11.25F, System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
            this.labelInputPin.Font = this.textFont ;
            this.labelInputPin.Location = new System.Drawing.Point(12, 16);
            this.labelInputPin.Name = "labelInputPin";
            this.labelInputPin.Size = new System.Drawing.Size(285, 15);
            this.labelInputPin.TabIndex = 1;
            this.labelInputPin.Text = "PINCODE_FORM_LABEL_INPUT_PINCODE";
            // 
            // textBoxPincode
            // 
            this.textBoxPincode.Font = textFont;
            this.textBoxPincode.Location = new System.Drawing.Point(183, 6);
            this.textBoxPincode.Name = "textBoxPincode";
            this.textBoxPincode.Size = new System.Drawing.Size(160, 25);
            this.textBoxPincode.TabIndex = 0;
            this.textBoxPincode.UseSystemPasswordChar = true;
            this.textBoxPincode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxPincode_KeyDown);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
            this.panel1.Controls.Add(this.labelwarning2);
            this.panel1.Controls.Add(this.labelwarning1);
            this.panel1.Location = new System.Drawing.Point(15, 37);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(187, 49);
            this.panel1.TabIndex = 4;
            // 
            // labelwarning2
            // 
            this.labelwarning2.AutoSize = true;
            this.textFont = new System.Drawing.Font ( "新細明體", 9F, System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
            this.labelwarning2.Font = this.textFont;
            this.labelwarning2.ForeColor = System.Drawing.Color.Red;
            this.labelwarning2.Location = new System.Drawing.Point(4, 26);
            this.labelwarning2.Name = "labelwarning2";
            this.labelwarning2.Size = new System.Drawing.Size(208, 12);
            this.labelwarning2.TabIndex = 6;
            this.labelwarning2.Text = "PINCODE_FORM_LABEL_WARNING_2";
            // 
            // labelwarning1
            // 
            this.labelwarning1.AutoSize = true;
            this.labelwarning1.Font = this.textFont;
            this.labelwarning1.ForeColor = System.Drawing.Color.Red;
            this.labelwarning1.Location = new System.Drawing.Point(4, 10);
            this.labelwarning1.Name = "labelwarning1";
            this.labelwarning1.Size = new System.Drawing.Size(208, 12);
            this.labelwarning1.TabIndex = 5;
            this.labelwarning1.Text = "PINCODE_FORM_LABEL_WARNING_1";
            // 
            // labelPinCode
            // 
            this.labelPinCode.AutoSize = true;
            this.textFont = new System.Drawing.Font ( "Calibri", 12F, System.Drawing.FontStyle.Bold , System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelPinCode.Font = this.textFont;
            this.labelPinCode.Location = new System.Drawing.Point(95, 13);
            this.labelPinCode.Name = "labelPinCode";
            this.labelPinCode.Size = new System.Drawing.Size(71, 19);
            this.labelPinCode.TabIndex = 5;
            this.labelPinCode.Text = "PIN Code";
            // 
            // labelLicenseTitle
            // 
            this.labelLicenseTitle.AutoSize = true;
            this.labelLicenseTitle.ForeColor = System.Drawing.Color.Black;
            this.labelLicenseTitle.Location = new System.Drawing.Point(13, 89);
            this.labelLicenseTitle.Name = "labelLicenseTitle";
            this.labelLicenseTitle.Size = new System.Drawing.Size(83, 12);
            this.labelLicenseTitle.TabIndex = 6;
            this.labelLicenseTitle.Text = "labelLicenseTitle";
            // 
            // labelCopyright
            // 
            this.labelCopyright.AutoSize = true;
            this.textFont = new System.Drawing.Font ( "新細明體", 8.25F, System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point, ((System.Byte)(136)));
            this.labelCopyright.Font = this.textFont;
            this.labelCopyright.Location = new System.Drawing.Point(13, 112);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(31, 11);
            this.labelCopyright.TabIndex = 8;
            this.labelCopyright.Text = "label1";
            // 
            // PincodeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(352, 122);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.labelLicenseTitle);
            this.Controls.Add(this.labelPinCode);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.textBoxPincode);
            this.Controls.Add(this.labelInputPin);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PincodeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BRAMERO uPKI";
            this.Load += new System.EventHandler(this.PincodeForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
