/*
 * Runs the notification jobs from Windows Forms timers, which tick on the UI thread. The
 * constructor sets the timer intervals from settings and the database. Load runs the daily jobs
 * and, when meter center is active, the initial meter check once, then starts all four timers. The
 * daily timer repeats the daily jobs every 86400000 ms, which is 24 hours.
 */
using System;
using System.Threading;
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
            if (db.IsUserMeterCenterActive()) WithoutUiContext(db.RunInitialCheckWebService);
            // The timers start only after the startup jobs return.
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
            WithoutUiContext(db.EmailManager);
            db.CheckEventNotifications();
            if (db.IsUserMeterCenterActive()) WithoutUiContext(db.CheckNewMeterReadingWebService);
        }

        /// <summary>
        /// Runs a job that calls the meter-reading service without the window's
        /// SynchronizationContext: Mono's HttpWebRequest posts its continuations to the caller's
        /// context, and a WCF call made on the UI thread blocks that thread, so the call would
        /// wait for its send timeout.
        /// </summary>
        private static void WithoutUiContext(Action job)
        {
            // The form's context is saved and restored in finally, so later UI code and ticks run
            // under it again even when the job throws.
            SynchronizationContext ui = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                job();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(ui);
            }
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
            // A failed send shows its message and the form keeps running; the timer handlers have
            // no such catch.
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
