// Stand-in for AutoCAD's current view and graphics system (not Autodesk's code): the host has no screen; its model view
// is a fixed plan view of the metric default limits (0,0 to 420,297), looking down VIEWDIR.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public Point3d Target { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public CoordinateSystem3d Ucs { get; set; }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public partial class Editor
    {
        /// <summary>A new record holding the current view (changing it changes nothing on screen).</summary>
        public ViewTableRecord GetCurrentView() => new ViewTableRecord
        {
            CenterPoint = new Point2d(210, 148.5), Height = 297, Width = 420, Target = Point3d.Origin,
            ViewDirection = ApplicationServices.Core.Application.GetSystemVariable("VIEWDIR") is Point3d d ? d - Point3d.Origin : Vector3d.ZAxis,
            Ucs = CurrentUserCoordinateSystem.CoordinateSystem3d
        };
    }
}

namespace Autodesk.AutoCAD.GraphicsSystem
{
    public partial class Manager { }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public partial class Document
    {
        GraphicsSystem.Manager _graphics;
        public GraphicsSystem.Manager GraphicsManager => _graphics ?? (_graphics = new GraphicsSystem.Manager());
    }
}
