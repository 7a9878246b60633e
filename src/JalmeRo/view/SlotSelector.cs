/*
 * Fills a drop-down with the given slots, selects the first, and lists the highlighted slot's
 * certificates under a label naming its slot ID, refreshing on each change of selection. Captions
 * come from MessageResource when the form loads. OK, or Enter in the drop-down, closes with
 * IsCancel cleared, but only while a slot is selected. Cancel or any other close leaves IsCancel
 * true. Callers read IsCancel and GetSelectedSlot after the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using JalmeRo.model;

namespace JalmeRo.view
{
	/// <summary>
	/// Lets the user pick one of several slots; the certificates of the highlighted slot are
	/// listed below it.
	/// </summary>
	public class SlotSelector : Form
	{
		/// <summary>
		/// One font shared by the controls; Dispose releases it after the base form is disposed.
		/// </summary>
		private Font textFont = null;
		private System.Windows.Forms.Label labelSelectSlot;
		private System.Windows.Forms.ComboBox comboBoxSlot;
		private System.Windows.Forms.Label labelCertInfo;
		private System.Windows.Forms.ListBox listBoxCert;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private Boolean _isCancel = true;

		public Boolean IsCancel
		{
			get { return this._isCancel; }
			set { this._isCancel = value; }
		}

		public SlotSelector(List<SlotInfo> slotInfoList)
		{
			this.InitializeComponent();

			foreach (SlotInfo slotInfo in slotInfoList)
			{
				comboBoxSlot.Items.Add(slotInfo);
			}
			if (comboBoxSlot.Items.Count > 0)
			{
				// Setting SelectedIndex raises SelectedIndexChanged, so the list is filled for the
				// first slot at once. With no slots nothing is selected, and OK and Enter do
				// nothing.
				comboBoxSlot.SelectedIndex = 0;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (textFont != null)
				textFont.Dispose();
		}

		private void InitializeComponent()
		{
			this.textFont = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
			this.labelSelectSlot = new System.Windows.Forms.Label();
			this.comboBoxSlot = new System.Windows.Forms.ComboBox();
			this.labelCertInfo = new System.Windows.Forms.Label();
			this.listBoxCert = new System.Windows.Forms.ListBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelSelectSlot.Font = this.textFont;
			this.labelSelectSlot.Location = new System.Drawing.Point(13, 12);
			this.labelSelectSlot.Size = new System.Drawing.Size(120, 21);
			this.comboBoxSlot.Font = this.textFont;
			this.comboBoxSlot.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSlot.Location = new System.Drawing.Point(139, 9);
			this.comboBoxSlot.Size = new System.Drawing.Size(150, 21);
			this.comboBoxSlot.TabIndex = 0;
			this.comboBoxSlot.SelectedIndexChanged += new System.EventHandler(this.comboBoxSlot_SelectedIndexChanged);
			this.comboBoxSlot.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxSlot_KeyDown);
			this.labelCertInfo.Font = this.textFont;
			this.labelCertInfo.Location = new System.Drawing.Point(13, 39);
			this.labelCertInfo.Size = new System.Drawing.Size(419, 18);
			this.listBoxCert.Font = this.textFont;
			this.listBoxCert.Location = new System.Drawing.Point(13, 60);
			this.listBoxCert.Size = new System.Drawing.Size(419, 69);
			this.listBoxCert.TabStop = false;
			this.buttonOK.Font = this.textFont;
			this.buttonOK.Location = new System.Drawing.Point(13, 135);
			this.buttonOK.Size = new System.Drawing.Size(60, 26);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			this.buttonCancel.Location = new System.Drawing.Point(79, 135);
			this.buttonCancel.Size = new System.Drawing.Size(60, 26);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(444, 167);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.listBoxCert);
			this.Controls.Add(this.labelCertInfo);
			this.Controls.Add(this.comboBoxSlot);
			this.Controls.Add(this.labelSelectSlot);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SlotSelector";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.SlotSelector_Load);
			this.ResumeLayout(false);
		}

		public SlotInfo GetSelectedSlot()
		{
			return (SlotInfo) this.comboBoxSlot.SelectedItem;
		}

		private void SlotSelector_Load(object sender, EventArgs e)
		{
			this.Text = MessageResource.FORM_TITLE_SLOT_SELECTOR;
			this.labelSelectSlot.Text = MessageResource.LABEL_SELECT_SLOT;
			this.buttonOK.Text = MessageResource.BUTTON_OK;
			this.buttonCancel.Text = MessageResource.BUTTON_CANCEL;
		}

		private void comboBoxSlot_SelectedIndexChanged(object sender, EventArgs e)
		{
			SlotInfo slotInfo = GetSelectedSlot();
			// The list is cleared before the null check, so an empty selection shows no
			// certificates, though the label keeps its last text.
			listBoxCert.Items.Clear();
			if (slotInfo == null)
				return;
			labelCertInfo.Text = MessageResource.LABEL_CERT_INFO_IN_SLOT + " " + slotInfo.SlotId;
			if (slotInfo.CertList != null)
			{
				foreach (CertInfo certInfo in slotInfo.CertList)
				{
					listBoxCert.Items.Add(certInfo);
				}
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (comboBoxSlot.SelectedIndex > -1)
			{
				this._isCancel = false;
				this.Close();
			}
		}

		private void comboBoxSlot_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return && comboBoxSlot.SelectedIndex > -1)
			{
				this._isCancel = false;
				this.Close();
			}
		}

		void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
