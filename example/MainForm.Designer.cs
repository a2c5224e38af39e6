namespace Example
{
    partial class MainForm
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
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.virtualKeyboard1 = new Keyboard.VirtualKeyboard();
            this.updatesButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(500, 20);
            this.textBox1.TabIndex = 0;
            // 
            // virtualKeyboard1
            // 
            this.virtualKeyboard1.Location = new System.Drawing.Point(12, 44);
            this.virtualKeyboard1.Name = "virtualKeyboard1";
            this.virtualKeyboard1.Size = new System.Drawing.Size(620, 170);
            this.virtualKeyboard1.TabIndex = 1;
            // 
            // updatesButton
            // 
            this.updatesButton.Location = new System.Drawing.Point(532, 10);
            this.updatesButton.Name = "updatesButton";
            this.updatesButton.Size = new System.Drawing.Size(100, 24);
            this.updatesButton.TabIndex = 2;
            this.updatesButton.Text = "Updates...";
            this.updatesButton.UseVisualStyleBackColor = true;
            this.updatesButton.Click += new System.EventHandler(this.updatesButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(644, 226);
            this.Controls.Add(this.updatesButton);
            this.Controls.Add(this.virtualKeyboard1);
            this.Controls.Add(this.textBox1);
            this.Name = "MainForm";
            this.Text = "LorsaRix Example";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBox1;
        private Keyboard.VirtualKeyboard virtualKeyboard1;
        private System.Windows.Forms.Button updatesButton;
    }
}
