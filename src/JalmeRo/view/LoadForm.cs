/*
 * Shows a small, screen-centred progress bar with no control box and no taskbar entry. Callers
 * move it forward through progressSetValue while the form is displayed.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace JalmeRo.view
{
    /// <summary>
    /// 學來的讀取FORM
    /// </summary>
    public partial class LoadForm : Form
    {
        public LoadForm()
        {
            InitializeComponent();
        }



        /// <summary>
        /// 設置進度條的值
        /// </summary>
        /// <param name="i">值</param>
        public void progressSetValue(int i)
        {
            // ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum to Maximum.
            // InitializeComponent leaves those limits at their defaults of 0 and 100.
            this.progressBar.Value = i;
        }


        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;




        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 12);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(175, 23);
            this.progressBar.TabIndex = 0;
            // 
            // LoadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new System.Drawing.Size(199, 38);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Name = "LoadForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "元件初始化中，請稍待...";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The only control on the form, created in InitializeComponent and updated only through
        /// progressSetValue.
        /// </summary>
        private ProgressBar progressBar;


    }
}
