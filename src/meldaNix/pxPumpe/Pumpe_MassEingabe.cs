/*
 * Modal dialog with one numeric field per pump dimension. Pressing OK copies every field into
 * Daten as a double keyed by the dimension name, while Cancel leaves Daten as it was.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace meldaNix.pxPumpe
{
    /// <summary>Pumpenmaße eingeben; bei OK stehen sie als double unter ihrem Namen in Daten.</summary>
    public class Pumpe_MassEingabe : Form
    {
        static readonly string[] _Namen = { "b1", "b2", "b3", "l1", "l2", "l3", "DN1", "DN2", "h1", "h2", "m1", "m2", "i", "f", "a" };
        readonly NumericUpDown[] _Felder = new NumericUpDown[_Namen.Length];

        public Hashtable Daten = new Hashtable();

        public Pumpe_MassEingabe()
        {
            Text = "pipeXPRESS - Pumpenmaße";
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Six columns hold three label/field pairs per row, so the 15 dimensions fill rows 0
            // to 4 and the buttons go into row 5 across all columns.
            TableLayoutPanel _tbl = new TableLayoutPanel { ColumnCount = 6, AutoSize = true, Padding = new Padding(8) };
            for (int _i = 0; _i < _Namen.Length; _i++)
            {
                // Minimum stays at the NumericUpDown default of 0, so values range from 0 to
                // 100000 with one decimal place.
                _Felder[_i] = new NumericUpDown { Maximum = 100000, DecimalPlaces = 1, Width = 80 };
                _tbl.Controls.Add(new Label { Text = _Namen[_i] + ":", AutoSize = true, Anchor = AnchorStyles.Right });
                _tbl.Controls.Add(_Felder[_i]);
            }
            Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK }, _cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel _buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            _buttons.Controls.Add(_ok); _buttons.Controls.Add(_cancel);
            _tbl.Controls.Add(_buttons, 0, 5);
            _tbl.SetColumnSpan(_buttons, _tbl.ColumnCount);
            Controls.Add(_tbl);
            AcceptButton = _ok; CancelButton = _cancel;
            _ok.Click += (sender, e) =>
            {
                // Runs before ShowDialog returns with OK; each decimal field value is converted to
                // double.
                Daten.Clear();
                for (int _i = 0; _i < _Namen.Length; _i++)
                    Daten[_Namen[_i]] = (double)_Felder[_i].Value;
            };
        }
    }
}
