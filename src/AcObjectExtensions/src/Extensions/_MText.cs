/*
 * Reduces MText to plain text: dtGetTextSting rebuilds a string from the raw text, and
 * dtRemoveFormats writes that back as the contents, optionally clearing the background.
 */
using csExtensions;

using Autodesk.AutoCAD.DatabaseServices;

namespace AcObjectExtensions {
    internal static class _MText {
        /// <summary>
        /// Drops \r, doubles each backslash and joins lines with the \P paragraph code or with
        /// nothing, so lines a\b and c become a\\b\Pc.
        /// </summary>
        internal static string dtGetTextSting(this MText _mText, bool _IncludeLineBreak) {
            string Result = "";
            string s = _mText.Text.Replace("\r", "");
            string[] sarr = s.Split('\n');
            bool _IsFirst = true;
            foreach (string item in sarr) {
                Result = Result + (_IsFirst ? "" : (_IncludeLineBreak ? "\\P" : "")) + item.Replace(@"\", @"\\");
                _IsFirst = false;
            }
            return Result;
        }

        internal static void dtRemoveFormats(this MText _mText, bool _IncludeBackground) {
            _mText.Contents = _mText.dtGetTextSting(true);
            if (_IncludeBackground) _mText.dtRemoveBackground();
        }

        internal static void dtRemoveBackground(this MText _mText) {
            _mText.BackgroundFill = false;
        }
    }
}
