using System.ComponentModel;
using System.Windows.Forms;

public partial class OptionsPanel : UserControl
{

   //UserControl overrides dispose to clean up the component list.
   protected override void Dispose(bool disposing)
   {
      if (disposing && components != null)
      {
         components.Dispose();
      }
      base.Dispose(disposing);
   }

   //NOTE: The following procedure is required by the Windows Form Designer
   //It can be modified using the Windows Form Designer.  
   //Do not modify it using the code editor.
   private void InitializeComponent()
   {
      this.loadInputPanel = new System.Windows.Forms.Panel();
      this.btnLoadOnly = new System.Windows.Forms.Button();
      this.localLoadInputPanel = new System.Windows.Forms.Panel();
      this.cbEmail = new System.Windows.Forms.CheckBox();
      this.FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.inputFolderNamePanel = new System.Windows.Forms.Panel();
      this.inputFolderNameLabel = new System.Windows.Forms.Label();
      this.rowOneCombo = new System.Windows.Forms.ComboBox();
      this.loadMethodPanel = new System.Windows.Forms.Panel();
      this.inputMethodLabel = new System.Windows.Forms.Label();
      this.rowTwoCombo = new System.Windows.Forms.ComboBox();
      this.ftpLoadPanel = new System.Windows.Forms.Panel();
      this.rowThreeTextBox = new System.Windows.Forms.TextBox();
      this.lblFtpPath = new System.Windows.Forms.Label();
      this.localInputDirPanel = new System.Windows.Forms.Panel();
      this.localInputFolderPath_Label = new System.Windows.Forms.Label();
      this.rowFourCombo = new System.Windows.Forms.ComboBox();
      this.apiLoadPanel = new System.Windows.Forms.Panel();
      this.rowFiveTextBox = new System.Windows.Forms.TextBox();
      this.lblApiServer = new System.Windows.Forms.Label();
      this.loadInputPanel.SuspendLayout();
      this.localLoadInputPanel.SuspendLayout();
      this.FlowLayoutPanel.SuspendLayout();
      this.inputFolderNamePanel.SuspendLayout();
      this.loadMethodPanel.SuspendLayout();
      this.ftpLoadPanel.SuspendLayout();
      this.localInputDirPanel.SuspendLayout();
      this.apiLoadPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // loadInputPanel
      // 
      this.loadInputPanel.Controls.Add(this.btnLoadOnly);
      this.loadInputPanel.Controls.Add(this.localLoadInputPanel);
      this.loadInputPanel.Location = new System.Drawing.Point(31, 27);
      this.loadInputPanel.Margin = new System.Windows.Forms.Padding(4);
      this.loadInputPanel.Name = "loadInputPanel";
      this.loadInputPanel.Size = new System.Drawing.Size(956, 393);
      this.loadInputPanel.TabIndex = 0;
      // 
      // btnLoadOnly
      // 
      this.btnLoadOnly.Location = new System.Drawing.Point(741, 342);
      this.btnLoadOnly.Margin = new System.Windows.Forms.Padding(4);
      this.btnLoadOnly.Name = "Load";
      this.btnLoadOnly.Size = new System.Drawing.Size(128, 44);
      this.btnLoadOnly.TabIndex = 152;
      this.btnLoadOnly.Text = "Load";
      this.btnLoadOnly.UseVisualStyleBackColor = true;
      // 
      // localLoadInputPanel
      // 
      this.localLoadInputPanel.BackColor = System.Drawing.Color.WhiteSmoke;
      this.localLoadInputPanel.Controls.Add(this.cbEmail);
      this.localLoadInputPanel.Controls.Add(this.FlowLayoutPanel);
      this.localLoadInputPanel.Location = new System.Drawing.Point(4, 41);
      this.localLoadInputPanel.Margin = new System.Windows.Forms.Padding(4);
      this.localLoadInputPanel.Name = "localLoadInputPanel";
      this.localLoadInputPanel.Size = new System.Drawing.Size(943, 294);
      this.localLoadInputPanel.TabIndex = 151;
      // 
      // cbEmail
      // 
      this.cbEmail.AutoSize = true;
      this.cbEmail.Location = new System.Drawing.Point(8, 256);
      this.cbEmail.Margin = new System.Windows.Forms.Padding(4);
      this.cbEmail.Name = "checkBox1";
      this.cbEmail.Size = new System.Drawing.Size(98, 21);
      this.cbEmail.TabIndex = 2;
      this.cbEmail.Text = "checkBox1";
      this.cbEmail.UseVisualStyleBackColor = true;
      // 
      // FlowLayoutPanel
      // 
      this.FlowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
         | System.Windows.Forms.AnchorStyles.Left) 
         | System.Windows.Forms.AnchorStyles.Right)));
      this.FlowLayoutPanel.Controls.Add(this.inputFolderNamePanel);
      this.FlowLayoutPanel.Controls.Add(this.loadMethodPanel);
      this.FlowLayoutPanel.Controls.Add(this.ftpLoadPanel);
      this.FlowLayoutPanel.Controls.Add(this.localInputDirPanel);
      this.FlowLayoutPanel.Controls.Add(this.apiLoadPanel);
      this.FlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.FlowLayoutPanel.Location = new System.Drawing.Point(4, 12);
      this.FlowLayoutPanel.Margin = new System.Windows.Forms.Padding(4);
      this.FlowLayoutPanel.Name = "FlowLayoutPanel";
      this.FlowLayoutPanel.Size = new System.Drawing.Size(935, 224);
      this.FlowLayoutPanel.TabIndex = 1;
      // 
      // inputFolderNamePanel
      // 
      this.inputFolderNamePanel.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.inputFolderNamePanel.Controls.Add(this.inputFolderNameLabel);
      this.inputFolderNamePanel.Controls.Add(this.rowOneCombo);
      this.inputFolderNamePanel.Location = new System.Drawing.Point(4, 4);
      this.inputFolderNamePanel.Margin = new System.Windows.Forms.Padding(4);
      this.inputFolderNamePanel.Name = "inputFolderNamePanel";
      this.inputFolderNamePanel.Size = new System.Drawing.Size(879, 37);
      this.inputFolderNamePanel.TabIndex = 158;
      // 
      // inputFolderNameLabel
      // 
      this.inputFolderNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
         | System.Windows.Forms.AnchorStyles.Left)));
      this.inputFolderNameLabel.AutoSize = true;
      this.inputFolderNameLabel.BackColor = System.Drawing.Color.Transparent;
      this.inputFolderNameLabel.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.inputFolderNameLabel.ForeColor = System.Drawing.Color.Black;
      this.inputFolderNameLabel.Location = new System.Drawing.Point(3, 9);
      this.inputFolderNameLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.inputFolderNameLabel.Name = "inputFolderNameLabel";
      this.inputFolderNameLabel.Size = new System.Drawing.Size(236, 20);
      this.inputFolderNameLabel.TabIndex = 147;
      this.inputFolderNameLabel.Text = "Inbound client folder name:";
      this.inputFolderNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // rowOneCombo
      // 
      this.rowOneCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.rowOneCombo.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rowOneCombo.Items.AddRange(new object[] {
         "QA",
         "SC",
         "SYNEVAN",
         "ELNEZA"});
      this.rowOneCombo.Location = new System.Drawing.Point(244, 4);
      this.rowOneCombo.Margin = new System.Windows.Forms.Padding(4);
      this.rowOneCombo.Name = "cbInputFolderName";
      this.rowOneCombo.Size = new System.Drawing.Size(587, 26);
      this.rowOneCombo.TabIndex = 0;
      // 
      // loadMethodPanel
      // 
      this.loadMethodPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.loadMethodPanel.Controls.Add(this.inputMethodLabel);
      this.loadMethodPanel.Controls.Add(this.rowTwoCombo);
      this.loadMethodPanel.Location = new System.Drawing.Point(4, 49);
      this.loadMethodPanel.Margin = new System.Windows.Forms.Padding(4);
      this.loadMethodPanel.Name = "loadMethodPanel";
      this.loadMethodPanel.Size = new System.Drawing.Size(879, 37);
      this.loadMethodPanel.TabIndex = 157;
      // 
      // inputMethodLabel
      // 
      this.inputMethodLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
         | System.Windows.Forms.AnchorStyles.Left)));
      this.inputMethodLabel.AutoSize = true;
      this.inputMethodLabel.BackColor = System.Drawing.Color.Transparent;
      this.inputMethodLabel.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.inputMethodLabel.ForeColor = System.Drawing.Color.Black;
      this.inputMethodLabel.Location = new System.Drawing.Point(124, 7);
      this.inputMethodLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.inputMethodLabel.Name = "inputMethodLabel";
      this.inputMethodLabel.Size = new System.Drawing.Size(72, 20);
      this.inputMethodLabel.TabIndex = 145;
      this.inputMethodLabel.Text = "Load method: ";
      this.inputMethodLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // rowTwoCombo
      // 
      this.rowTwoCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.rowTwoCombo.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rowTwoCombo.FormattingEnabled = true;
      this.rowTwoCombo.Items.AddRange(new object[] {
         "LOCAL"});
      this.rowTwoCombo.Location = new System.Drawing.Point(244, 4);
      this.rowTwoCombo.Margin = new System.Windows.Forms.Padding(4);
      this.rowTwoCombo.Name = "cbmLoadMethod";
      this.rowTwoCombo.Size = new System.Drawing.Size(587, 26);
      this.rowTwoCombo.TabIndex = 1;
      // 
      // ftpLoadPanel
      // 
      this.ftpLoadPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.ftpLoadPanel.Controls.Add(this.rowThreeTextBox);
      this.ftpLoadPanel.Controls.Add(this.lblFtpPath);
      this.ftpLoadPanel.Location = new System.Drawing.Point(4, 94);
      this.ftpLoadPanel.Margin = new System.Windows.Forms.Padding(4);
      this.ftpLoadPanel.Name = "ftpLoadPanel";
      this.ftpLoadPanel.Size = new System.Drawing.Size(879, 37);
      this.ftpLoadPanel.TabIndex = 154;
      this.ftpLoadPanel.Visible = false;
      // 
      // rowThreeTextBox
      // 
      this.rowThreeTextBox.BackColor = System.Drawing.Color.White;
      this.rowThreeTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.rowThreeTextBox.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rowThreeTextBox.Location = new System.Drawing.Point(244, 5);
      this.rowThreeTextBox.Margin = new System.Windows.Forms.Padding(4);
      this.rowThreeTextBox.Name = "tbFtpPath";
      this.rowThreeTextBox.Size = new System.Drawing.Size(587, 27);
      this.rowThreeTextBox.TabIndex = 2;
      // 
      // lblFtpPath
      // 
      this.lblFtpPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
         | System.Windows.Forms.AnchorStyles.Left)));
      this.lblFtpPath.AutoSize = true;
      this.lblFtpPath.BackColor = System.Drawing.Color.Transparent;
      this.lblFtpPath.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblFtpPath.ForeColor = System.Drawing.Color.Black;
      this.lblFtpPath.Location = new System.Drawing.Point(104, 10);
      this.lblFtpPath.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lblFtpPath.Name = "lblFtpPath";
      this.lblFtpPath.Size = new System.Drawing.Size(93, 20);
      this.lblFtpPath.TabIndex = 146;
      this.lblFtpPath.Text = "FTP Path:";
      this.lblFtpPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // localInputDirPanel
      // 
      this.localInputDirPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.localInputDirPanel.Controls.Add(this.localInputFolderPath_Label);
      this.localInputDirPanel.Controls.Add(this.rowFourCombo);
      this.localInputDirPanel.Location = new System.Drawing.Point(4, 139);
      this.localInputDirPanel.Margin = new System.Windows.Forms.Padding(4);
      this.localInputDirPanel.Name = "localInputDirPanel";
      this.localInputDirPanel.Size = new System.Drawing.Size(879, 37);
      this.localInputDirPanel.TabIndex = 155;
      this.localInputDirPanel.Visible = false;
      // 
      // localInputFolderPath_Label
      // 
      this.localInputFolderPath_Label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
         | System.Windows.Forms.AnchorStyles.Left)));
      this.localInputFolderPath_Label.AutoSize = true;
      this.localInputFolderPath_Label.BackColor = System.Drawing.Color.Transparent;
      this.localInputFolderPath_Label.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.localInputFolderPath_Label.ForeColor = System.Drawing.Color.Black;
      this.localInputFolderPath_Label.Location = new System.Drawing.Point(96, 10);
      this.localInputFolderPath_Label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.localInputFolderPath_Label.Name = "localInputFolderPath_Label";
      this.localInputFolderPath_Label.Size = new System.Drawing.Size(137, 20);
      this.localInputFolderPath_Label.TabIndex = 146;
      this.localInputFolderPath_Label.Text = "Local Path: ";
      this.localInputFolderPath_Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // rowFourCombo
      // 
      this.rowFourCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.rowFourCombo.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rowFourCombo.FormattingEnabled = true;
      this.rowFourCombo.Items.AddRange(new object[] {
         "LOCAL"});
      this.rowFourCombo.Location = new System.Drawing.Point(244, 4);
      this.rowFourCombo.Margin = new System.Windows.Forms.Padding(4);
      this.rowFourCombo.Name = "rowFourCombo";
      this.rowFourCombo.Size = new System.Drawing.Size(587, 26);
      this.rowFourCombo.TabIndex = 159;
      // 
      // apiLoadPanel
      // 
      this.apiLoadPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.apiLoadPanel.Controls.Add(this.rowFiveTextBox);
      this.apiLoadPanel.Controls.Add(this.lblApiServer);
      this.apiLoadPanel.Location = new System.Drawing.Point(891, 4);
      this.apiLoadPanel.Margin = new System.Windows.Forms.Padding(4);
      this.apiLoadPanel.Name = "apiLoadPanel";
      this.apiLoadPanel.Size = new System.Drawing.Size(879, 37);
      this.apiLoadPanel.TabIndex = 156;
      this.apiLoadPanel.Visible = false;
      // 
      // rowFiveTextBox
      // 
      this.rowFiveTextBox.BackColor = System.Drawing.Color.White;
      this.rowFiveTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.rowFiveTextBox.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.rowFiveTextBox.Location = new System.Drawing.Point(239, 4);
      this.rowFiveTextBox.Margin = new System.Windows.Forms.Padding(4);
      this.rowFiveTextBox.Name = "tbApiServer";
      this.rowFiveTextBox.Size = new System.Drawing.Size(587, 27);
      this.rowFiveTextBox.TabIndex = 148;
      // 
      // lblApiServer
      // 
      this.lblApiServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
         | System.Windows.Forms.AnchorStyles.Left)));
      this.lblApiServer.AutoSize = true;
      this.lblApiServer.BackColor = System.Drawing.Color.Transparent;
      this.lblApiServer.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblApiServer.ForeColor = System.Drawing.Color.Black;
      this.lblApiServer.Location = new System.Drawing.Point(119, 7);
      this.lblApiServer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.lblApiServer.Name = "lblApiServer";
      this.lblApiServer.Size = new System.Drawing.Size(90, 20);
      this.lblApiServer.TabIndex = 146;
      this.lblApiServer.Text = "API Server:";
      // 
      // OptionsPanel
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.loadInputPanel);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.Name = "InternalProcessViewer";
      this.Size = new System.Drawing.Size(987, 437);
      this.loadInputPanel.ResumeLayout(false);
      this.localLoadInputPanel.ResumeLayout(false);
      this.localLoadInputPanel.PerformLayout();
      this.FlowLayoutPanel.ResumeLayout(false);
      this.inputFolderNamePanel.ResumeLayout(false);
      this.inputFolderNamePanel.PerformLayout();
      this.loadMethodPanel.ResumeLayout(false);
      this.loadMethodPanel.PerformLayout();
      this.ftpLoadPanel.ResumeLayout(false);
      this.ftpLoadPanel.PerformLayout();
      this.localInputDirPanel.ResumeLayout(false);
      this.localInputDirPanel.PerformLayout();
      this.apiLoadPanel.ResumeLayout(false);
      this.apiLoadPanel.PerformLayout();
      this.ResumeLayout(false);

   }

   #region Windows Form Designer generated code

   private IContainer components;
   private Panel loadInputPanel;
   private Panel localLoadInputPanel;
   private FlowLayoutPanel FlowLayoutPanel;
   private Panel inputFolderNamePanel;
   private Label inputFolderNameLabel;
   public ComboBox rowOneCombo;
   private Panel ftpLoadPanel;
   public TextBox rowThreeTextBox;
   private Label lblFtpPath;
   private Panel localInputDirPanel;
   public ComboBox rowFourCombo;
   private Label localInputFolderPath_Label;
   private Panel apiLoadPanel;
   public TextBox rowFiveTextBox;
   private Label lblApiServer;
   private Button btnLoadOnly;
   private CheckBox cbEmail;
   private Panel loadMethodPanel;
   private Label inputMethodLabel;
   public ComboBox rowTwoCombo;

   #endregion
}
