namespace ObriRel.Back.Kiosk.GeneralSettings
{
	partial class MeasuringUnitsFiscalTagsInfoForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.ComboBox dishToAddComboBox;
		private System.Windows.Forms.Label dishToAddLabel;
		private System.Windows.Forms.Label amountLabel;
		private System.Windows.Forms.TextBox tagTextBox;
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
			this.saveButton = new System.Windows.Forms.Button();
			this.dishToAddComboBox = new System.Windows.Forms.ComboBox();
			this.dishToAddLabel = new System.Windows.Forms.Label();
			this.amountLabel = new System.Windows.Forms.Label();
			this.tagTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(86, 109);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(113, 23);
			this.saveButton.TabIndex = 1;
			this.saveButton.Text = "Сохранить";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
			// 
			// dishToAddComboBox
			// 
			this.dishToAddComboBox.FormattingEnabled = true;
			this.dishToAddComboBox.Location = new System.Drawing.Point(132, 19);
			this.dishToAddComboBox.Name = "dishToAddComboBox";
			this.dishToAddComboBox.Size = new System.Drawing.Size(94, 21);
			this.dishToAddComboBox.TabIndex = 2;
			// 
			// dishToAddLabel
			// 
			this.dishToAddLabel.AutoSize = true;
			this.dishToAddLabel.Location = new System.Drawing.Point(12, 22);
			this.dishToAddLabel.Name = "dishToAddLabel";
			this.dishToAddLabel.Size = new System.Drawing.Size(109, 13);
			this.dishToAddLabel.TabIndex = 5;
			this.dishToAddLabel.Text = "Единица измерения";
			// 
			// amountLabel
			// 
			this.amountLabel.AutoSize = true;
			this.amountLabel.Location = new System.Drawing.Point(83, 60);
			this.amountLabel.Name = "amountLabel";
			this.amountLabel.Size = new System.Drawing.Size(25, 13);
			this.amountLabel.TabIndex = 7;
			this.amountLabel.Text = "Тег";
			// 
			// tagTextBox
			// 
			this.tagTextBox.Location = new System.Drawing.Point(132, 53);
			this.tagTextBox.Name = "tagTextBox";
			this.tagTextBox.Size = new System.Drawing.Size(42, 20);
			this.tagTextBox.TabIndex = 9;
			this.tagTextBox.Text = "0";
			this.tagTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tagTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tagTextBox_KeyPress);
			// 
			// MeasuringUnitsFiscalTagsInfoForm
			// 
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(362, 151);
			this.Controls.Add(this.tagTextBox);
			this.Controls.Add(this.amountLabel);
			this.Controls.Add(this.dishToAddLabel);
			this.Controls.Add(this.dishToAddComboBox);
			this.Controls.Add(this.saveButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "MeasuringUnitsFiscalTagsInfoForm";
			this.Text = "Добавить меру количества предмета расчета";
			this.Load += new System.EventHandler(this.MeasuringUnitsFiscalTagsInfoForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
