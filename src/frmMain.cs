using System;
using System.Windows.Forms;

namespace MiracleServiceNotification
{
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
            this.Text = Properties.Settings.Default.Title;
            timerEventNotification.Interval = Properties.Settings.Default.EventNotificationInterval;
            timerUnassignedTasks.Interval = Properties.Settings.Default.UnassignedTasksInterval;
            timerEmailStatus.Interval = db.getEmailStatusInterval();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            RunDailyJobs();
            if (db.IsUserMeterCenterActive()) db.RunInitialCheckWebService();
            timerEventNotification.Start();
            timerUnassignedTasks.Start();
            timerEmailStatus.Start();
            timerDaily.Start();
        }

        private void RunDailyJobs()
        {
            db.ContractExpiry();
            db.PMDue();
            db.PartBelowMinimum();
        }

        private void timerEventNotification_Tick(object sender, EventArgs e)
        {
            // queue first, then send
            db.TaskSLA();
            db.TaskOverDue();
            db.EmailManager();
            db.CheckEventNotifications();
            if (db.IsUserMeterCenterActive()) db.CheckNewMeterReadingWebService();
        }

        private void timerUnassignedTasks_Tick(object sender, EventArgs e)
        {
            db.TaskUnassigned();
        }

        private void timerEmailStatus_Tick(object sender, EventArgs e)
        {
            db.GetLatestEmailStatus();
            db.GetOptInSMSStatus();
        }

        private void timerDaily_Tick(object sender, EventArgs e)
        {
            RunDailyJobs();
        }

        private void btnSendLogs_Click(object sender, EventArgs e)
        {
            try
            {
                db.SendEmailSupportLog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text);
            }
        }
    }
}
