/*
 * Modal dialog that fills five text boxes from the application settings. Clicking OK writes their
 * text back and saves the settings; Cancel leaves the settings untouched. The layout is a
 * two-column TableLayoutPanel: Zeile adds a label and its text box, which fill each row from left
 * to right. The buttons go in the second column of the row after the fields, and the form sizes
 * itself to the table.
 */
using System;
using System.Windows.Forms;
using meldaNix.Properties;

namespace meldaNix.pxGAEB.GAEB_StlWriter
{
    /// <summary>Projektdaten für den GAEB-Export abfragen; OK speichert sie in den Einstellungen.</summary>
    public class ProjektDatenAbfrage : Form
    {
        readonly TextBox _Auftraggeber = new TextBox(), _ProjektName = new TextBox(), _ProjektNummer = new TextBox(), _LVName = new TextBox(), _LVNummer = new TextBox();

        public ProjektDatenAbfrage()
        {
            Settings _s = Settings.Default;
            Text = "pipeXPRESS - GAEB Projektdaten";
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanel _tbl = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            Zeile(_tbl, "Auftraggeber:", _Auftraggeber, _s.Auftraggeber);
            Zeile(_tbl, "Projektname:", _ProjektName, _s.ProjektName);
            Zeile(_tbl, "Projektnummer:", _ProjektNummer, _s.ProjektNummer);
            Zeile(_tbl, "LV-Name:", _LVName, _s.LVName);
            Zeile(_tbl, "LV-Nummer:", _LVNummer, _s.LVNummer);

            Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK }, _cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel _buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            _buttons.Controls.Add(_ok); _buttons.Controls.Add(_cancel);
            // Row index 5 is the sixth row, directly under the five field rows. Column 1 puts the
            // buttons under the text boxes.
            _tbl.Controls.Add(_buttons, 1, 5);
            Controls.Add(_tbl);
            // Enter and Escape act through these buttons, so Enter also runs the saving Click
            // handler.
            AcceptButton = _ok; CancelButton = _cancel;
            // The save happens in the Click handler, and ShowDialog returns only after that
            // handler has run. A caller that gets OK therefore reads values that are already
            // saved.
            _ok.Click += (sender, e) =>
            {
                _s.Auftraggeber = _Auftraggeber.Text;
                _s.ProjektName = _ProjektName.Text;
                _s.ProjektNummer = _ProjektNummer.Text;
                _s.LVName = _LVName.Text;
                _s.LVNummer = _LVNummer.Text;
                _s.Save();
            };
        }

        static void Zeile(TableLayoutPanel _tbl, string _label, TextBox _tb, string _wert)
        {
            // Each stored value becomes the box's starting text, so the previous entries are
            // offered again.
            _tb.Text = _wert; _tb.Width = 280;
            _tbl.Controls.Add(new Label { Text = _label, AutoSize = true, Anchor = AnchorStyles.Left });
            _tbl.Controls.Add(_tb);
        }
    }
}
