/*
 * A dialog for editing the mapping of line numbers to layer name, colour index and description.
 * Existing entries are read from the drawing under a fixed key and shown sorted by number, and the
 * layer column suggests the drawing's layer names while typing. OK validates every row and only
 * then writes the full list back under the same key and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using meldaNix.pxLayer;

namespace meldaNix.LayerHandling.UI
{
    /// <summary>Zuordnung Leitungsnummer - Layername - Farbe - Beschreibung bearbeiten; OK schreibt sie in die Zeichnung.</summary>
    public class pxLayerNamenZuordnung : Form
    {
        /// <summary>
        /// The line-layer palette reads the same key, so both show the same list.
        /// </summary>
        const string _DictKey = "PXLEITUNGLAYERS";
        readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true };
        readonly AutoCompleteStringCollection _LayerNamen = new AutoCompleteStringCollection();

        public pxLayerNamenZuordnung(Dictionary<string, ObjectId> _layers, string _pipeVersion)
        {
            Text = "pipeXPRESS - Leitungslayer (" + _pipeVersion + ")";
            Width = 640; Height = 420;
            StartPosition = FormStartPosition.CenterScreen;
            _LayerNamen.AddRange(_layers.Keys.ToArray());

            _grid.Columns.Add("Nummer", "Nummer");
            _grid.Columns.Add("Layer", "Layername");
            _grid.Columns.Add("Farbe", "Farbe");
            _grid.Columns.Add("Beschreibung", "Beschreibung");
            _grid.Columns[0].Width = 60; _grid.Columns[2].Width = 50;
            _grid.Columns[1].Width = 200; _grid.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _grid.EditingControlShowing += _grid_EditingControlShowing;

            // Stored colours are ARGB values; the grid shows and edits them as colour indexes.
            foreach (clLeitungLayer _ll in clLayerManagement.GetLayerSettingsFromDrawing(_DictKey).OrderBy(_l => _l.PXLeitungNummer))
                _grid.Rows.Add(_ll.PXLeitungNummer, _ll.LayerName, meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(_ll.Color), _ll.LayerDescription);

            // OK has no DialogResult of its own, so the form stays open when validation fails.
            Button _ok = new Button { Text = "OK" }, _cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            _ok.Click += _ok_Click;
            FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            _buttons.Controls.Add(_cancel); _buttons.Controls.Add(_ok);
            Controls.Add(_grid); Controls.Add(_buttons);
            AcceptButton = _ok; CancelButton = _cancel;
        }

        //Layername: Layer der Zeichnung zur Auswahl, neuer Name erlaubt
        void _grid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            TextBox _tb = e.Control as TextBox;
            if (_tb == null) return;
            bool _isLayer = _grid.CurrentCell.ColumnIndex == 1;
            _tb.AutoCompleteCustomSource = _LayerNamen;
            // The grid may reuse one text box for all text columns, so autocomplete is switched on
            // or off on every edit.
            _tb.AutoCompleteSource = _isLayer ? AutoCompleteSource.CustomSource : AutoCompleteSource.None;
            _tb.AutoCompleteMode = _isLayer ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.None;
        }

        void _ok_Click(object sender, EventArgs e)
        {
            List<clLeitungLayer> _LeitungLayers = new List<clLeitungLayer>();
            foreach (DataGridViewRow _row in _grid.Rows)
            {
                // Skips the empty placeholder row used for adding entries.
                if (_row.IsNewRow) continue;
                string _name = Convert.ToString(_row.Cells[1].Value).Trim();
                int _nr, _farbe;
                // A row needs a number above 0, a colour from 1 to 255 and a non-blank name; e.g.
                // colour 0 or number "x" stops here with a message naming the row, and nothing is
                // saved.
                if (!int.TryParse(Convert.ToString(_row.Cells[0].Value), out _nr) || _nr <= 0
                    || !int.TryParse(Convert.ToString(_row.Cells[2].Value), out _farbe) || _farbe < 1 || _farbe > 255 || _name == "")
                {
                    MessageBox.Show("Zeile " + (_row.Index + 1) + ": Nummer (> 0), Layername und Farbe (1-255) angeben.", Text);
                    return;
                }
                // Duplicates are checked against rows accepted so far, so the later row of a pair
                // is the one reported.
                if (_LeitungLayers.Any(_l => _l.PXLeitungNummer == _nr))
                {
                    MessageBox.Show("Leitungsnummer " + _nr + " ist doppelt vergeben.", Text);
                    return;
                }
                _LeitungLayers.Add(new clLeitungLayer(_nr, _name, _farbe, Convert.ToString(_row.Cells[3].Value)));
            }
            clLayerManagement.SetLayerSettingsToDrawing(_LeitungLayers, _DictKey);
            DialogResult = DialogResult.OK;
        }
    }
}
