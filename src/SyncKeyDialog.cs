/*
 * Dialog that either shows a freshly encoded sync key for copying or accepts a typed or pasted
 * one. In send mode the load handler encodes Key and displays it in three-digit groups. In receive
 * mode the Receive button parses the text, decodes it and replaces Key only on success, and
 * DeveloperMode skips the time check.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MSU
{
    public class SyncKeyDialog : DialogForm
    {
        public bool ReceiveMode { get; private set; }

        public SyncKey Key { get; set; }

        public bool DeveloperMode { get; set; }

        public SyncKeyDialog(bool receiveMode = false)
        {
            InitializeComponent();

            ReceiveMode = receiveMode;
        }

        private void SyncKeyDialog_Load(object sender, EventArgs e)
        {
            ReceiveButton.Visible = ReceiveMode;
            CopyPasteButton.Text = ReceiveMode ? "Paste" : "Copy";
            SyncKeyTextBox.ReadOnly = !ReceiveMode;

            if (!ReceiveMode)
            {
                // Widens Close leftward so it starts where the hidden Receive button began.
                CloseButton.Width = CloseButton.Right - ReceiveButton.Left;
                CloseButton.Left = ReceiveButton.Left;

                // Key must be assigned before the dialog loads in send mode; each load encodes
                // anew, so the clock and the millisecond parity can change the text.
                Key.Encode();
                SyncKeyTextBox.Text = SplitKey(Key.KeyValue);
            }
        }

        private void ReceiveButton_Click(object sender, EventArgs e)
        {
            bool validateKey()
            {
                // Only spaces are removed before parsing, so the grouped text shown in send mode
                // parses back, leading zeros included.
                if (!long.TryParse(string.Concat(SyncKeyTextBox.Text.Where((char c) => c != ' ')), out var key))
                {
                    return false;
                }

                var syncKey = new SyncKey { KeyValue = key };
                if (!syncKey.Decode(DeveloperMode))
                {
                    return false;
                }

                Key = syncKey;

                return true;
            }

            // A bad key keeps the dialog open and leaves Key unchanged.
            if (!validateKey())
            {
                MessageBox.Show("Bad Key", "Minesweeper Unstoppable", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Close();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CopyPasteButton_Click(object sender, EventArgs e)
        {
            if (ReceiveMode)
            {
                if (Clipboard.ContainsText())
                {
                    SyncKeyTextBox.Text = Clipboard.GetText();
                }

                return;
            }

            // An empty box, as produced by a key of zero or less, copies nothing.
            if (SyncKeyTextBox.Text.Any())
            {
                Clipboard.SetText(SyncKeyTextBox.Text);
            }
        }

        private string SplitKey(long key)
        {
            var source = key;

            var splitted = string.Empty;
            while (0 < source)
            {

                // Builds groups from the lowest digits up, each padded to three digits: 1234567
                // gives 567, then 234 567, then 001 234 567 after trimming.
                splitted = $" {source % 1000:D3}{splitted}";
                source /= 1000;
            }

            return splitted.Trim();
        }

        #region Windows フォーム デザイナーで生成されたコード

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SyncKeyTextBox = new TextBox();
            label1 = new Label();
            ReceiveButton = new Button();
            CloseButton = new Button();
            CopyPasteButton = new Button();
            SuspendLayout();
            // 
            // SyncKeyTextBox
            // 
            SyncKeyTextBox.Font = new Font("MS UI Gothic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 128);
            SyncKeyTextBox.Location = new Point(107, 24);
            SyncKeyTextBox.Name = "SyncKeyTextBox";
            SyncKeyTextBox.Size = new Size(273, 26);
            SyncKeyTextBox.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("MS UI Gothic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 128);
            label1.Location = new Point(16, 27);
            label1.Name = "label1";
            label1.Size = new Size(85, 19);
            label1.TabIndex = 0;
            label1.Text = "Sync Key";
            // 
            // ReceiveButton
            // 
            ReceiveButton.Font = new Font("MS UI Gothic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 128);
            ReceiveButton.Location = new Point(107, 70);
            ReceiveButton.Name = "ReceiveButton";
            ReceiveButton.Size = new Size(92, 36);
            ReceiveButton.TabIndex = 2;
            ReceiveButton.Text = "Receive";
            ReceiveButton.UseVisualStyleBackColor = true;
            ReceiveButton.Click += ReceiveButton_Click;
            // 
            // CloseButton
            // 
            CloseButton.Font = new Font("MS UI Gothic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 128);
            CloseButton.Location = new Point(205, 70);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new Size(92, 36);
            CloseButton.TabIndex = 3;
            CloseButton.Text = "Close";
            CloseButton.UseVisualStyleBackColor = true;
            CloseButton.Click += CloseButton_Click;
            // 
            // CopyPasteButton
            // 
            CopyPasteButton.Location = new Point(329, 56);
            CopyPasteButton.Name = "CopyPasteButton";
            CopyPasteButton.Size = new Size(51, 24);
            CopyPasteButton.TabIndex = 4;
            CopyPasteButton.Text = "Paste";
            CopyPasteButton.UseVisualStyleBackColor = true;
            CopyPasteButton.Click += CopyPasteButton_Click;
            // 
            // SyncKeyDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(403, 126);
            Controls.Add(CopyPasteButton);
            Controls.Add(CloseButton);
            Controls.Add(ReceiveButton);
            Controls.Add(label1);
            Controls.Add(SyncKeyTextBox);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SyncKeyDialog";
            Text = "Minesweeper Unstoppable - Sync Key";
            Load += SyncKeyDialog_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private TextBox SyncKeyTextBox;
        private Label label1;
        private Button ReceiveButton;
        private Button CloseButton;
        private Button CopyPasteButton;
    }
}
