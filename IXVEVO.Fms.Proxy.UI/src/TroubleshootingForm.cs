namespace IXVEVO.Fms.Proxy.UI
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The connector troubleshooting window: each diagnosis group is listed as it arrives (item, state, error), and
    /// the window tells when the diagnosis is finished.
    /// </summary>
    public class TroubleshootingForm : Form
    {
        private readonly ListView resultsListView = new ListView();
        private readonly Label stateLabel = new Label();
        private readonly Button closeButton = new Button();

        public TroubleshootingForm()
        {
            // Also used as a window title, so it should stay short.
            this.Text = Properties.Resources.TroubleshootConnector;
            this.ClientSize = new Size(560, 320);
            this.stateLabel.Text = Properties.Resources.TroubleshootingRunning;
            this.stateLabel.SetBounds(12, 12, 536, 20);
            this.resultsListView.View = View.Details;
            this.resultsListView.FullRowSelect = true;
            this.resultsListView.Columns.Add(Properties.Resources.TroubleshootingItem, 180);
            this.resultsListView.Columns.Add(Properties.Resources.TroubleshootingState, 120);
            this.resultsListView.Columns.Add(Properties.Resources.TroubleshootingError, 230);
            this.resultsListView.SetBounds(12, 36, 536, 236);
            this.closeButton.Text = Properties.Resources.Close;
            // Stays disabled until DiagnosticsFinished runs, so this button cannot close the
            // window while diagnosis is still going.
            this.closeButton.Enabled = false;
            this.closeButton.SetBounds(473, 282, 75, 26);
            this.closeButton.Click += (sender, e) => this.Close();
            this.Controls.AddRange(new Control[] { this.stateLabel, this.resultsListView, this.closeButton });
        }

        /// <summary>
        /// Appends one row per result and keeps rows from earlier calls, so groups pile up in
        /// arrival order. An empty list adds no rows.
        /// </summary>
        public void UpdateDiagnosisResults(List<ConnectionDiagnosisResult> results)
        {
            foreach (var result in results)
            {
                // The cell order has to match the columns added in the constructor: item, state,
                // error.
                this.resultsListView.Items.Add(new ListViewItem(new[] { result.Item.ToString(), result.State.ToString(), result.Error.ToString() }));
            }

            this.resultsListView.Refresh();
        }

        public void DiagnosticsFinished()
        {
            this.stateLabel.Text = Properties.Resources.TroubleshootingFinished;
            this.closeButton.Enabled = true;
        }
    }
}
