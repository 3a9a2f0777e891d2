/*
 * A progress form for batch runs. AddItem appends a waiting row and raises the progress maximum;
 * PerformStep marks the next row OK or Fehler. The progress bar's Value doubles as the index of
 * the next unfinished row, so steps are applied in the order the items were added.
 */
using System.Windows.Forms;

namespace AcObjectExtensions.StatusDialog
{
    /// <summary>Statusfenster: Liste der Arbeitsschritte mit ihrem Stand und ein Fortschrittsbalken.</summary>
    public class StatusWindow : Form
    {
        public ListView Liste { get; private set; }
        public ProgressBar Fortschritt { get; private set; }
        public Label Beschreibung { get; private set; }

        public StatusWindow(string _title)
        {
            Text = _title;
            Width = 500;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;
            Liste = new ListView { Dock = DockStyle.Fill, View = View.Details };
            Liste.Columns.Add("Datei", 360);
            Liste.Columns.Add("Status", 100);
            Fortschritt = new ProgressBar { Dock = DockStyle.Bottom };
            Beschreibung = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // The filling list is added first, so it is docked last and takes the space left by
            // the label and the progress bar.
            Controls.Add(Liste);
            Controls.Add(Beschreibung);
            Controls.Add(Fortschritt);
        }

        /// <summary>Arbeitsschritt anhängen (Stand: wartet).</summary>
        public void AddItem(string _item)
        {
            Liste.Items.Add(new ListViewItem(new[] { _item, "wartet" }));
            Fortschritt.Maximum = Liste.Items.Count;
            // DoEvents repaints the form while the caller keeps the UI thread busy.
            Application.DoEvents();
        }

        /// <summary>Nächsten Arbeitsschritt als erledigt oder fehlerhaft markieren und den Balken weiterschieben.</summary>
        public void PerformStep(bool _error)
        {
            int _i = Fortschritt.Value;
            // Steps beyond the last row are ignored.
            if (_i >= Liste.Items.Count) return;
            Liste.Items[_i].SubItems[1].Text = _error ? "Fehler" : "OK";
            Liste.Items[_i].EnsureVisible();
            Fortschritt.Value = _i + 1;
            Application.DoEvents();
        }
    }
}
