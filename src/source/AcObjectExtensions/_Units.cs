using TENUMUnits = Autodesk.AutoCAD.DatabaseServices.PlotPaperUnit;

using csExtensions;
using csExtensions._mmInch;
using csExtensions.DWG;

using System.Windows.Controls;

namespace acObjectExtensions.acObjectExtensions {
    internal class LineWeigth {
        public LineWeigth() { }
	}
}
