using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorsaRix.Update
{
    public partial class UpdateUI : Form
    {
        public UpdateUI()
        {
            InitializeComponent();
        }

        private void UpdateUI_Load(object sender, EventArgs e)
        {
            // A check that the background timer started is shown as it runs.
            if (IUpdate.myProgress.initialized)
            {
                label1.Text = IUpdate.myProgress.progText;
                LiveUpdateBtn.Enabled = false;
                StopBtn.Visible = true;
                loading1.Visible = IUpdate.myProgress.downloading;
                loading1.TickStart = IUpdate.myProgress.downloading;
            }
        }

        private void LiveUpdateBtn_Click(object sender, EventArgs e)
        {
            LiveUpdateBtn.Enabled = false;
            StopBtn.Visible = true;
            updateWorker.RunWorkerAsync();
        }

        private void StopBtn_Click(object sender, EventArgs e)
        {
            IUpdate.myProgress.initialized = false;
            label1.Text = "";
            RestoreScreen();
        }

        private void updateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            IUpdate.updateFromFB();
        }

        private void updateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RestoreScreen();
        }

        private void RestoreScreen()
        {
            // A check that Live Update started runs on after Stop until its next test; its worker restores the screen when it ends.
            LiveUpdateBtn.Enabled = !updateWorker.IsBusy;
            StopBtn.Visible = false;
            loading1.TickStart = false;
            loading1.Visible = false;
        }
    }
}
