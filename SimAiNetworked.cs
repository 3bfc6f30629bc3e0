/*
 * Settings window for running LLTX on another computer. It is bound directly to Definitions, and
 * every edit is written straight to the profile with no separate apply step. The constructor loads
 * the three stored values, then calls the checkbox handler so that the remote path box is enabled
 * only in networked mode.
 */
using System;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class SimAiNetworked : Form
    {
        private Definitions profile = Definitions.Instance;

        public SimAiNetworked()
        {
            InitializeComponent();
            tbRemotePath.Text = profile.LltxRemotePath;
            tbKMLPath.Text = profile.LltxLocalPath;
            cbLltxSeparate.Checked = profile.LltxIsNetworked;
            cbLltxSeparate_CheckedChanged(null, null);
        }

        private void bChangeKml_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                tbKMLPath.Text = folderBrowserDialog1.SelectedPath;
                // The local path changes only when the user confirms the folder dialog with OK;
                // cancelling keeps the old path.
                profile.LltxLocalPath = tbKMLPath.Text;
            }
        }

        private void tbRemotePath_TextChanged(object sender, EventArgs e)
        {
            // This runs on every text change, including when the constructor sets the box, so the
            // profile always matches the box.
            profile.LltxRemotePath = tbRemotePath.Text;
        }

        private void cbLltxSeparate_CheckedChanged(object sender, EventArgs e)
        {
            profile.LltxIsNetworked = cbLltxSeparate.Checked;
            if (profile.LltxIsNetworked)
            {
                tbRemotePath.Enabled = true;
            }
            else
            {
                tbRemotePath.Enabled = false;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
