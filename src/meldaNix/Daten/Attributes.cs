/*
 * Defines three marker attributes for properties: Position, Vector and BlockNameAttribute. Each
 * one carries either an enum value or an integer. FilterAttributeHelper uses reflection to ask the
 * user for a value of a filtered property. FilterAttributeGetValue first checks the property for a
 * pxRegistry.FilterAttribute. It then gathers the property's distinct values across a
 * PXBauteilDaten list through FilterAttributeCollectValues, and offers them as AutoCAD keywords.
 * ConvertTo turns the chosen keyword back into the property's type.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;


using meldaNix.pxLayer;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using meldaNix.ToolMain;
using System.Reflection;
using System.Xml.Serialization;

namespace meldaNix.Daten
{
    /// <summary>
    /// Marks a Point3d property with the kind of position it supplies: line-line, line or block.
    /// AllowMultiple is false, so a property carries at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Position : Attribute
    {
        public enum PositionFor : short
        {
            LineLine = 0,
            Line,
            Block
        };

        public PositionFor UsePositionFor;

        public Position(PositionFor _pfor)
        {
            this.UsePositionFor = _pfor;
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Vector : Attribute
    {
        /// <summary>
        /// Stored as short, with values 0 to 8: three axes (X, Y, Z) for each of the three frames
        /// line-line, line and block.
        /// </summary>
        public enum VectorFor : short
        {
            LineLine_X = 0,
            LineLine_Y,
            LineLine_Z,
            Line_X,
            Line_Y,
            Line_Z,
            Block_X,
            Block_Y,
            Block_Z
        };

        public VectorFor UseVectorFor;

        public Vector(VectorFor _vfor)
        {
            this.UseVectorFor = _vfor;
        }
    }


    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class BlockNameAttribute : Attribute
    {
        public int Position;
        public BlockNameAttribute(int _Position)
        {
            this.Position = _Position;
        }
    }

    public static class FilterAttributeHelper
    {
        /// <summary>
        /// Returns each value once, in the order it first appears across the records, so DN1 values
        /// 100, 150, 100 give [100, 150]. Contains compares boxed values with Equals, so two equal
        /// doubles count as one. An empty list gives an empty result.
        /// </summary>
        internal static List<Object> FilterAttributeCollectValues(PropertyInfo _pi, PXBauteilDaten _daten)
        {
            List<Object> _returnvalue = new List<object>();
            Object _valuetotest = null;
            foreach (PXBauteilDatenSatz _bds in _daten)
            {
                // Null index arguments mean the property must be readable and non-indexed on
                // PXBauteilDatenSatz, or reflection throws.
                _valuetotest = _pi.GetValue(_bds, null);
                if (!_returnvalue.Contains(_valuetotest))
                {
                    _returnvalue.Add(_valuetotest);
                }
            }
            return _returnvalue;
        }

        /// <summary>
        /// Returns null when the property has no FilterAttribute, when there are no records, or
        /// when the prompt does not end with OK. Otherwise it returns the picked value converted to
        /// the property's type.
        /// </summary>
        internal static Object FilterAttributeGetValue(PropertyInfo _pi, PXBauteilDaten _daten)
        {
            Object _returnvalue = null;

            String _abfragemsg = "";
            Type _abfragetype = _pi.PropertyType;
            List<Object> _abfragevalue = new List<object>();

            Object[] _attributs = _pi.GetCustomAttributes(true);
            if (_attributs.Length > 0)
            {
                foreach (Object _custattrib in _attributs)
                {
                    // This is an exact type comparison, so an attribute derived from
                    // FilterAttribute would not match.
                    if (_custattrib.GetType() == typeof(pxRegistry.FilterAttribute))
                    {
                        _abfragevalue = FilterAttributeCollectValues(_pi,_daten);
                        _abfragemsg = ((pxRegistry.FilterAttribute)_custattrib).AbfrageMessage;
                        break;
                    }
                }
            }
            // Also guarantees that Keywords[0] exists when the default is set below.
            if (_abfragevalue.Count == 0) return _returnvalue;
            PromptKeywordOptions _pkwo = new PromptKeywordOptions(_abfragemsg);
            _pkwo.AppendKeywordsToMessage = true;

            foreach (Object _oabfragevalue in _abfragevalue)
            {
                _pkwo.Keywords.Add(Convert.ToString(_oabfragevalue));
            }
            // Pressing Enter picks the first distinct value.
            _pkwo.Keywords.Default = _pkwo.Keywords[0].GlobalName;

            Editor _editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptResult _pkr = _editor.GetKeywords(_pkwo);
            if(_pkr.Status == PromptStatus.OK)
            {
                // StringResult holds the chosen keyword's name, which is parsed back to the
                // property type.
                _returnvalue = FilterAttributeHelper.ConvertTo(_pkr.StringResult, _abfragetype);
            }

            return _returnvalue;
        }

        /// <summary>
        /// Handles only Double, Int32 and String; any other type throws NotImplementedException.
        /// For example, "150" with typeof(Double) gives 150.0, and text that cannot be parsed
        /// throws FormatException.
        /// </summary>
        public static object ConvertTo(String _value, Type _ToType)
        {
            Object _returnObject = _value;
            if (_ToType == typeof(Double))
            {
                _returnObject = Convert.ToDouble(_value);
            }
            else if (_ToType == typeof(Int32))
            {
                _returnObject = Convert.ToInt32(_value);
            }
            else if (_ToType == typeof(String))
            {
                _returnObject = _value;
            }
            else
            {
                throw new NotImplementedException("Keine Konvertierung für Typ " + _ToType.Name +" implementiert!");
            }
            return _returnObject;
        }
    }
}
