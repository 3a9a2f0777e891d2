// Stand-in for AutoCAD's Autodesk.AutoCAD.Windows (not Autodesk's code): a palette set shows its controls in a plain window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// A palette set shows its palettes as tabs in one Windows Forms window, built on first show
    /// and only hidden when closed. Style, docking, location, opacity, icon and focus settings are
    /// stored but change nothing, unlike AutoCAD.
    /// </summary>
    [Flags]
    public enum PaletteSetStyles { NameEditable = 1, ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, Snappable = 16, ShowTabForSingle = 64, UsePaletteNameAsTitleForSingle = 128, NoTitleBar = 32768 }

    [Flags]
    public enum DockSides { None = 0, Left = 4096, Right = 8192, Top = 16384, Bottom = 32768 }

    public partial class Palette
    {
        internal Palette(string name, Control control) { Name = name; Control = control; }
        public string Name { get; set; }
        internal Control Control { get; }
    }

    public partial class PaletteSet : IDisposable
    {
        Form _window;
        readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        readonly List<Palette> _palettes = new List<Palette>();

        public PaletteSet(string name) : this(name, Guid.Empty) { }
        public PaletteSet(string name, Guid toolId) { Name = name; Id = toolId; }
        /// <summary>
        /// cmd is dropped here, whereas AutoCAD uses it as the command that reopens the palette
        /// set.
        /// </summary>
        public PaletteSet(string name, string cmd, Guid toolId) : this(name, toolId) { }

        public string Name { get; set; }
        public Guid Id { get; }
        public PaletteSetStyles Style { get; set; }
        public DockSides Dock { get; set; }
        public DockSides DockEnabled { get; set; }
        public Size MinimumSize { get; set; } = new Size(200, 300);
        public Size Size { get; set; } = new Size(300, 500);
        public Point Location { get; set; }
        public bool KeepFocus { get; set; }
        public double Opacity { get; set; } = 100;
        public Icon Icon { get; set; }
        public int Count => _palettes.Count;
        public Palette this[int index] => _palettes[index];

        public Palette Add(string name, Control control)
        {
            var p = new Palette(name, control);
            _palettes.Add(p);
            var page = new TabPage(name);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            _tabs.TabPages.Add(page);
            return p;
        }

        public void Activate(int index) => _tabs.SelectedIndex = index;

        public bool Visible
        {
            get => _window != null && _window.Visible;
            set
            {
                if (value)
                {
                    if (_window == null || _window.IsDisposed)
                    {
                        _window = new Form { Text = Name, Size = Size, MinimumSize = MinimumSize, ShowInTaskbar = false };
                        _window.Controls.Add(_tabs);
                        _window.FormClosing += (s, e) => { e.Cancel = true; _window.Hide(); };
                    }
                    _window.Show();
                }
                else _window?.Hide();
            }
        }

        public event EventHandler StateChanged;
        public void Dispose() { _window?.Dispose(); }
    }

    public partial class MenuItem
    {
        public MenuItem(string value) { Text = value; }
        public MenuItem(string value, Icon icon) { Text = value; Icon = icon; }
        public string Text { get; set; }
        public Icon Icon { get; set; }
        public bool Checked { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();
        public event EventHandler Click;
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public partial class ContextMenuExtension
    {
        public string Title { get; set; }
        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();
        public event EventHandler Popup;
    }
}
