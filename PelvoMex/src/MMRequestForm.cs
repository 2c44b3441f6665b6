/*
 * Shows one list row per MMRequestProcess, tinting each row by the process status, and clears the
 * Rsd's reference to this form when the form closes. AddItem appends a row, and UpdateItem
 * replaces the row at the process's Index, so rows must be added in Index order starting from zero
 * for updates to reach the right row.
 */
using System;
using System.Windows.Forms;

namespace PelvoMex {
    public partial class MMRequestForm : Form {
        private Rsd mRsd;

        public MMRequestForm(Rsd rsd) {
            InitializeComponent();
            this.mRsd = rsd;
        }

        public void AddItem(MMRequestProcess process) {
            this.mProcessListView.Items.Add(GetListViewItem(process));
            this.Refresh();
        }

        public void UpdateItem(MMRequestProcess process) {
            // An Index at or beyond the row count is ignored rather than throwing, so an update
            // that arrives before its AddItem is dropped.
            if (process.Index < this.mProcessListView.Items.Count) {
                this.mProcessListView.Items[process.Index] = GetListViewItem(process);
                this.Refresh();
            }
        }

        private ListViewItem GetListViewItem(MMRequestProcess process) {
            // The displayed index is one-based and padded to five digits, so Index 6 shows as
            // "00007".
            ListViewItem lvItem = new ListViewItem((process.Index + 1).ToString("00000"));
            // Statuses other than these three keep the default background.
            if (process.Status == ProcessStatus.Retrying) {
                lvItem.BackColor = System.Drawing.Color.LightYellow;
            } else if (process.Status == ProcessStatus.Downloaded) {
                lvItem.BackColor = System.Drawing.Color.LightGreen;
            } else if (process.Status == ProcessStatus.Failed) {
                lvItem.BackColor = System.Drawing.Color.LightPink;
            }
            lvItem.SubItems.Add(process.SerialNumber);
            lvItem.SubItems.Add(process.DeviceId.ToString("00000"));
            lvItem.SubItems.Add(process.Status.ToString());
            lvItem.SubItems.Add(process.Start);
            lvItem.SubItems.Add(process.End);
            lvItem.SubItems.Add(process.ErrorMessage);
            return lvItem;
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e) {
            // The reference is cleared while holding a lock on the Rsd object itself.
            lock (this.mRsd) {
                this.mRsd.MmRequestProcessesForm = null;
            }
        }

        private void OnCloseButtonClick(object sender, EventArgs e) {
            this.Close();
        }
    }
}
