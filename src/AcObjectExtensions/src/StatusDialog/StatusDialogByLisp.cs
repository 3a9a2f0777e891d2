namespace AcObjectExtensions
{
    /// <summary>Basis für Stapelwerkzeuge: zeigt ein Statusfenster mit der Liste der Arbeitsschritte und ihrem Fortschritt.</summary>
    public class StatusDialogByLisp : acMain.acMain
    {
        protected static void SD_Initialize(string _title, string _beschreibung, string _listTitel)
        {
            SD_Close(true);
            _StatusDialog = new StatusDialog.StatusWindow(_title);
            _StatusDialog.Beschreibung.Text = _beschreibung;
            _StatusDialog.Liste.Columns[0].Text = _listTitel;
            _StatusDialog.Show();
            System.Windows.Forms.Application.DoEvents();
        }

        protected static void SD_AddItem(string _item) { _StatusDialog?.AddItem(_item); }

        protected static void SD_PerformStep(bool _error) { _StatusDialog?.PerformStep(_error); }

        /// <summary>true: Fenster schließen; false: offen lassen, damit der Benutzer das Ergebnis liest.</summary>
        protected static void SD_Close(bool _schliessen)
        {
            if (_StatusDialog == null) return;
            _StatusDialog.Beschreibung.Text += " - fertig";
            if (!_schliessen) return;
            _StatusDialog.Close();
            _StatusDialog.Dispose();
            _StatusDialog = null;
        }
    }
}
