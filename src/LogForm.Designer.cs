namespace MSU
{
	partial class LogForm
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
			this.components = new System.ComponentModel.Container();
			this.LogTextBox = new System.Windows.Forms.TextBox();
			this.ClearButton = new System.Windows.Forms.Button();
			this.ClearButtonTimer = new System.Windows.Forms.Timer(this.components);
			this.MarkButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LogTextBox
			// 
			this.LogTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LogTextBox.Font = new System.Drawing.Font("MS Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.LogTextBox.Location = new System.Drawing.Point(0, 0);
			this.LogTextBox.Multiline = true;
			this.LogTextBox.Name = "LogTextBox";
			this.LogTextBox.ReadOnly = true;
			this.LogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.LogTextBox.Size = new System.Drawing.Size(376, 593);
			this.LogTextBox.TabIndex = 0;
			this.LogTextBox.WordWrap = false;
			this.LogTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.LogTextBox_KeyUp);
			this.LogTextBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.LogTextBox_MouseMove);
			// 
			// ClearButton
			// 
			this.ClearButton.Location = new System.Drawing.Point(289, 12);
			this.ClearButton.Name = "ClearButton";
			this.ClearButton.Size = new System.Drawing.Size(56, 32);
			this.ClearButton.TabIndex = 1;
			this.ClearButton.Text = "Clear";
			this.ClearButton.UseVisualStyleBackColor = true;
			this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
			// 
			// ClearButtonTimer
			// 
			this.ClearButtonTimer.Interval = 6000;
			this.ClearButtonTimer.Tick += new System.EventHandler(this.ClearButtonTimer_Tick);
			// 
			// MarkButton
			// 
			this.MarkButton.Location = new System.Drawing.Point(289, 50);
			this.MarkButton.Name = "MarkButton";
			this.MarkButton.Size = new System.Drawing.Size(56, 32);
			this.MarkButton.TabIndex = 2;
			this.MarkButton.Text = "Mark";
			this.MarkButton.UseVisualStyleBackColor = true;
			this.MarkButton.Click += new System.EventHandler(this.MarkButton_Click);
			// 
			// LogForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(376, 593);
			this.Controls.Add(this.MarkButton);
			this.Controls.Add(this.ClearButton);
			this.Controls.Add(this.LogTextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogForm";
			this.Text = "Minesweeper Unstoppable - Log";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LogForm_FormClosed);
			this.Load += new System.EventHandler(this.LogForm_Load);
			this.Resize += new System.EventHandler(this.LogForm_Resize);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox LogTextBox;
		private System.Windows.Forms.Button ClearButton;
		private System.Windows.Forms.Timer ClearButtonTimer;
		private System.Windows.Forms.Button MarkButton;
	}
}
