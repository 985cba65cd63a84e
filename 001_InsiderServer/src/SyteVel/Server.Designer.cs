namespace SyteVel
{
    partial class Server
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtDebugData = new System.Windows.Forms.TextBox();
            this.chkPrintDebug = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // txtDebugData
            // 
            this.txtDebugData.Location = new System.Drawing.Point(30, 21);
            this.txtDebugData.Multiline = true;
            this.txtDebugData.Name = "txtDebugData";
            this.txtDebugData.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDebugData.Size = new System.Drawing.Size(601, 508);
            this.txtDebugData.TabIndex = 1;
            // 
            // chkPrintDebug
            // 
            this.chkPrintDebug.AutoSize = true;
            this.chkPrintDebug.Checked = true;
            this.chkPrintDebug.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPrintDebug.Location = new System.Drawing.Point(255, 555);
            this.chkPrintDebug.Name = "chkPrintDebug";
            this.chkPrintDebug.Size = new System.Drawing.Size(88, 17);
            this.chkPrintDebug.TabIndex = 2;
            this.chkPrintDebug.Text = "Print Debug?";
            this.chkPrintDebug.UseVisualStyleBackColor = true;
            // 
            // Server
            // 
            this.ClientSize = new System.Drawing.Size(648, 598);
            this.Controls.Add(this.chkPrintDebug);
            this.Controls.Add(this.txtDebugData);
            this.Name = "Server";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtDebugData;
        private System.Windows.Forms.CheckBox chkPrintDebug;

    }
}
