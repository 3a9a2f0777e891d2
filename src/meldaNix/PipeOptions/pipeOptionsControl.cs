/*
 * Builds an options-page control: a PropertyGrid that edits a PX_RegistryRead for the given pipe
 * version, with a label naming that version above it.
 */
using System.Windows.Forms;
using meldaNix.pxRegistry;

namespace meldaNix.PipeOptions
{
    /// <summary>Registerkarte "pipeXPRESS" im AutoCAD-Optionsdialog: die Einstellungen der Pipe-Version.</summary>
    public class pipeOptionsControl : UserControl
    {
        public PropertyGrid Einstellungen { get; private set; }

        public pipeOptionsControl(string _pipeVersion)
        {
            Einstellungen = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new PX_RegistryRead(_pipeVersion) };
            Controls.Add(Einstellungen);
            // WinForms docks controls in reverse order of the collection. Because the label is
            // added after the grid, it takes the top edge first and the filled grid gets the rest.
            Controls.Add(new Label { Text = "pipeXPRESS - " + _pipeVersion, Dock = DockStyle.Top });
        }
    }
}
