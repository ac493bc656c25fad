namespace MSU
{
	partial class CaptionForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.CaptionTextBox = new System.Windows.Forms.TextBox();
			this.SizeLabel = new System.Windows.Forms.Label();
			this.SizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.ColorButton = new System.Windows.Forms.Button();
			this.IntervalLabel = new System.Windows.Forms.Label();
			this.IntervalNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelCaptionButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.SizeNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.IntervalNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// CaptionTextBox
			// 
			this.CaptionTextBox.AcceptsReturn = true;
			this.CaptionTextBox.Location = new System.Drawing.Point(12, 12);
			this.CaptionTextBox.Multiline = true;
			this.CaptionTextBox.Name = "CaptionTextBox";
			this.CaptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.CaptionTextBox.Size = new System.Drawing.Size(300, 96);
			this.CaptionTextBox.TabIndex = 0;
			// 
			// SizeLabel
			// 
			this.SizeLabel.AutoSize = true;
			this.SizeLabel.Location = new System.Drawing.Point(12, 122);
			this.SizeLabel.Name = "SizeLabel";
			this.SizeLabel.Size = new System.Drawing.Size(26, 12);
			this.SizeLabel.TabIndex = 1;
			this.SizeLabel.Text = "Size";
			// 
			// SizeNumericUpDown
			// 
			this.SizeNumericUpDown.Location = new System.Drawing.Point(64, 120);
			this.SizeNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.SizeNumericUpDown.Name = "SizeNumericUpDown";
			this.SizeNumericUpDown.Size = new System.Drawing.Size(60, 19);
			this.SizeNumericUpDown.TabIndex = 2;
			this.SizeNumericUpDown.Value = new decimal(new int[] { 24, 0, 0, 0 });
			// 
			// ColorButton
			// 
			this.ColorButton.BackColor = System.Drawing.Color.White;
			this.ColorButton.Location = new System.Drawing.Point(136, 117);
			this.ColorButton.Name = "ColorButton";
			this.ColorButton.Size = new System.Drawing.Size(64, 24);
			this.ColorButton.TabIndex = 3;
			this.ColorButton.Text = "Color";
			this.ColorButton.UseVisualStyleBackColor = false;
			this.ColorButton.Click += new System.EventHandler(this.ColorButton_Click);
			// 
			// IntervalLabel
			// 
			this.IntervalLabel.AutoSize = true;
			this.IntervalLabel.Location = new System.Drawing.Point(12, 152);
			this.IntervalLabel.Name = "IntervalLabel";
			this.IntervalLabel.Size = new System.Drawing.Size(47, 12);
			this.IntervalLabel.TabIndex = 4;
			this.IntervalLabel.Text = "Seconds";
			// 
			// IntervalNumericUpDown
			// 
			this.IntervalNumericUpDown.Location = new System.Drawing.Point(64, 150);
			this.IntervalNumericUpDown.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
			this.IntervalNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.IntervalNumericUpDown.Name = "IntervalNumericUpDown";
			this.IntervalNumericUpDown.Size = new System.Drawing.Size(60, 19);
			this.IntervalNumericUpDown.TabIndex = 5;
			this.IntervalNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(156, 180);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(75, 28);
			this.OkButton.TabIndex = 6;
			this.OkButton.Text = "OK";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// CancelCaptionButton
			// 
			this.CancelCaptionButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelCaptionButton.Location = new System.Drawing.Point(237, 180);
			this.CancelCaptionButton.Name = "CancelCaptionButton";
			this.CancelCaptionButton.Size = new System.Drawing.Size(75, 28);
			this.CancelCaptionButton.TabIndex = 7;
			this.CancelCaptionButton.Text = "Cancel";
			this.CancelCaptionButton.UseVisualStyleBackColor = true;
			// 
			// CaptionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CancelCaptionButton;
			this.ClientSize = new System.Drawing.Size(324, 220);
			this.Controls.Add(this.CaptionTextBox);
			this.Controls.Add(this.SizeLabel);
			this.Controls.Add(this.SizeNumericUpDown);
			this.Controls.Add(this.ColorButton);
			this.Controls.Add(this.IntervalLabel);
			this.Controls.Add(this.IntervalNumericUpDown);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.CancelCaptionButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CaptionForm";
			this.Text = "Minesweeper Unstoppable - Caption";
			((System.ComponentModel.ISupportInitialize)(this.SizeNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.IntervalNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox CaptionTextBox;
		private System.Windows.Forms.Label SizeLabel;
		private System.Windows.Forms.NumericUpDown SizeNumericUpDown;
		private System.Windows.Forms.Button ColorButton;
		private System.Windows.Forms.Label IntervalLabel;
		private System.Windows.Forms.NumericUpDown IntervalNumericUpDown;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button CancelCaptionButton;
	}
}
