namespace _6to4_Card_Cleaner
{
    partial class Schedule_Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label Status;
        private System.Windows.Forms.Label writable_status;
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button Scan;
        private System.Windows.Forms.Button Action_Button;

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
            this.Status = new System.Windows.Forms.Label();
            this.writable_status = new System.Windows.Forms.Label();
            this.textBox = new System.Windows.Forms.TextBox();
            this.Scan = new System.Windows.Forms.Button();
            this.Action_Button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Status
            // 
            this.Status.AutoSize = true;
            this.Status.Location = new System.Drawing.Point(13, 13);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(40, 13);
            this.Status.TabIndex = 0;
            this.Status.Text = "Status:";
            // 
            // writable_status
            // 
            this.writable_status.AutoSize = true;
            this.writable_status.Location = new System.Drawing.Point(54, 13);
            this.writable_status.Name = "writable_status";
            this.writable_status.Size = new System.Drawing.Size(24, 13);
            this.writable_status.TabIndex = 1;
            this.writable_status.Text = "Idle";
            // 
            // textBox
            // 
            this.textBox.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.textBox.Location = new System.Drawing.Point(12, 39);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.Size = new System.Drawing.Size(260, 182);
            this.textBox.TabIndex = 2;
            // 
            // Scan
            // 
            this.Scan.Location = new System.Drawing.Point(12, 227);
            this.Scan.Name = "Scan";
            this.Scan.Size = new System.Drawing.Size(102, 23);
            this.Scan.TabIndex = 3;
            this.Scan.Text = "Scan For App";
            this.Scan.UseVisualStyleBackColor = true;
            this.Scan.Click += new System.EventHandler(this.Scan_Click);
            // 
            // Action_Button
            // 
            this.Action_Button.Enabled = false;
            this.Action_Button.Location = new System.Drawing.Point(197, 227);
            this.Action_Button.Name = "Action_Button";
            this.Action_Button.Size = new System.Drawing.Size(75, 23);
            this.Action_Button.TabIndex = 5;
            this.Action_Button.Text = "Install";
            this.Action_Button.UseVisualStyleBackColor = true;
            this.Action_Button.Click += new System.EventHandler(this.Action_Button_Click);
            // 
            // Schedule_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.Action_Button);
            this.Controls.Add(this.Scan);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.writable_status);
            this.Controls.Add(this.Status);
            this.Name = "Schedule_Form";
            this.Text = "Schedule_Form";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
