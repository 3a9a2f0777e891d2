/*
 * Draws the Name of each acSvDatas entry next to its block references by overruling how
 * BlockReference entities are drawn. StartOverruling stores the set and display settings,
 * registers the overrule once and regenerates. AutoCAD then asks IsApplicable per entity, and
 * WorldDraw writes the entry's Name at its TextPosition for the first block of each entry.
 * ResetOverrule removes the overrule and restores the earlier global overruling flag.
 */
namespace meldaNix.Schraubverbindung
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Autodesk.AutoCAD.Runtime;
	using Autodesk.AutoCAD.EditorInput;
	using Autodesk.AutoCAD.GraphicsInterface;
	using Autodesk.AutoCAD.DatabaseServices;
	using Autodesk.AutoCAD.Geometry;
	using Autodesk.AutoCAD.ApplicationServices.Core;
	using meldaNix.pxRegistry;


	public class Markierung : DrawableOverrule
	{
		// Define highlight visual style
		private short _HighlightColor = 3;
		private short _TextColor = 7;
		private double _TextHeight = 5;
		private Double _MarkWidth = 1.5;

		public short HighlightColor
		{
			// Values outside 0 to 127 are ignored; StartOverruling writes the field directly and
			// skips this check.
			set { if (value >= 0 && value < 128) _HighlightColor = value;  }
			get { return _HighlightColor; }
		}
		public short TextColor
		{
			set { _TextColor = value; }
			get { return _TextColor; }
		}
		public Double TextHeight
		{
			set { _TextHeight = value; }
			get { return _TextHeight; }
		}

		private acSvDatas _svs;

		// Define a dictionary of entity IDs with highlight overrides
		private Dictionary<string, int> _GaebIdsToMark;

		private bool _ColorVariable = false;

		// Dictionary Das ist gut (siehe BlockOverrule) 
		public Dictionary<string, int> GaebIdsToMark
		{
			get { return _GaebIdsToMark; }
			set { _GaebIdsToMark = value; }
		}



		public Markierung()
		{
		}

		/// <summary>
		/// Creates the shared instance on first access, so its registration state carries over
		/// between uses.
		/// </summary>
		public static Markierung GetInstance
		{
			get
			{
				if (_usedInstance == null)
				{
					_usedInstance = new Markierung();
				}
				return (_usedInstance);
			}
		}

		/// <summary>
		/// Must run before drawing, because IsApplicable and WorldDraw read _svs; the final Regen
		/// sends every block through the overrule at once.
		/// </summary>
		public void StartOverruling(short _Color, short _TxtColor, acSvDatas _ToMarkSvs, Double _cMarkWidth, Double _TextHöhe)
		{
			_ColorVariable = false;
			_GaebIdsToMark = new Dictionary<string, int>();
			_svs = _ToMarkSvs;
			_HighlightColor = _Color;
			_TextColor = _TxtColor;
			_TextHeight = _TextHöhe;
			_MarkWidth = _cMarkWidth;


			InitOverrule();
			Overrule.Overruling = true;

			Application.DocumentManager.MdiActiveDocument.Editor.Regen();
		}

		public void UpdateToMarkGaebIds(List<string> _ToMarkGaebIds)
		{
			// Builds a new dictionary each time; a duplicate id makes Dictionary.Add throw and
			// leaves the partly filled dictionary in place.
			_GaebIdsToMark = new Dictionary<string, int>();
			foreach (string _Id in _ToMarkGaebIds)
			{
				_GaebIdsToMark.Add(_Id, this._HighlightColor);
			}
		}
		public void UpdateToMarkGaebIds(Dictionary<string, int> _ToMarkGaebIds)
		{
			// Keeps the caller's dictionary itself, so the caller's later changes show through.
			_GaebIdsToMark = _ToMarkGaebIds;
		}

		private void InitOverrule()
		{
			// Saves the global flag only on first registration, so ResetOverrule restores the
			// state from before it; SetCustomFilter makes AutoCAD consult IsApplicable.
			if (!_IsRegistered)
			{
				mOldOverruleValue = Overrule.Overruling;
				Overrule.AddOverrule(
				  RXObject.GetClass(typeof(BlockReference)),
				  this, true
				);
				this.SetCustomFilter();
				_IsRegistered = true;
			}
			Overrule.Overruling = true;
		}

		public void ResetOverrule()
		{
			ResetOverrule(true);
		}

		public void ResetOverrule(bool _DoRegen)
		{
			Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
			// The flag is restored even when nothing is registered; the regen runs only after an
			// actual removal.
			Overrule.Overruling = mOldOverruleValue;
			if (_IsRegistered)
			{
				Overrule.RemoveOverrule
								(
								  RXObject.GetClass(typeof(BlockReference)),
								  this
								);
				_IsRegistered = false;
				if (_DoRegen)
				{
					ed.Regen();
				}
			}
		}


		// The function we need to overrule
		public override bool WorldDraw(Drawable drawable, WorldDraw wd)
		{
			WorldGeometry geom = wd.Geometry;
			double _ViewSize = (double)Application.GetSystemVariable("VIEWSIZE");
			// Get size of 3d View in drawing units
			Point2d _ScreenSize = (Point2d)Application.GetSystemVariable("SCREENSIZE");
			// Keeps text constant on screen: VIEWSIZE 200, screen height 800 and TextHeight 5 give
			// 200 / 800 * 5 * 5 = 6.25 units.
			double _Txt_Height = _ViewSize / _ScreenSize.Y * _TextHeight * 5;
			double _dScale = _ViewSize / _ScreenSize.Y;


			TextStyle _ozTextStyle = new TextStyle();

			_ozTextStyle.Font = new FontDescriptor("Calibri", false, true, 0, 0);
			_ozTextStyle.TextSize = _Txt_Height;


			bool retVal = base.WorldDraw(drawable, wd);

			var _OldFillType = wd.SubEntityTraits.FillType;
			var _OldTransparency = wd.SubEntityTraits.Transparency;
			short _OldColor = wd.SubEntityTraits.Color;
			LineWeight _OldLineWeight = wd.SubEntityTraits.LineWeight;

			wd.SubEntityTraits.Color = _HighlightColor;
			wd.SubEntityTraits.LineWeight = LineWeight.LineWeight100;


			Entity _dimObj = drawable as Entity;
			if (_dimObj != null && wd.Geometry != null)
			{
				try
				{
					geom.PushOrientationTransform(OrientationBehavior.DoNotOrient);
					var _svName = "";
					_svName = GetSvName(_dimObj.ObjectId);
					// Only the entry's first block writes the label, so several blocks show one
					// name.
					if (_svName != "" && !IsMark(_dimObj.ObjectId))
					{
						Point3d _PicPoint = ((BlockReference)_dimObj).Position;
						_PicPoint = _PicPoint.Add(Vector3d.XAxis.RotateBy(((BlockReference)_dimObj).Rotation, ((BlockReference)_dimObj).Normal));
						wd.SubEntityTraits.Color = this._TextColor;

						Point3d _TxtPoint = GetPosition(_dimObj.ObjectId);

						geom.PushOrientationTransform(OrientationBehavior.DoNotOrient);
						geom.Text(_TxtPoint, Vector3d.ZAxis, Vector3d.XAxis, _svName, true, _ozTextStyle);
						geom.PopModelTransform();

						wd.SubEntityTraits.Color = _HighlightColor;

					}
				}
				catch { }
				// Runs even after an exception was swallowed above.
				geom.PopModelTransform();
			}
			wd.SubEntityTraits.FillType = _OldFillType;
			wd.SubEntityTraits.Color = _OldColor;
			wd.SubEntityTraits.LineWeight = _OldLineWeight;


			return (retVal);
		}

		/// <summary>
		/// Fills the extents rectangle, then writes _ozValue from the dtGetMidPointTo point shifted
		/// along +Y by half _txtSize, e.g. 1 for size 2; returns false.
		/// </summary>
		public virtual bool OtherEnts(Type _ObjectType, WorldDraw wd, object _dimObject, Double _txtSize, string _ozValue, TextStyle _normal, short _UseHighlightColor, Drawable drawable)
		{
			// NACHRICHT: es sind keine Innen - Objekte erlaubt
			//                auch Textfelder sind nicht erlaubt!!!
			var _extents = ((Entity)_dimObject).GeometricExtents;
			Point3d _MinPoint = _extents.MinPoint;
			Point3d _TmpPoint1 = new Point3d(_extents.MaxPoint.X, _extents.MinPoint.Y, 0);
			Point3d _MaxPoint = _extents.MaxPoint;
			Point3d _TmpPoint2 = new Point3d(_extents.MinPoint.X, _extents.MaxPoint.Y, 0);
			Point3dCollection _points = new Point3dCollection();

			_points.Add(_MinPoint);
			_points.Add(_TmpPoint1);
			_points.Add(_MaxPoint);
			_points.Add(_TmpPoint2);

			wd.SubEntityTraits.FillType = FillType.FillAlways;
			wd.Geometry.Polygon(_points);

			wd.SubEntityTraits.Color = _TextColor;
			var _txtPoint = AcObjectExtensions._Point.dtGetMidPointTo(_MinPoint, _MaxPoint);
			var _Xvector = Vector3d.XAxis;
			_txtPoint = _txtPoint.Add(_Xvector.RotateBy(System.Math.PI / 2, Vector3d.ZAxis).MultiplyBy(_txtSize / 2));
			wd.Geometry.Text(_txtPoint, Vector3d.ZAxis, _Xvector, _ozValue, false, _normal);

			wd.SubEntityTraits.Color = _UseHighlightColor;

			return (false);

		}


		public override bool IsApplicable(RXObject overruledSubject)
		{
			bool retVal = false;
			Entity _dimObj = overruledSubject as Entity;
			if (_dimObj != null)
				retVal = _svs.Any(s => s.Oids.Contains(_dimObj.ObjectId));
			return (retVal);
		}

		private Point3d GetPosition(ObjectId _oid)
		{
			if (_svs.Where(s => s.Oids.Contains(_oid)).Count() > 0)
			{
				return (_svs.Where(s => s.Oids.Contains(_oid)).FirstOrDefault().TextPosition);
			}
			return (Point3d.Origin);
		}
		private string GetSvName(ObjectId _oid)
		{
			if (_svs.Where(s => s.Oids.Contains(_oid)).Count() > 0)
			{
				return (_svs.Where(s => s.Oids.Contains(_oid)).FirstOrDefault().Name);
			}
			return ("");
		}

		/// <summary>
		/// True for every block except the first id of the first entry holding it.
		/// </summary>
		private bool IsMark(ObjectId _oid)
		{
			// der erste Block der Schraubverbindung schreibt den Namen, bei jeder Regenerierung
			return _svs.Where(s => s.Oids.Contains(_oid)).FirstOrDefault().Oids[0] != _oid;
		}

		private static Markierung _usedInstance;
		private bool _IsRegistered = false;
		private static bool mOldOverruleValue;

	}
}
