/*
 * Adds command buttons to the AutoCAD ribbon. dtAddRibbonButton reuses a tab or panel with a
 * matching Id or creates it, then attaches a button whose CommandParameter holds the command text.
 * RibbonCommandHandler sends that text to the active drawing when the button is clicked.
 */
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Windows;

namespace AcObjectExtensions
{
    internal static class _Ribbon
    {
        /// <summary>Legt eine Schaltfläche für einen Befehl in Registerkarte und Gruppe des Ribbons an (beide werden bei Bedarf erzeugt).</summary>
        internal static RibbonButton dtAddRibbonButton(Assembly _assembly, string _tabName, string _panelName, string _name, string _command,
            string _description, System.Drawing.Bitmap _image)
        {
            RibbonControl _ribbon = ComponentManager.Ribbon;
            // Tabs are found by Id, and a new tab uses the name as both Id and title, so the next
            // call with the same name reuses it.
            RibbonTab _tab = _ribbon.Tabs.FirstOrDefault(t => t.Id == _tabName);
            if (_tab == null)
            {
                _tab = new RibbonTab { Id = _tabName, Title = _tabName };
                _ribbon.Tabs.Add(_tab);
            }
            // Panels are matched on their source Id in the same way.
            RibbonPanel _panel = _tab.Panels.FirstOrDefault(p => p.Source.Id == _panelName);
            if (_panel == null)
            {
                _panel = new RibbonPanel { Source = new RibbonPanelSource { Id = _panelName, Title = _panelName } };
                _tab.Panels.Add(_panel);
            }
            // The button Id combines the assembly name and the button name. The trailing space in
            // CommandParameter ends the command input like Enter.
            RibbonButton _button = new RibbonButton
            {
                Id = _assembly.GetName().Name + "." + _name,
                Text = _name,
                Description = _description,
                ShowText = true,
                CommandParameter = _command + " ",
                CommandHandler = new RibbonCommandHandler()
            };
            _panel.Source.Items.Add(_button);
            return _button;
        }

        /// <summary>Führt den Befehl einer Ribbon-Schaltfläche in der aktiven Zeichnung aus.</summary>
        internal class RibbonCommandHandler : System.Windows.Input.ICommand
        {
            /// <summary>
            /// CanExecute always returns true, so no change is ever raised and the event keeps no
            /// handlers.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object _parameter) { return true; }
            public void Execute(object _parameter)
            {
                RibbonButton _button = _parameter as RibbonButton;
                // The parameter is expected to be the clicked button, and anything else is
                // ignored. The command text is sent to the active document and echoed on the
                // command line.
                if (_button != null)
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument
                        .SendStringToExecute((string)_button.CommandParameter, true, false, true);
            }
        }
    }
}
