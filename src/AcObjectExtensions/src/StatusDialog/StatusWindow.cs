using System.Windows.Forms;

namespace AcObjectExtensions.StatusDialog
{
    /// <summary>Statusfenster: Liste der Arbeitsschritte mit ihrem Stand und ein Fortschrittsbalken.</summary>
    public class StatusWindow : Form
    {
        public ListView Liste { get; private set; }
        public ProgressBar Fortschritt { get; private set; }

        public StatusWindow(string _title)
        {
            Text = _title;
            Width = 500;
            Height = 400;
            Liste = new ListView { Dock = DockStyle.Fill, View = View.Details };
            Liste.Columns.Add("Datei", 360);
            Liste.Columns.Add("Status", 100);
            Fortschritt = new ProgressBar { Dock = DockStyle.Bottom };
            Controls.Add(Liste);
            Controls.Add(Fortschritt);
        }
    }
}
