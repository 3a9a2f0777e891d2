/*
 * Declares LineWeigth, a class with only an empty public constructor.
 */
using TENUMUnits = Autodesk.AutoCAD.DatabaseServices.PlotPaperUnit;

using csExtensions;

using System.Windows.Controls;

namespace acObjectExtensions.acObjectExtensions {
    internal class LineWeigth {
        public LineWeigth() { }
	}
}
