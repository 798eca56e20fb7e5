namespace PVSDataCollector
{
    partial class frmSOAPConn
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSOAPConn));
            this.lblDBConnUsername = new System.Windows.Forms.Label();
            this.tbPVSConnAdmin = new System.Windows.Forms.TextBox();
            this.tbPVSConnPassword = new System.Windows.Forms.TextBox();
            this.lblDBConnPassword = new System.Windows.Forms.Label();
            this.btnPVSConn = new System.Windows.Forms.Button();
            this.btnDBConnCancel = new System.Windows.Forms.Button();
            this.tbPVSConnAdDomain = new System.Windows.Forms.TextBox();
            this.lblPVSConnAdDomain = new System.Windows.Forms.Label();
            this.lblPVSConnInstructions = new System.Windows.Forms.Label();
            this.pbPVSConnActivityIndicator = new System.Windows.Forms.PictureBox();
            this.bgwPVSConnect = new System.ComponentModel.BackgroundWorker();
            this.bgwPVSDataCollect = new System.ComponentModel.BackgroundWorker();
            this.lblPVSConnStatus = new System.Windows.Forms.Label();
            this.bgwCSVCleanUp = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.pbPVSConnActivityIndicator)).BeginInit();
            this.SuspendLayout();
            // 
            // lblDBConnUsername
            // 
            this.lblDBConnUsername.AutoSize = true;
            this.lblDBConnUsername.Location = new System.Drawing.Point(12, 27);
            this.lblDBConnUsername.Name = "lblDBConnUsername";
            this.lblDBConnUsername.Size = new System.Drawing.Size(94, 13);
            this.lblDBConnUsername.TabIndex = 8;
            this.lblDBConnUsername.Text = "PVS Administrator:";
            // 
            // tbPVSConnAdmin
            // 
            this.tbPVSConnAdmin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbPVSConnAdmin.ForeColor = System.Drawing.Color.Black;
            this.tbPVSConnAdmin.Location = new System.Drawing.Point(112, 27);
            this.tbPVSConnAdmin.Name = "tbPVSConnAdmin";
            this.tbPVSConnAdmin.Size = new System.Drawing.Size(171, 20);
            this.tbPVSConnAdmin.TabIndex = 9;
            // 
            // tbPVSConnPassword
            // 
            this.tbPVSConnPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbPVSConnPassword.ForeColor = System.Drawing.Color.Black;
            this.tbPVSConnPassword.Location = new System.Drawing.Point(113, 50);
            this.tbPVSConnPassword.Name = "tbPVSConnPassword";
            this.tbPVSConnPassword.PasswordChar = '*';
            this.tbPVSConnPassword.Size = new System.Drawing.Size(171, 20);
            this.tbPVSConnPassword.TabIndex = 10;
            // 
            // lblDBConnPassword
            // 
            this.lblDBConnPassword.AutoSize = true;
            this.lblDBConnPassword.Location = new System.Drawing.Point(50, 53);
            this.lblDBConnPassword.Name = "lblDBConnPassword";
            this.lblDBConnPassword.Size = new System.Drawing.Size(56, 13);
            this.lblDBConnPassword.TabIndex = 11;
            this.lblDBConnPassword.Text = "Password:";
            // 
            // btnPVSConn
            // 
            this.btnPVSConn.Location = new System.Drawing.Point(113, 104);
            this.btnPVSConn.Name = "btnPVSConn";
            this.btnPVSConn.Size = new System.Drawing.Size(75, 23);
            this.btnPVSConn.TabIndex = 12;
            this.btnPVSConn.Text = "Connect";
            this.btnPVSConn.Click += new System.EventHandler(this.btnPVSConn_Click);
            // 
            // btnDBConnCancel
            // 
            this.btnDBConnCancel.Location = new System.Drawing.Point(208, 104);
            this.btnDBConnCancel.Name = "btnDBConnCancel";
            this.btnDBConnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnDBConnCancel.TabIndex = 13;
            this.btnDBConnCancel.Text = "Cancel";
            this.btnDBConnCancel.UseVisualStyleBackColor = true;
            this.btnDBConnCancel.Click += new System.EventHandler(this.btnDBConnCancel_Click);
            // 
            // tbPVSConnAdDomain
            // 
            this.tbPVSConnAdDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbPVSConnAdDomain.ForeColor = System.Drawing.Color.Black;
            this.tbPVSConnAdDomain.Location = new System.Drawing.Point(112, 76);
            this.tbPVSConnAdDomain.Name = "tbPVSConnAdDomain";
            this.tbPVSConnAdDomain.Size = new System.Drawing.Size(171, 20);
            this.tbPVSConnAdDomain.TabIndex = 11;
            // 
            // lblPVSConnAdDomain
            // 
            this.lblPVSConnAdDomain.AutoSize = true;
            this.lblPVSConnAdDomain.Location = new System.Drawing.Point(42, 79);
            this.lblPVSConnAdDomain.Name = "lblPVSConnAdDomain";
            this.lblPVSConnAdDomain.Size = new System.Drawing.Size(64, 13);
            this.lblPVSConnAdDomain.TabIndex = 16;
            this.lblPVSConnAdDomain.Text = "AD Domain:";
            // 
            // lblPVSConnInstructions
            // 
            this.lblPVSConnInstructions.AutoSize = true;
            this.lblPVSConnInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPVSConnInstructions.Location = new System.Drawing.Point(12, 5);
            this.lblPVSConnInstructions.Name = "lblPVSConnInstructions";
            this.lblPVSConnInstructions.Size = new System.Drawing.Size(232, 13);
            this.lblPVSConnInstructions.TabIndex = 17;
            this.lblPVSConnInstructions.Text = "Please enter your PVS administrator credentials.";
            // 
            // pbPVSConnActivityIndicator
            // 
            this.pbPVSConnActivityIndicator.Image = ((System.Drawing.Image)(resources.GetObject("pbPVSConnActivityIndicator.Image")));
            this.pbPVSConnActivityIndicator.Location = new System.Drawing.Point(263, 2);
            this.pbPVSConnActivityIndicator.Name = "pbPVSConnActivityIndicator";
            this.pbPVSConnActivityIndicator.Size = new System.Drawing.Size(21, 16);
            this.pbPVSConnActivityIndicator.TabIndex = 18;
            this.pbPVSConnActivityIndicator.TabStop = false;
            // 
            // bgwPVSConnect
            // 
            this.bgwPVSConnect.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwPVSConnect_DoWork);
            this.bgwPVSConnect.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwPVSConnect_RunWorkerCompleted);
            // 
            // lblPVSConnStatus
            // 
            this.lblPVSConnStatus.AutoSize = true;
            this.lblPVSConnStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPVSConnStatus.Location = new System.Drawing.Point(48, 50);
            this.lblPVSConnStatus.Name = "lblPVSConnStatus";
            this.lblPVSConnStatus.Size = new System.Drawing.Size(212, 29);
            this.lblPVSConnStatus.TabIndex = 19;
            this.lblPVSConnStatus.Text = "Collecting Data...";
            // 
            // bgwCSVCleanUp
            // 
            this.bgwCSVCleanUp.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCSVCleanUp_DoWork);
            this.bgwCSVCleanUp.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCSVCleanUp_RunWorkerCompleted);
            // 
            // frmSOAPConn
            // 
            this.AcceptButton = this.btnPVSConn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(296, 139);
            this.Controls.Add(this.lblPVSConnStatus);
            this.Controls.Add(this.pbPVSConnActivityIndicator);
            this.Controls.Add(this.lblPVSConnInstructions);
            this.Controls.Add(this.lblPVSConnAdDomain);
            this.Controls.Add(this.tbPVSConnAdDomain);
            this.Controls.Add(this.btnDBConnCancel);
            this.Controls.Add(this.btnPVSConn);
            this.Controls.Add(this.lblDBConnPassword);
            this.Controls.Add(this.tbPVSConnPassword);
            this.Controls.Add(this.tbPVSConnAdmin);
            this.Controls.Add(this.lblDBConnUsername);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSOAPConn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PVS Connection";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSOAPConn_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pbPVSConnActivityIndicator)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblDBConnUsername;
        private System.Windows.Forms.TextBox tbPVSConnAdmin;
        private System.Windows.Forms.TextBox tbPVSConnPassword;
        private System.Windows.Forms.Label lblDBConnPassword;
        private System.Windows.Forms.Button btnPVSConn;
        private System.Windows.Forms.Button btnDBConnCancel;
        private System.Windows.Forms.TextBox tbPVSConnAdDomain;
        private System.Windows.Forms.Label lblPVSConnAdDomain;
        private System.Windows.Forms.Label lblPVSConnInstructions;
        private System.Windows.Forms.PictureBox pbPVSConnActivityIndicator;
        private System.ComponentModel.BackgroundWorker bgwPVSConnect;
        private System.ComponentModel.BackgroundWorker bgwPVSDataCollect;
        private System.Windows.Forms.Label lblPVSConnStatus;
        private System.ComponentModel.BackgroundWorker bgwCSVCleanUp;
    }
}
