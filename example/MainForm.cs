using System;
using System.Windows.Forms;
using LorsaRix.Update;

namespace Example
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void updatesButton_Click(object sender, EventArgs e)
        {
            new UpdateUI().Show(this);
        }
    }
}
