namespace MiracleServiceNotification
{
    partial class frmMain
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
            this.components = new System.ComponentModel.Container();
            this.timerEventNotification = new System.Windows.Forms.Timer(this.components);
            this.timerUnassignedTasks = new System.Windows.Forms.Timer(this.components);
            this.timerEmailStatus = new System.Windows.Forms.Timer(this.components);
            this.timerDaily = new System.Windows.Forms.Timer(this.components);
            this.btnSendLogs = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // timerEventNotification
            // 
            this.timerEventNotification.Tick += new System.EventHandler(this.timerEventNotification_Tick);
            // 
            // timerUnassignedTasks
            // 
            this.timerUnassignedTasks.Tick += new System.EventHandler(this.timerUnassignedTasks_Tick);
            // 
            // timerEmailStatus
            // 
            this.timerEmailStatus.Tick += new System.EventHandler(this.timerEmailStatus_Tick);
            // 
            // timerDaily
            // 
            this.timerDaily.Interval = 86400000;
            this.timerDaily.Tick += new System.EventHandler(this.timerDaily_Tick);
            // 
            // btnSendLogs
            // 
            this.btnSendLogs.Location = new System.Drawing.Point(12, 12);
            this.btnSendLogs.Name = "btnSendLogs";
            this.btnSendLogs.Size = new System.Drawing.Size(180, 30);
            this.btnSendLogs.TabIndex = 0;
            this.btnSendLogs.Text = "Send logs to support";
            this.btnSendLogs.UseVisualStyleBackColor = true;
            this.btnSendLogs.Click += new System.EventHandler(this.btnSendLogs_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 120);
            this.Controls.Add(this.btnSendLogs);
            this.Name = "frmMain";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer timerEventNotification;
        private System.Windows.Forms.Timer timerUnassignedTasks;
        private System.Windows.Forms.Timer timerEmailStatus;
        private System.Windows.Forms.Timer timerDaily;
        private System.Windows.Forms.Button btnSendLogs;
    }
}
