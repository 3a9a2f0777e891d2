/*
 * Shows a Windows open or save dialog set to one file filter and a starting folder, and returns
 * the chosen path, or "" when the user cancels. Both public methods create their dialog in a using
 * block and pass it to dtShow. dtShow sets the filter, default extension, folder and file name,
 * then shows the dialog. The dialog is therefore disposed only after its FileName has been read.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace frmsExtensions
{
    public enum StandardFileExtensions { XMLDatei }

    /// <summary>Datei öffnen/speichern unter: gibt den gewählten Pfad zurück, "" bei Abbruch.</summary>
    public static class StandardDialogs
    {
        //Filter je StandardFileExtensions-Wert
        static readonly string[] _Filter = { "XML-Datei (*.xml)|*.xml" };

        public static string dtOpenFileDialog(Assembly _assembly, StandardFileExtensions _ext, string _file)
        {
            using (OpenFileDialog _dlg = new OpenFileDialog { CheckFileExists = true })
                return dtShow(_dlg, _assembly, _ext, _file);
        }

        public static string dtSaveFileDialog(Assembly _assembly, StandardFileExtensions _ext, string _file)
        {
            using (SaveFileDialog _dlg = new SaveFileDialog { OverwritePrompt = true })
                return dtShow(_dlg, _assembly, _ext, _file);
        }

        //Startverzeichnis: das der vorgegebenen Datei, sonst das der Assembly
        static string dtShow(FileDialog _dlg, Assembly _assembly, StandardFileExtensions _ext, string _file)
        {
            // The enum value is used as an index into _Filter, so each StandardFileExtensions
            // member needs a filter at the same position. A member without one throws
            // IndexOutOfRangeException.
            _dlg.Filter = _Filter[(int)_ext];
            // Takes the text after the last dot of the filter. For "XML-Datei (*.xml)|*.xml" this
            // gives "xml".
            _dlg.DefaultExt = _dlg.Filter.Substring(_dlg.Filter.LastIndexOf('.') + 1);
            string _dir = string.IsNullOrEmpty(_file) ? "" : Path.GetDirectoryName(_file);
            _dlg.InitialDirectory = Directory.Exists(_dir) ? _dir : Path.GetDirectoryName(_assembly.Location);
            _dlg.FileName = string.IsNullOrEmpty(_file) ? "" : Path.GetFileName(_file);
            return _dlg.ShowDialog() == DialogResult.OK ? _dlg.FileName : "";
        }
    }
}
