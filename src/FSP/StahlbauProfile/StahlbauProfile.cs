/*
 * A palette control listing steel profiles in a tree, one node per profile type with its profiles
 * sorted beneath it. Selecting a node stores its Tag in _activeObject, so type nodes yield null,
 * and the context menu items are public fields so handlers can be attached from outside.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using meldaNix.pxRegistry;
using meldaNix.pxStahlbauprofile;

namespace FSP.StahlbauProfile
{
    /// <summary>Palette "Stahlbauprofile": die Profile der Profiltabelle nach Typ; das Kontextmenü zeichnet das gewählte Profil.</summary>
    public class StahlbauProfile : UserControl
    {
        public TreeView tv = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        public CheckBox chk_AsSimple3D = new CheckBox { Text = "3D vereinfacht", Dock = DockStyle.Bottom };
        public ToolStripMenuItem frontMenuItem = new ToolStripMenuItem("Vorderansicht");
        public ToolStripMenuItem leftMenuItem = new ToolStripMenuItem("Seitenansicht links");
        public ToolStripMenuItem rightMenuItem = new ToolStripMenuItem("Seitenansicht rechts");
        public ToolStripMenuItem topMenuItem = new ToolStripMenuItem("Draufsicht");
        public ToolStripMenuItem bottomMenuItem = new ToolStripMenuItem("Untersicht");
        public ToolStripMenuItem d3MenuItem = new ToolStripMenuItem("3D");
        public ToolStripMenuItem d3MenuItemBlock = new ToolStripMenuItem("3D als Block");
        /// <summary>Das gewählte Profil (acProfileData.acIPE, acL ...), null wenn ein Typ gewählt ist.</summary>
        public object _activeObject;

        public StahlbauProfile(PX_RegistryRead _reg)
        {
            tv.ContextMenuStrip = new ContextMenuStrip();
            tv.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { frontMenuItem, leftMenuItem, rightMenuItem, topMenuItem, bottomMenuItem, d3MenuItem, d3MenuItemBlock });
            tv.AfterSelect += (s, e) => _activeObject = e.Node.Tag;
            // Any mouse click, right button included, selects the node first, so the context menu
            // works on the node under the cursor.
            tv.NodeMouseClick += (s, e) => tv.SelectedNode = e.Node;
            // The profile data file named in the registry settings is loaded and grouped by type.
            foreach (KeyValuePair<Typ, List<Profil>> _typ in Profil.GetProfilesListe(acProfileData.Profiles.Load(_reg.STAHLBAUPROFILESDATAFILE), true))
            {
                TreeNode _node = tv.Nodes.Add(_typ.Key.Kurzbezeichnung);
                // Sorts the type's list in place before its nodes are added.
                _typ.Value.Sort(Profil.sortProfils);
                foreach (Profil _p in _typ.Value) _node.Nodes.Add(_p.getName()).Tag = _p;
            }
            Controls.Add(tv);
            Controls.Add(chk_AsSimple3D);
        }
    }
}
