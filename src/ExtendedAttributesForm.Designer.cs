namespace ExtendedAttributesCSharp
{
    partial class ExtendedAttributesForm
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
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblVariables = new System.Windows.Forms.Label();
            this.lstVariables = new System.Windows.Forms.ListBox();
            this.lblAttributes = new System.Windows.Forms.Label();
            this.cboAttributes = new System.Windows.Forms.ComboBox();
            this.lblValue = new System.Windows.Forms.Label();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.btnSet = new System.Windows.Forms.Button();
            this.lblSetAttributes = new System.Windows.Forms.Label();
            this.lstSetAttributes = new System.Windows.Forms.ListBox();
            this.lblOutMember = new System.Windows.Forms.Label();
            this.txtOutMember = new System.Windows.Forms.TextBox();
            this.lblXmlAgency = new System.Windows.Forms.Label();
            this.txtXmlAgency = new System.Windows.Forms.TextBox();
            this.lblXmlVersion = new System.Windows.Forms.Label();
            this.txtXmlVersion = new System.Windows.Forms.TextBox();
            this.btnLoadStatistics = new System.Windows.Forms.Button();
            this.btnDDI32 = new System.Windows.Forms.Button();
            this.btnCodebook = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 9);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(200, 13);
            this.lblVersion.TabIndex = 0;
            this.lblVersion.Text = "Version";
            // 
            // lblVariables
            // 
            this.lblVariables.AutoSize = true;
            this.lblVariables.Location = new System.Drawing.Point(12, 34);
            this.lblVariables.Name = "lblVariables";
            this.lblVariables.Size = new System.Drawing.Size(50, 13);
            this.lblVariables.TabIndex = 1;
            this.lblVariables.Text = "Variables";
            // 
            // lstVariables
            // 
            this.lstVariables.FormattingEnabled = true;
            this.lstVariables.Location = new System.Drawing.Point(12, 50);
            this.lstVariables.Name = "lstVariables";
            this.lstVariables.Size = new System.Drawing.Size(200, 290);
            this.lstVariables.TabIndex = 2;
            this.lstVariables.SelectedIndexChanged += new System.EventHandler(this.lstVariables_SelectedIndexChanged);
            // 
            // lblAttributes
            // 
            this.lblAttributes.AutoSize = true;
            this.lblAttributes.Location = new System.Drawing.Point(224, 34);
            this.lblAttributes.Name = "lblAttributes";
            this.lblAttributes.Size = new System.Drawing.Size(46, 13);
            this.lblAttributes.TabIndex = 3;
            this.lblAttributes.Text = "Attribute";
            // 
            // cboAttributes
            // 
            this.cboAttributes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttributes.FormattingEnabled = true;
            this.cboAttributes.Location = new System.Drawing.Point(224, 50);
            this.cboAttributes.Name = "cboAttributes";
            this.cboAttributes.Size = new System.Drawing.Size(250, 21);
            this.cboAttributes.TabIndex = 4;
            this.cboAttributes.SelectedIndexChanged += new System.EventHandler(this.cboAttributes_SelectedIndexChanged);
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Location = new System.Drawing.Point(224, 80);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(200, 13);
            this.lblValue.TabIndex = 5;
            this.lblValue.Text = "Value (empty removes the attribute)";
            // 
            // txtValue
            // 
            this.txtValue.AcceptsReturn = true;
            this.txtValue.Location = new System.Drawing.Point(224, 96);
            this.txtValue.Multiline = true;
            this.txtValue.Name = "txtValue";
            this.txtValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtValue.Size = new System.Drawing.Size(250, 120);
            this.txtValue.TabIndex = 6;
            // 
            // btnSet
            // 
            this.btnSet.Location = new System.Drawing.Point(224, 222);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new System.Drawing.Size(75, 23);
            this.btnSet.TabIndex = 7;
            this.btnSet.Text = "Set";
            this.btnSet.UseVisualStyleBackColor = true;
            this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
            // 
            // lblSetAttributes
            // 
            this.lblSetAttributes.AutoSize = true;
            this.lblSetAttributes.Location = new System.Drawing.Point(486, 34);
            this.lblSetAttributes.Name = "lblSetAttributes";
            this.lblSetAttributes.Size = new System.Drawing.Size(72, 13);
            this.lblSetAttributes.TabIndex = 8;
            this.lblSetAttributes.Text = "Attributes set";
            // 
            // lstSetAttributes
            // 
            this.lstSetAttributes.FormattingEnabled = true;
            this.lstSetAttributes.HorizontalScrollbar = true;
            this.lstSetAttributes.Location = new System.Drawing.Point(486, 50);
            this.lstSetAttributes.Name = "lstSetAttributes";
            this.lstSetAttributes.Size = new System.Drawing.Size(290, 290);
            this.lstSetAttributes.TabIndex = 9;
            this.lstSetAttributes.SelectedIndexChanged += new System.EventHandler(this.lstSetAttributes_SelectedIndexChanged);
            // 
            // lblOutMember
            // 
            this.lblOutMember.AutoSize = true;
            this.lblOutMember.Location = new System.Drawing.Point(12, 356);
            this.lblOutMember.Name = "lblOutMember";
            this.lblOutMember.Size = new System.Drawing.Size(80, 13);
            this.lblOutMember.TabIndex = 10;
            this.lblOutMember.Text = "Output member";
            // 
            // txtOutMember
            // 
            this.txtOutMember.Location = new System.Drawing.Point(110, 353);
            this.txtOutMember.Name = "txtOutMember";
            this.txtOutMember.Size = new System.Drawing.Size(200, 20);
            this.txtOutMember.TabIndex = 11;
            this.txtOutMember.TextChanged += new System.EventHandler(this.txtOutMember_TextChanged);
            // 
            // lblXmlAgency
            // 
            this.lblXmlAgency.AutoSize = true;
            this.lblXmlAgency.Location = new System.Drawing.Point(12, 382);
            this.lblXmlAgency.Name = "lblXmlAgency";
            this.lblXmlAgency.Size = new System.Drawing.Size(65, 13);
            this.lblXmlAgency.TabIndex = 12;
            this.lblXmlAgency.Text = "DDI agency";
            // 
            // txtXmlAgency
            // 
            this.txtXmlAgency.Location = new System.Drawing.Point(110, 379);
            this.txtXmlAgency.Name = "txtXmlAgency";
            this.txtXmlAgency.Size = new System.Drawing.Size(200, 20);
            this.txtXmlAgency.TabIndex = 13;
            this.txtXmlAgency.TextChanged += new System.EventHandler(this.txtXmlAgency_TextChanged);
            // 
            // lblXmlVersion
            // 
            this.lblXmlVersion.AutoSize = true;
            this.lblXmlVersion.Location = new System.Drawing.Point(12, 408);
            this.lblXmlVersion.Name = "lblXmlVersion";
            this.lblXmlVersion.Size = new System.Drawing.Size(65, 13);
            this.lblXmlVersion.TabIndex = 14;
            this.lblXmlVersion.Text = "DDI version";
            // 
            // txtXmlVersion
            // 
            this.txtXmlVersion.Location = new System.Drawing.Point(110, 405);
            this.txtXmlVersion.Name = "txtXmlVersion";
            this.txtXmlVersion.Size = new System.Drawing.Size(200, 20);
            this.txtXmlVersion.TabIndex = 15;
            this.txtXmlVersion.TextChanged += new System.EventHandler(this.txtXmlVersion_TextChanged);
            // 
            // btnLoadStatistics
            // 
            this.btnLoadStatistics.Location = new System.Drawing.Point(12, 430);
            this.btnLoadStatistics.Name = "btnLoadStatistics";
            this.btnLoadStatistics.Size = new System.Drawing.Size(110, 23);
            this.btnLoadStatistics.TabIndex = 16;
            this.btnLoadStatistics.Text = "Load statistics";
            this.btnLoadStatistics.UseVisualStyleBackColor = true;
            this.btnLoadStatistics.Click += new System.EventHandler(this.btnLoadStatistics_Click);
            // 
            // btnDDI32
            // 
            this.btnDDI32.Location = new System.Drawing.Point(128, 430);
            this.btnDDI32.Name = "btnDDI32";
            this.btnDDI32.Size = new System.Drawing.Size(120, 23);
            this.btnDDI32.TabIndex = 17;
            this.btnDDI32.Text = "Export DDI 3.2...";
            this.btnDDI32.UseVisualStyleBackColor = true;
            this.btnDDI32.Click += new System.EventHandler(this.btnDDI32_Click);
            // 
            // btnCodebook
            // 
            this.btnCodebook.Location = new System.Drawing.Point(254, 430);
            this.btnCodebook.Name = "btnCodebook";
            this.btnCodebook.Size = new System.Drawing.Size(120, 23);
            this.btnCodebook.TabIndex = 18;
            this.btnCodebook.Text = "Export codebook...";
            this.btnCodebook.UseVisualStyleBackColor = true;
            this.btnCodebook.Click += new System.EventHandler(this.btnCodebook_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(620, 430);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 20;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(701, 430);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 21;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ExtendedAttributesForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(788, 465);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblVariables);
            this.Controls.Add(this.lstVariables);
            this.Controls.Add(this.lblAttributes);
            this.Controls.Add(this.cboAttributes);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.btnSet);
            this.Controls.Add(this.lblSetAttributes);
            this.Controls.Add(this.lstSetAttributes);
            this.Controls.Add(this.lblOutMember);
            this.Controls.Add(this.txtOutMember);
            this.Controls.Add(this.lblXmlAgency);
            this.Controls.Add(this.txtXmlAgency);
            this.Controls.Add(this.lblXmlVersion);
            this.Controls.Add(this.txtXmlVersion);
            this.Controls.Add(this.btnLoadStatistics);
            this.Controls.Add(this.btnDDI32);
            this.Controls.Add(this.btnCodebook);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExtendedAttributesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Extended Attributes";
            this.VisibleChanged += new System.EventHandler(this.ExtendedAttributesForm_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblVariables;
        private System.Windows.Forms.ListBox lstVariables;
        private System.Windows.Forms.Label lblAttributes;
        private System.Windows.Forms.ComboBox cboAttributes;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.Button btnSet;
        private System.Windows.Forms.Label lblSetAttributes;
        private System.Windows.Forms.ListBox lstSetAttributes;
        private System.Windows.Forms.Label lblOutMember;
        private System.Windows.Forms.TextBox txtOutMember;
        private System.Windows.Forms.Label lblXmlAgency;
        private System.Windows.Forms.TextBox txtXmlAgency;
        private System.Windows.Forms.Label lblXmlVersion;
        private System.Windows.Forms.TextBox txtXmlVersion;
        private System.Windows.Forms.Button btnLoadStatistics;
        private System.Windows.Forms.Button btnDDI32;
        private System.Windows.Forms.Button btnCodebook;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
