/*
 * A dialog that lists the given drivers in a combo box with the first one preselected. It closes
 * on OK or Enter only when an item is selected. IsCancel stays true unless one of those paths ran,
 * so callers read it together with GetSelectedDriver after the form closes.
 */
namespace JalmeRo.view {
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using JalmeRo.model;

	public partial class DriverSelector : Form {

		private bool _isCancel = true;

		public bool IsCancel {
			get { return _isCancel; }
			set { _isCancel = value; }
		}

		public DriverSelector(List<DriverInfo> driverList) {
			InitializeComponent();

			int index = 0;
			foreach (DriverInfo driver in driverList) {
				comboBoxDriver.Items.Add(driver);
				// An empty list leaves no selection, so OK and Enter do nothing and only Cancel
				// closes the form.
				if (index == 0) {
					comboBoxDriver.SelectedIndex = 0;
				}
				index++;
			}
		}

		public DriverInfo GetSelectedDriver() {
			return (DriverInfo)comboBoxDriver.SelectedItem;
		}

		private void DriverSelector_Load(object sender, EventArgs e) {
			this.Text = MessageResource.FORM_TITLE_DRIVER_SELECTOR;
			buttonOK.Text = MessageResource.BUTTON_OK;
			buttonCancel.Text = MessageResource.BUTTON_CANCEL;
		}

		private void buttonOK_Click(object sender, EventArgs e) {
			if (comboBoxDriver.SelectedIndex > -1) {
				_isCancel = false;
				Close();
			}
		}

		private void comboBoxDriver_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return && comboBoxDriver.SelectedIndex > -1) {
				_isCancel = false;
				Close();
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e) {
			Close();
		}
	}
}
