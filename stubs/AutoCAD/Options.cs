// Stand-in for AutoCAD's options dialog (not Autodesk's code): the tabs that plug-ins add, with OK, Cancel and Apply.
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.Host
{
    public partial class Session
    {
        /// <summary>The script's next lines press the buttons (Apply, then OK or Cancel); when it has run out, the dialog shows as a window.</summary>
        void ShowOptions(TabbedDialogEventArgs e)
        {
            WriteLine("Options dialog tabs: " + string.Join(", ", e.Extensions.Select(t => t.Key + " (" + t.Value.Control.GetType().FullName + ")")));
            string button;
            while ((button = NextAnswer()) != null)
            {
                WriteLine("Options dialog [OK/Cancel/Apply]: " + button);
                switch (button.Trim().ToUpperInvariant())
                {
                    case "APPLY": Press(e, x => x.OnApply); continue;
                    case "OK": Press(e, x => x.OnOk); return;
                    default: Press(e, x => x.OnCancel); return;
                }
            }
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var tab in e.Extensions)
            {
                var page = new TabPage(tab.Key);
                tab.Value.Control.Dock = DockStyle.Fill;
                page.Controls.Add(tab.Value.Control);
                tabs.TabPages.Add(page);
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var apply = new Button { Text = "Übernehmen", AutoSize = true };
            apply.Click += (s, a) => Press(e, x => x.OnApply);
            buttons.Controls.Add(apply);
            buttons.Controls.Add(new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK });
            using (var form = new Form { Text = "Optionen", Width = 640, Height = 520 })
            {
                form.Controls.Add(tabs);
                form.Controls.Add(buttons);
                bool ok = form.ShowDialog() == DialogResult.OK;
                foreach (TabPage page in tabs.TabPages) page.Controls.Clear();
                Press(e, x => ok ? x.OnOk : x.OnCancel);
            }
        }

        static void Press(TabbedDialogEventArgs e, System.Func<TabbedDialogExtension, TabbedDialogAction> button)
        {
            foreach (var tab in e.Extensions) button(tab.Value)?.Invoke();
        }
    }
}
