/*
 * Modal dialog that lists the CertInfo objects given to its constructor and lets the user pick
 * one. The caller shows it, then checks IsCancel and reads GetSelectedCertInfo, while Load
 * replaces the placeholder captions with localized resource strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using JalmeRo.model;

namespace JalmeRo.view
{
	public class CertSelector : Form
	{
		private System.ComponentModel.IContainer components;
		private Font textFont = null;
		private System.Windows.Forms.ListBox listBoxCert;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		/// <summary>
		/// Starts true, so closing by the title bar or Cancel reports a cancel; only OK with a
		/// selection, or Enter with one, clears it.
		/// </summary>
		private Boolean _isCancel = true;

		public Boolean IsCancel
		{
			get { return this._isCancel; }
			set { this._isCancel = value; }
		}

		public CertSelector(List<CertInfo> certInfoList)
		{
			this.InitializeComponent();

			foreach (CertInfo certInfo in certInfoList)
			{
				listBoxCert.Items.Add(certInfo);
			}
		}

		/// <summary>
		/// textFont is shared by the list box and the OK button, so it is disposed here, after
		/// base.Dispose has disposed those controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
			if (textFont != null)
				textFont.Dispose();
		}


	    private void InitializeComponent()
		{
	        this.listBoxCert = new System.Windows.Forms.ListBox();
	        this.buttonOK = new System.Windows.Forms.Button();
	        this.buttonCancel = new System.Windows.Forms.Button();
	        this.SuspendLayout();
	        // 
	        // listBoxCert
	        // 
            this.listBoxCert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textFont = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
	        this.listBoxCert.Font = this.textFont;
	        this.listBoxCert.FormattingEnabled = true;
	        this.listBoxCert.Location = new System.Drawing.Point(13, 12);
	        this.listBoxCert.Name = "listBoxCert";
	        this.listBoxCert.Size = new System.Drawing.Size(419, 69);
	        this.listBoxCert.TabIndex = 0;
	        this.listBoxCert.SelectedIndexChanged += new System.EventHandler(this.listBoxCert_SelectedIndexChanged);
	        this.listBoxCert.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxCert_KeyDown);
	        // 
	        // buttonOK
	        // 
	        this.buttonOK.Font = this.textFont;
	        this.buttonOK.Location = new System.Drawing.Point(13, 87);
	        this.buttonOK.Name = "buttonOK";
	        this.buttonOK.Size = new System.Drawing.Size(60, 26);
	        this.buttonOK.TabIndex = 1;
	        this.buttonOK.Text = "button1";
	        this.buttonOK.UseVisualStyleBackColor = true;
	        this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
	        // 
	        // buttonCancel
	        // 
	        this.buttonCancel.Location = new System.Drawing.Point(79, 87);
	        this.buttonCancel.Name = "buttonCancel";
	        this.buttonCancel.Size = new System.Drawing.Size(60, 26);
	        this.buttonCancel.TabIndex = 2;
	        this.buttonCancel.Text = "button1";
	        this.buttonCancel.UseVisualStyleBackColor = true;
	        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
	        // 
	        // CertSelector
	        // 
	        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
	        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	        this.ClientSize = new System.Drawing.Size(444, 117);
	        this.Controls.Add(this.buttonCancel);
	        this.Controls.Add(this.buttonOK);
	        this.Controls.Add(this.listBoxCert);
	        this.MaximizeBox = false;
	        this.MinimizeBox = false;
	        this.Name = "CertSelector";
	        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
	        this.Text = "CertSelector";
	        this.Load += new System.EventHandler(this.CertSelector_Load);
	        this.ResumeLayout(false);
	    }

	    /// <summary>
	    /// Returns null when nothing is selected, because SelectedItem is null then.
	    /// </summary>
	    public CertInfo GetSelectedCertInfo()
		{
			return (CertInfo) this.listBoxCert.SelectedItem;
		}


        private void listBoxCert_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// With no selection the click does nothing and the dialog stays open.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (listBoxCert.SelectedIndex > -1)
            {
                this._isCancel = false;
                this.Close();
            }
            
        }

        private void CertSelector_Load(object sender, EventArgs e)
        {
        	this.Text = MessageResource.FORM_TITLE_CERT_SELECTOR;
        	
        	this.buttonOK.Text = MessageResource.BUTTON_OK;
        	this.buttonCancel.Text = MessageResource.BUTTON_CANCEL;
        }

		private void listBoxCert_KeyDown(object sender, KeyEventArgs e)
		{
			
			// Like OK, Enter closes only with a certificate selected.
			if (e.KeyCode == Keys.Enter && listBoxCert.SelectedIndex > -1)
			{
				this._isCancel = false;
				this.Close();
			}
		}

		/// <summary>
		/// Leaves _isCancel true, so the caller sees a cancel.
		/// </summary>
		void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		
	}
}
