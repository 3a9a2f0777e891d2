// Stand-in for AutoCAD's block references, attributes and texts (not Autodesk's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class GeomUtil
    {
        internal static double Det(Matrix3d m) =>
            m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);

        internal static double Scale(Matrix3d m) => Vector3d.XAxis.TransformBy(m).Length;

        /// <summary>Rotation in the plane of the normal of a transformed x axis.</summary>
        internal static double AngleInPlane(Vector3d dir, Vector3d normal)
        {
            var v = dir.TransformBy(Matrix3d.WorldToPlane(normal));
            double a = Math.Atan2(v.Y, v.X);
            return a < 0 ? a + 2 * Math.PI : a;
        }
    }

    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    public enum AttachmentPoint { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9, BaseLeft = 10, BaseCenter = 11, BaseRight = 12 }

    public partial class DBText : Entity
    {
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public double Oblique { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public ObjectId TextStyleId { get; set; }
        public string TextStyleName => TextStyleId.IsNull ? "Standard" : ((SymbolTableRecord)TextStyleId.Target).Name;
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;
        public bool IsDefaultAlignment => HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase;
        /// <summary>
        /// Empty in this stub. AutoCAD's AdjustAlignment recomputes the text's position from its
        /// alignment point and justification; here Position and AlignmentPoint stay as set.
        /// </summary>
        public void AdjustAlignment(Database db) { }
        /// <summary>
        /// Bounds are estimated from the character count times height times 0.8 times the width
        /// factor. AutoCAD measures the actual glyphs of the text style, so extents here can differ
        /// from AutoCAD's.
        /// </summary>
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var dir = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(Matrix3d.PlaneToWorld(Normal));
            var up = Normal.CrossProduct(dir);
            double w = (TextString ?? "").Length * Height * 0.8 * WidthFactor;
            yield return Position; yield return Position + dir * w; yield return Position + up * Height; yield return Position + dir * w + up * Height;
        }
        internal override void Transform(Matrix3d m)
        {
            var dir = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0).TransformBy(Matrix3d.PlaneToWorld(Normal)).TransformBy(m);
            Height *= GeomUtil.Scale(m);
            Position = Position.TransformBy(m); AlignmentPoint = AlignmentPoint.TransformBy(m);
            Normal = Normal.TransformBy(m).GetNormal();
            Rotation = GeomUtil.AngleInPlane(dir, Normal);
        }
    }

    public partial class AttributeDefinition : DBText
    {
        public AttributeDefinition() { }
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        { Position = position; TextString = text; Tag = tag; Prompt = prompt; TextStyleId = style; }
        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
        public bool Verifiable { get; set; }
        public bool Preset { get; set; }
        public bool LockPositionInBlock { get; set; }
    }

    public partial class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }
        public bool IsConstant { get; set; }
        public bool LockPositionInBlock { get; set; }
        /// <summary>
        /// Empty in this stub. In AutoCAD this overload places the attribute by the given block
        /// transform; here the attribute keeps its geometry.
        /// </summary>
        public void SetAttributeFromBlock(Matrix3d blockTransform) { }
        public void SetAttributeFromBlock(AttributeDefinition def, Matrix3d blockTransform)
        {
            var copy = (AttributeDefinition)def.Clone();
            copy.Transform(blockTransform);
            Position = copy.Position; AlignmentPoint = copy.AlignmentPoint; Height = copy.Height; Rotation = copy.Rotation;
            Normal = copy.Normal; WidthFactor = copy.WidthFactor; TextStyleId = def.TextStyleId; Tag = def.Tag;
            TextString = def.TextString; Invisible = def.Invisible; IsConstant = def.Constant;
            HorizontalMode = def.HorizontalMode; VerticalMode = def.VerticalMode; Justify = def.Justify;
            _layerName = def._layerName; _color = def._color; _fieldCode = def._fieldCode;
        }
    }

    public partial class AttributeCollection : IEnumerable
    {
        readonly BlockReference _owner;
        internal AttributeCollection(BlockReference owner) { _owner = owner; }
        public int Count => _owner._atts.Count(a => !a.IsErased);
        public ObjectId this[int index] => _owner._atts.Where(a => !a.IsErased).ElementAt(index).ObjectId;
        public ObjectId AppendAttribute(AttributeReference att)
        {
            _owner.Changing();
            _owner._atts.Add(att);
            if (_owner._db != null) return _owner.Database.AddObject(att, _owner.ObjectId);
            return ObjectId.Null;
        }
        public IEnumerator<ObjectId> GetEnumerator() => _owner._atts.Where(a => !a.IsErased).Select(a => a.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class BlockReference : Entity
    {
        internal ObjectId _btr;
        internal List<AttributeReference> _atts = new List<AttributeReference>();
        internal List<DynamicBlockReferenceProperty> _dynProps = new List<DynamicBlockReferenceProperty>();
        /// <summary>The dynamic block this reference shows through an anonymous block (Null: it shows its own block).</summary>
        internal ObjectId _dynBtr;
        Point3d _position;

        public BlockReference(Point3d position, ObjectId blockTableRecord) { _position = position; _btr = blockTableRecord; }
        public Point3d Position { get => _position; set { Changing(); _position = value; } }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1, 1, 1);
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public ObjectId BlockTableRecord { get => _btr; set { Changing(); _btr = value; } }
        public ObjectId DynamicBlockTableRecord => _dynBtr.IsNull ? _btr : _dynBtr;
        public ObjectId AnonymousBlockTableRecord => _dynBtr.IsNull ? ObjectId.Null : _btr;
        public bool IsDynamicBlock => DynamicBlockTableRecord.Target is BlockTableRecord b && b.IsDynamicBlock;
        public string Name => _btr.IsNull ? "" : ((BlockTableRecord)_btr.Target).Name;
        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection => new DynamicBlockReferencePropertyCollection(this);
        /// <summary>
        /// Empty in this stub. In AutoCAD it resets a dynamic block reference's properties to their
        /// defaults; here the dynamic properties keep their values.
        /// </summary>
        public void ResetBlock() { }

        internal override void OnAddedToDatabase()
        {
            foreach (var a in _atts) if (a._db == null) _db.AddObject(a, ObjectId);
        }

        /// <summary>A copy with copies of its attributes and dynamic properties.</summary>
        public override DBObject Clone()
        {
            var c = (BlockReference)base.Clone();
            c._atts = _atts.Where(a => !a.IsErased).Select(a => (AttributeReference)a.Clone()).ToList();
            c._dynProps = _dynProps.Select(p => new DynamicBlockReferenceProperty(c, p.PropertyName, p.PropertyTypeCode, p.Value)
                { Description = p.Description, ReadOnly = p.ReadOnly, Show = p.Show, VisibleInCurrentVisibilityState = p.VisibleInCurrentVisibilityState }).ToList();
            return c;
        }

        public Matrix3d BlockTransform
        {
            get
            {
                var origin = _btr.IsNull ? Point3d.Origin : ((BlockTableRecord)_btr.Target).Origin;
                return Matrix3d.Displacement(Point3d.Origin.GetVectorTo(_position))
                    * Matrix3d.PlaneToWorld(Normal)
                    * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
                    * new Matrix3d(new double[] { ScaleFactors.X, 0, 0, 0, 0, ScaleFactors.Y, 0, 0, 0, 0, ScaleFactors.Z, 0, 0, 0, 0, 1 })
                    * Matrix3d.Displacement(origin.GetVectorTo(Point3d.Origin));
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var btr = (BlockTableRecord)_btr.Target;
            var m = BlockTransform;
            var pts = new List<Point3d>();
            foreach (var e in btr._entities.Where(x => !x.IsErased && !(x is AttributeDefinition)))
            {
                try { pts.AddRange(e.GeometricExtents.Corners().Select(p => p.TransformBy(m))); } catch (Runtime.Exception) { }
            }
            if (pts.Count == 0) pts.Add(_position);
            return pts;
        }

        internal override void Transform(Matrix3d m)
        {
            var xdir = Vector3d.XAxis.TransformBy(Matrix3d.PlaneToWorld(Normal) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)).TransformBy(m);
            double s = GeomUtil.Scale(m);
            _position = _position.TransformBy(m);
            Normal = Normal.TransformBy(m).GetNormal();
            Rotation = GeomUtil.AngleInPlane(xdir, Normal);
            ScaleFactors = new Scale3d(ScaleFactors.X * s, ScaleFactors.Y * s, ScaleFactors.Z * s);
            foreach (var a in _atts) a.Transform(m);
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            var btr = (BlockTableRecord)_btr.Target;
            var m = BlockTransform;
            foreach (var e in btr._entities.Where(x => !x.IsErased && !(x is AttributeDefinition)))
            {
                var c = e.GetTransformedCopy(m);
                if (c._layerName == "0") c._layerName = _layerName;
                entitySet.Add(c);
            }
        }

        public void ExplodeToOwnerSpace()
        {
            var owner = (BlockTableRecord)OwnerId.Target;
            var set = new DBObjectCollection();
            Explode(set);
            foreach (Entity e in set) owner.AppendEntity(e);
        }
    }

    /// <summary>The dynamic properties a block reference holds (none unless something puts them there).</summary>
    public partial class DynamicBlockReferencePropertyCollection : IEnumerable
    {
        readonly BlockReference _owner;
        internal DynamicBlockReferencePropertyCollection(BlockReference owner) { _owner = owner; }
        public int Count => _owner._dynProps.Count;
        public DynamicBlockReferenceProperty this[int index] => _owner._dynProps[index];
        public IEnumerator<DynamicBlockReferenceProperty> GetEnumerator() => _owner._dynProps.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DynamicBlockReferenceProperty
    {
        readonly BlockReference _owner;
        object _value;
        internal DynamicBlockReferenceProperty(BlockReference owner, string name, short typeCode, object value) { _owner = owner; PropertyName = name; PropertyTypeCode = typeCode; _value = value; }
        public string PropertyName { get; }
        public short PropertyTypeCode { get; }
        public string Description { get; internal set; } = "";
        public bool ReadOnly { get; internal set; }
        public bool Show { get; internal set; } = true;
        public bool VisibleInCurrentVisibilityState { get; internal set; } = true;
        public object Value
        {
            get => _value;
            set
            {
                if (ReadOnly) throw new Runtime.Exception(ErrorStatus.NotApplicable);
                _owner.Changing();
                _value = value;
            }
        }
    }
}
