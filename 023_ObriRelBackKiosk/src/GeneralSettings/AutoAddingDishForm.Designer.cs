namespace ObriRel.Back.Kiosk.GeneralSettings
{
    public partial class AutoAddingDishForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.ComboBox dishToAddComboBox;
        private System.Windows.Forms.ComboBox typeComboBox;
        private System.Windows.Forms.ComboBox sourceTriggerComboBox;
        private System.Windows.Forms.Label dishToAddLabel;
        private System.Windows.Forms.Label typeLabel;
        private System.Windows.Forms.Label amountLabel;
        private System.Windows.Forms.Label sourceTriggerLabel;
        private System.Windows.Forms.TextBox amountTextBox;
        private System.Windows.Forms.CheckBox forEveryDishCheckBox;
        private System.Windows.Forms.ComboBox sizeComboBox;
        private System.Windows.Forms.Label sizeLabel;
        private System.Windows.Forms.ComboBox toDishSizeComboBox;
        private System.Windows.Forms.Label toDishSizeLabel;
        private System.Windows.Forms.CheckBox forAllSizesCheckBox;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.saveButton = new System.Windows.Forms.Button();
            this.dishToAddComboBox = new System.Windows.Forms.ComboBox();
            this.typeComboBox = new System.Windows.Forms.ComboBox();
            this.sourceTriggerComboBox = new System.Windows.Forms.ComboBox();
            this.dishToAddLabel = new System.Windows.Forms.Label();
            this.typeLabel = new System.Windows.Forms.Label();
            this.amountLabel = new System.Windows.Forms.Label();
            this.sourceTriggerLabel = new System.Windows.Forms.Label();
            this.amountTextBox = new System.Windows.Forms.TextBox();
            this.forEveryDishCheckBox = new System.Windows.Forms.CheckBox();
            this.sizeComboBox = new System.Windows.Forms.ComboBox();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.toDishSizeComboBox = new System.Windows.Forms.ComboBox();
            this.toDishSizeLabel = new System.Windows.Forms.Label();
            this.forAllSizesCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(341, 199);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(113, 23);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // dishToAddComboBox
            // 
            this.dishToAddComboBox.FormattingEnabled = true;
            this.dishToAddComboBox.Location = new System.Drawing.Point(143, 13);
            this.dishToAddComboBox.Name = "dishToAddComboBox";
            this.dishToAddComboBox.Size = new System.Drawing.Size(311, 21);
            this.dishToAddComboBox.TabIndex = 2;
            this.dishToAddComboBox.SelectedIndexChanged += new System.EventHandler(this.dishToAddComboBox_SelectedIndexChanged);
            // 
            // typeComboBox
            // 
            this.typeComboBox.FormattingEnabled = true;
            this.typeComboBox.Location = new System.Drawing.Point(143, 85);
            this.typeComboBox.Name = "typeComboBox";
            this.typeComboBox.Size = new System.Drawing.Size(311, 21);
            this.typeComboBox.TabIndex = 3;
            this.typeComboBox.SelectedIndexChanged += new System.EventHandler(this.typeComboBox_SelectedIndexChanged);
            // 
            // sourceTriggerComboBox
            // 
            this.sourceTriggerComboBox.FormattingEnabled = true;
            this.sourceTriggerComboBox.Location = new System.Drawing.Point(143, 125);
            this.sourceTriggerComboBox.Name = "dishComboBox";
            this.sourceTriggerComboBox.Size = new System.Drawing.Size(311, 21);
            this.sourceTriggerComboBox.TabIndex = 4;
            this.sourceTriggerComboBox.SelectedIndexChanged += new System.EventHandler(this.sourceTriggerComboBox_SelectedIndexChanged);
            // 
            // dishToAddLabel
            // 
            this.dishToAddLabel.AutoSize = true;
            this.dishToAddLabel.Location = new System.Drawing.Point(12, 16);
            this.dishToAddLabel.Name = "dishToAddLabel";
            this.dishToAddLabel.Size = new System.Drawing.Size(61, 13);
            this.dishToAddLabel.TabIndex = 5;
            this.dishToAddLabel.Text = "Dish to add";
            // 
            // typeLabel
            // 
            this.typeLabel.AutoSize = true;
            this.typeLabel.Location = new System.Drawing.Point(12, 93);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(31, 13);
            this.typeLabel.TabIndex = 6;
            this.typeLabel.Text = "Type";
            // 
            // amountLabel
            // 
            this.amountLabel.AutoSize = true;
            this.amountLabel.Location = new System.Drawing.Point(12, 54);
            this.amountLabel.Name = "amountLabel";
            this.amountLabel.Size = new System.Drawing.Size(43, 13);
            this.amountLabel.TabIndex = 7;
            this.amountLabel.Text = "Amount";
            // 
            // sourceTriggerLabel
            // 
            this.sourceTriggerLabel.AutoSize = true;
            this.sourceTriggerLabel.Location = new System.Drawing.Point(12, 133);
            this.sourceTriggerLabel.Name = "dishLabel";
            this.sourceTriggerLabel.Size = new System.Drawing.Size(28, 13);
            this.sourceTriggerLabel.TabIndex = 8;
            this.sourceTriggerLabel.Text = "Dish";
            // 
            // amountTextBox
            // 
            this.amountTextBox.Location = new System.Drawing.Point(143, 47);
            this.amountTextBox.Name = "amountTextBox";
            this.amountTextBox.Size = new System.Drawing.Size(57, 20);
            this.amountTextBox.TabIndex = 9;
            this.amountTextBox.Text = "0,000";
            this.amountTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.amountTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.amountTextBox_KeyPress);
            // 
            // forEveryDishCheckBox
            // 
            this.forEveryDishCheckBox.AutoSize = true;
            this.forEveryDishCheckBox.Location = new System.Drawing.Point(15, 203);
            this.forEveryDishCheckBox.Name = "ForEveryDishcheckBox";
            this.forEveryDishCheckBox.Size = new System.Drawing.Size(92, 17);
            this.forEveryDishCheckBox.TabIndex = 10;
            this.forEveryDishCheckBox.Text = "For every dish";
            this.forEveryDishCheckBox.UseVisualStyleBackColor = true;
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.FormattingEnabled = true;
            this.sizeComboBox.Location = new System.Drawing.Point(302, 47);
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.Size = new System.Drawing.Size(152, 21);
            this.sizeComboBox.TabIndex = 11;
            // 
            // sizeLabel
            // 
            this.sizeLabel.AutoSize = true;
            this.sizeLabel.Location = new System.Drawing.Point(257, 50);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(27, 13);
            this.sizeLabel.TabIndex = 12;
            this.sizeLabel.Text = "Size";
            // 
            // toDishSizeComboBox
            // 
            this.toDishSizeComboBox.FormattingEnabled = true;
            this.toDishSizeComboBox.Location = new System.Drawing.Point(302, 163);
            this.toDishSizeComboBox.Name = "toDishSizeComboBox";
            this.toDishSizeComboBox.Size = new System.Drawing.Size(152, 21);
            this.toDishSizeComboBox.TabIndex = 13;
            // 
            // toDishSizeLabel
            // 
            this.toDishSizeLabel.AutoSize = true;
            this.toDishSizeLabel.Location = new System.Drawing.Point(248, 168);
            this.toDishSizeLabel.Name = "toDishSizeLabel";
            this.toDishSizeLabel.Size = new System.Drawing.Size(27, 13);
            this.toDishSizeLabel.TabIndex = 14;
            this.toDishSizeLabel.Text = "Size";
            // 
            // forAllSizesCheckBox
            // 
            this.forAllSizesCheckBox.AutoSize = true;
            this.forAllSizesCheckBox.Location = new System.Drawing.Point(15, 167);
            this.forAllSizesCheckBox.Name = "forAllSizesCheckBox";
            this.forAllSizesCheckBox.Size = new System.Drawing.Size(80, 17);
            this.forAllSizesCheckBox.TabIndex = 15;
            this.forAllSizesCheckBox.Text = "For all sizes";
            this.forAllSizesCheckBox.UseVisualStyleBackColor = true;
            this.forAllSizesCheckBox.CheckedChanged += new System.EventHandler(this.forAllSizesCheckBox_CheckedChanged);
            // 
            // AutoAddingDishForm
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(498, 270);
            this.Controls.Add(this.forAllSizesCheckBox);
            this.Controls.Add(this.toDishSizeLabel);
            this.Controls.Add(this.toDishSizeComboBox);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.sizeComboBox);
            this.Controls.Add(this.forEveryDishCheckBox);
            this.Controls.Add(this.amountTextBox);
            this.Controls.Add(this.sourceTriggerLabel);
            this.Controls.Add(this.amountLabel);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.dishToAddLabel);
            this.Controls.Add(this.sourceTriggerComboBox);
            this.Controls.Add(this.typeComboBox);
            this.Controls.Add(this.dishToAddComboBox);
            this.Controls.Add(this.saveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AutoAddingDishForm";
            this.Text = "Automatic addition of dishes";
            this.Load += new System.EventHandler(this.AutoAddingDishForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
