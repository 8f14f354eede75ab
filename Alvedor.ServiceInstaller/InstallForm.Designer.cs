namespace Alvedor.ServiceInstaller
{
    partial class InstallForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallForm));
            this.TbPathToBnwin = new System.Windows.Forms.TextBox();
            this.LblPathToBnwin = new System.Windows.Forms.Label();
            this.BtnInstall = new System.Windows.Forms.Button();
            this.CbSpecialUser = new System.Windows.Forms.CheckBox();
            this.CbStartAfterInstall = new System.Windows.Forms.CheckBox();
            this.TbUsername = new System.Windows.Forms.TextBox();
            this.TbPassword = new System.Windows.Forms.TextBox();
            this.LblUsername = new System.Windows.Forms.Label();
            this.LblPassword = new System.Windows.Forms.Label();
            this.lblBnWinError = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // TbPathToBnwin
            // 
            this.TbPathToBnwin.Location = new System.Drawing.Point(15, 25);
            this.TbPathToBnwin.Name = "TbPathToBnwin";
            this.TbPathToBnwin.Size = new System.Drawing.Size(399, 20);
            this.TbPathToBnwin.TabIndex = 0;
            this.TbPathToBnwin.TextChanged += new System.EventHandler(this.TbPathToBnwin_TextChanged);
            // 
            // LblPathToBnwin
            // 
            this.LblPathToBnwin.Location = new System.Drawing.Point(12, 8);
            this.LblPathToBnwin.Name = "LblPathToBnwin";
            this.LblPathToBnwin.Size = new System.Drawing.Size(344, 14);
            this.LblPathToBnwin.TabIndex = 1;
            this.LblPathToBnwin.Text = "Pfad zum BnWin/WinSOFT Verzeichnis (\\\\Server\\share\\bnwin\\)";
            // 
            // BtnInstall
            // 
            this.BtnInstall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnInstall.Location = new System.Drawing.Point(253, 183);
            this.BtnInstall.Name = "BtnInstall";
            this.BtnInstall.Size = new System.Drawing.Size(161, 33);
            this.BtnInstall.TabIndex = 25;
            this.BtnInstall.Text = "Installieren";
            this.BtnInstall.UseVisualStyleBackColor = true;
            this.BtnInstall.Click += new System.EventHandler(this.BtnInstall_Click);
            // 
            // CbSpecialUser
            // 
            this.CbSpecialUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CbSpecialUser.AutoSize = true;
            this.CbSpecialUser.Location = new System.Drawing.Point(12, 98);
            this.CbSpecialUser.Name = "CbSpecialUser";
            this.CbSpecialUser.Size = new System.Drawing.Size(236, 17);
            this.CbSpecialUser.TabIndex = 9;
            this.CbSpecialUser.Text = "Dienst mit eigenen Anmeldedaten installieren";
            this.CbSpecialUser.UseVisualStyleBackColor = true;
            this.CbSpecialUser.CheckedChanged += new System.EventHandler(this.CbSpecialUser_CheckedChanged);
            // 
            // CbStartAfterInstall
            // 
            this.CbStartAfterInstall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CbStartAfterInstall.AutoSize = true;
            this.CbStartAfterInstall.Checked = true;
            this.CbStartAfterInstall.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CbStartAfterInstall.Location = new System.Drawing.Point(12, 75);
            this.CbStartAfterInstall.Name = "CbStartAfterInstall";
            this.CbStartAfterInstall.Size = new System.Drawing.Size(171, 17);
            this.CbStartAfterInstall.TabIndex = 8;
            this.CbStartAfterInstall.Text = "Dienst nach Installation starten";
            this.CbStartAfterInstall.UseVisualStyleBackColor = true;
            // 
            // TbUsername
            // 
            this.TbUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TbUsername.Location = new System.Drawing.Point(12, 151);
            this.TbUsername.Name = "TbUsername";
            this.TbUsername.Size = new System.Drawing.Size(204, 20);
            this.TbUsername.TabIndex = 18;
            // 
            // TbPassword
            // 
            this.TbPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TbPassword.Location = new System.Drawing.Point(222, 151);
            this.TbPassword.Name = "TbPassword";
            this.TbPassword.PasswordChar = '*';
            this.TbPassword.Size = new System.Drawing.Size(192, 20);
            this.TbPassword.TabIndex = 19;
            // 
            // LblUsername
            // 
            this.LblUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LblUsername.AutoSize = true;
            this.LblUsername.Location = new System.Drawing.Point(9, 128);
            this.LblUsername.Name = "LblUsername";
            this.LblUsername.Size = new System.Drawing.Size(75, 13);
            this.LblUsername.TabIndex = 20;
            this.LblUsername.Text = "Benutzername";
            // 
            // LblPassword
            // 
            this.LblPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LblPassword.AutoSize = true;
            this.LblPassword.Location = new System.Drawing.Point(219, 128);
            this.LblPassword.Name = "LblPassword";
            this.LblPassword.Size = new System.Drawing.Size(50, 13);
            this.LblPassword.TabIndex = 21;
            this.LblPassword.Text = "Passwort";
            // 
            // lblBnWinError
            // 
            this.lblBnWinError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBnWinError.ForeColor = System.Drawing.Color.Maroon;
            this.lblBnWinError.Location = new System.Drawing.Point(15, 48);
            this.lblBnWinError.Name = "lblBnWinError";
            this.lblBnWinError.Size = new System.Drawing.Size(344, 14);
            this.lblBnWinError.TabIndex = 27;
            this.lblBnWinError.Text = "bnwinErrorText";
            this.lblBnWinError.Visible = false;
            // 
            // InstallForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(426, 222);
            this.Controls.Add(this.lblBnWinError);
            this.Controls.Add(this.LblPassword);
            this.Controls.Add(this.LblUsername);
            this.Controls.Add(this.TbPassword);
            this.Controls.Add(this.TbUsername);
            this.Controls.Add(this.CbStartAfterInstall);
            this.Controls.Add(this.CbSpecialUser);
            this.Controls.Add(this.BtnInstall);
            this.Controls.Add(this.LblPathToBnwin);
            this.Controls.Add(this.TbPathToBnwin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InstallUi";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Alvedor.ServiceInstaller";
            this.Shown += new System.EventHandler(this.InstallForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox TbPathToBnwin;
        private System.Windows.Forms.Label LblPathToBnwin;
        private System.Windows.Forms.Button BtnInstall;
        private System.Windows.Forms.CheckBox CbSpecialUser;
        private System.Windows.Forms.CheckBox CbStartAfterInstall;
        private System.Windows.Forms.TextBox TbUsername;
        private System.Windows.Forms.TextBox TbPassword;
        private System.Windows.Forms.Label LblUsername;
        private System.Windows.Forms.Label LblPassword;
        private System.Windows.Forms.Label lblBnWinError;
    }
}
