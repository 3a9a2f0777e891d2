/*
 * Wraps the WPF PartsPanelControl in an ElementHost that fills the control. It first sets the
 * panel's static Language from LanguageHandling, so SetCurrentLanguageRessources must have run
 * before, or CurrentCulture is null.
 */
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using meldaNix.pxRegistry;
using meldaNix.ToolMain;

namespace meldaNix.lorviRo.Bauteile.UI
{
    /// <summary>Palettenregister "Komponenten": Windows-Forms-Hülle um die WPF-Liste der Bauteildefinitionen.</summary>
    public class ControlContainerPanel : UserControl
    {
        public ControlContainerPanel(PX_RegistryRead _reg)
        {
            PartsPanelControl.Language = LanguageHandling.CurrentCulture.Name;
            this.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new PartsPanelControl(_reg) });
        }
    }
}
