/*
 * A dialog for picking a folder and choosing DWG drawings in it. Any change to the path text,
 * whether typed or set by the browse button, re-reads the folder into the checked list. DwgFiles
 * joins each checked name with the current path. OK and Abbrechen set the DialogResult when the
 * form is shown as a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace frmsExtensions
{
    /// <summary>Verzeichnis wählen und die Zeichnungen darin zum Bearbeiten auswählen.</summary>
    public class DirectorySelector : Form
    {
        readonly TextBox _Pfad = new TextBox { Dock = DockStyle.Fill };
        readonly CheckedListBox _Dateien = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };

        public string SelectedPath { get { return _Pfad.Text; } }
        /// <summary>
        /// Built from the checked names and the current text, so it follows a path that was edited
        /// after checking.
        /// </summary>
        public List<string> DwgFiles { get { return _Dateien.CheckedItems.Cast<string>().Select(_f => Path.Combine(SelectedPath, _f)).ToList(); } }

        public DirectorySelector() : this("Verzeichnis wählen", "Zeichnungen:") { }

        public DirectorySelector(string _title, string _label)
        {
            Text = _title;
            Width = 520; Height = 420;
            StartPosition = FormStartPosition.CenterScreen;
            Button _browse = new Button { Text = "...", Dock = DockStyle.Right, Width = 32 };
            _browse.Click += (sender, e) =>
            {
                // The folder browser starts at the current path.
                using (FolderBrowserDialog _fbd = new FolderBrowserDialog { SelectedPath = SelectedPath })
                    if (_fbd.ShowDialog(this) == DialogResult.OK) _Pfad.Text = _fbd.SelectedPath;
            };
            _Pfad.TextChanged += (sender, e) => Einlesen();
            Panel _oben = new Panel { Dock = DockStyle.Top, Height = 26 };
            _oben.Controls.Add(_Pfad); _oben.Controls.Add(_browse);

            Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK }, _cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow, Abbrechen is added first and ends up rightmost.
            _buttons.Controls.Add(_cancel); _buttons.Controls.Add(_ok);

            // The filling list is added first, so it takes the space left by the docked top and
            // bottom controls.
            Controls.Add(_Dateien);
            Controls.Add(new Label { Text = _label, Dock = DockStyle.Top, Height = 22, TextAlign = System.Drawing.ContentAlignment.BottomLeft });
            Controls.Add(_oben);
            Controls.Add(_buttons);
            AcceptButton = _ok; CancelButton = _cancel;
        }

        //Zeichnungen des gewählten Verzeichnisses auflisten, alle vorausgewählt
        void Einlesen()
        {
            _Dateien.Items.Clear();
            // A path that does not exist leaves the list empty.
            if (!Directory.Exists(SelectedPath)) return;
            // The extension is compared in lower case, so .DWG also matches. Files are sorted by
            // full path and all are checked by default.
            foreach (string _f in Directory.GetFiles(SelectedPath).Where(_f => Path.GetExtension(_f).ToLower() == ".dwg").OrderBy(_f => _f))
                _Dateien.Items.Add(Path.GetFileName(_f), true);
        }
    }
}
