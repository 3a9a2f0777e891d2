/*
 * Holds the fixed data of one command: its command text, description, optional image and whether a
 * ribbon button is wanted. It also derives two display strings from them.
 */
namespace meldaNix.ToolMain
{
    /// <summary>Ein Befehl für die Startmeldung und, wenn gewünscht, als Ribbon-Schaltfläche.</summary>
    public class CommandInfo
    {
        public string Command { get; private set; }
        public string Description { get; private set; }
        public bool CreateRibbonButton { get; private set; }
        public System.Drawing.Bitmap ImageData { get; private set; }

        public string Name
        {
            // Drops leading underscores, so "_LINE" gives "LINE".
            get { return Command.TrimStart('_'); }
        }

        public string LoadMessage
        {
            // An empty command gives just the description, so an entry can be a plain text line.
            // Otherwise the result reads like "LINE - description".
            get { return Command == "" ? Description : Command + " - " + Description; }
        }

        public CommandInfo(string _command, string _description, bool _createRibbonButton)
            : this(_command, _description, _createRibbonButton, null)
        {
        }

        public CommandInfo(string _command, string _description, bool _createRibbonButton, System.Drawing.Bitmap _image)
        {
            Command = _command;
            Description = _description;
            CreateRibbonButton = _createRibbonButton;
            ImageData = _image;
        }
    }
}
