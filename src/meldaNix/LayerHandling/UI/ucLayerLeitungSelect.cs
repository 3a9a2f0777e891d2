/*
 * A palette listing the drawing's line layers sorted by number; clicking an entry makes its layer
 * current in the working database. The list only changes when Refresh runs, which also happens
 * once at construction.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using meldaNix.pxLayer;

namespace meldaNix.LayerHandling.UI
{
    /// <summary>Palette: Leitungslayer der Zeichnung; ein Klick setzt den Layer aktuell, dazu die Schaltfläche für die Legende.</summary>
    public class ucLayerLeitungSelect : UserControl
    {
        public Button cmd_LayerLeitungLegende = new Button { Text = "Legende einfügen", Dock = DockStyle.Bottom };
        readonly ListBox _lst = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public ucLayerLeitungSelect(string _pipeVersion)
        {
            Width = 250; Height = 300;
            _lst.Click += _lst_Click;
            Controls.Add(_lst);
            Controls.Add(cmd_LayerLeitungLegende);
            Refresh();
        }

        //Leitungslayer der aktiven Zeichnung neu einlesen
        public override void Refresh()
        {
            _lst.Items.Clear();
            // With no working database the list stays empty.
            if (HostApplicationServices.WorkingDatabase != null)
                foreach (clLeitungLayer _ll in clLayerManagement.GetLayerSettingsFromDrawing("PXLEITUNGLAYERS").OrderBy(_l => _l.PXLeitungNummer))
                    _lst.Items.Add(new Eintrag { Layer = _ll });
            base.Refresh();
        }

        void _lst_Click(object sender, EventArgs e)
        {
            Eintrag _sel = _lst.SelectedItem as Eintrag;
            if (_sel != null && HostApplicationServices.WorkingDatabase != null)
                using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
                    _sel.Layer.SetToCurrentLayer(HostApplicationServices.WorkingDatabase);
        }

        class Eintrag
        {
            public clLeitungLayer Layer;
            /// <summary>
            /// E.g. number 4, layer "W" and description "Water" show as "4  W (Water)"; an empty
            /// description adds nothing.
            /// </summary>
            public override string ToString() => Layer.PXLeitungNummer + "  " + Layer.LayerName + (Layer.LayerDescription != "" ? " (" + Layer.LayerDescription + ")" : "");
        }
    }
}
