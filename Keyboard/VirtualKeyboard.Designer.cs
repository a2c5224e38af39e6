namespace Keyboard
{
    partial class VirtualKeyboard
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.functionPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.numericPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.letterPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // functionPanel
            // 
            this.functionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.functionPanel.Location = new System.Drawing.Point(0, 0);
            this.functionPanel.Name = "functionPanel";
            this.functionPanel.Size = new System.Drawing.Size(620, 34);
            this.functionPanel.TabIndex = 0;
            // 
            // numericPanel
            // 
            this.numericPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.numericPanel.Location = new System.Drawing.Point(460, 34);
            this.numericPanel.Name = "numericPanel";
            this.numericPanel.Size = new System.Drawing.Size(160, 136);
            this.numericPanel.TabIndex = 2;
            // 
            // letterPanel
            // 
            this.letterPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.letterPanel.Location = new System.Drawing.Point(0, 34);
            this.letterPanel.Name = "letterPanel";
            this.letterPanel.Size = new System.Drawing.Size(460, 136);
            this.letterPanel.TabIndex = 1;
            // 
            // VirtualKeyboard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.letterPanel);
            this.Controls.Add(this.numericPanel);
            this.Controls.Add(this.functionPanel);
            this.Name = "VirtualKeyboard";
            this.Size = new System.Drawing.Size(620, 170);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel functionPanel;
        private System.Windows.Forms.FlowLayoutPanel numericPanel;
        private System.Windows.Forms.FlowLayoutPanel letterPanel;
    }
}
