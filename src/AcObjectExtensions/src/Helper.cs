/*
 * Packs .NET values into DXF typed values and Xrecords, and lists plot devices, plot style sheets
 * and media names from the current plot settings validator. Every MakeXRecord overload fills a
 * ResultBuffer and assigns it to a new Xrecord's Data. The object-based overloads convert each
 * element through GetTypedValue with asXData false, so strings get the plain text code and
 * integers take the code the caller supplies. Both GetTypedValue overloads pick a DXF code by
 * exact runtime type and fall back to a default TypedValue for anything they do not recognise.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    static class Helper
    {
        internal static Xrecord MakeXRecord(params object[] _datas)
        {
            Xrecord _result = new Xrecord();
            ResultBuffer _resbuf = new ResultBuffer();

            foreach (object _dat in _datas)
            {
                // Null arguments are dropped, and integers get the Int32 group code. For example,
                // MakeXRecord("a", 5, null) yields two entries: a text value "a" and an Int32
                // value 5.
                if (_dat != null)
                {
                    _resbuf.Add(Helper.GetTypedValue(_dat, false, (int)DxfCode.Int32));//AsXData:=false to be bright DXF
                }
            }
            _result.Data = _resbuf;

            return _result;
        }
        internal static Xrecord MakeXRecord(ResultBuffer _rb)
        {
            return new Xrecord { Data = _rb };
        }
        internal static Xrecord MakeXRecord(TypedValue[] _datas)
        {
            Xrecord _result = new Xrecord();
            ResultBuffer _resbuf = new ResultBuffer();

            foreach (TypedValue _dat in _datas)
            {
                _resbuf.Add(_dat);
            }
            _result.Data = _resbuf;

            return _result;
        }
        internal static Xrecord MakeXRecord(object[] _datas, int _IntAsDxfCode)
        {
            Xrecord _result = new Xrecord();
            ResultBuffer _resbuf = new ResultBuffer();

            foreach (object _dat in _datas)
            {
                // Unlike the params overload, this one does not skip null elements; GetTypedValue
                // calls GetType on them and throws.
                _resbuf.Add(Helper.GetTypedValue(_dat,false,_IntAsDxfCode));//AsXData:=false to be bright DXF
            }
            _result.Data = _resbuf;

            return _result;
        }
        /// <summary>
        /// Returns DXF TypedValue for supported Types
        /// </summary>
        internal static TypedValue GetTypedValue(object _obj)
        {
            // Every result here uses an extended-data group code, and a null argument throws on
            // GetType. Because types are compared exactly, a derived type or a boxed enum falls
            // through to the default TypedValue.
            Type _type = _obj.GetType();

            if (_type == typeof(string))
            {
                return new TypedValue((int)DxfCode.ExtendedDataAsciiString, (string)_obj);
            }
            else if (_type == typeof(double))
            {
                return new TypedValue((int)DxfCode.ExtendedDataReal, (double)_obj);
            }
            else if (_type == typeof(int))
            {
                return new TypedValue((int)DxfCode.ExtendedDataInteger32, (int)_obj);
            }
            else if (_type == typeof(ObjectId))
            {
                // Object ids are stored as their handle string, not as the id itself.
                return new TypedValue((int)DxfCode.ExtendedDataHandle, ((ObjectId)_obj).dtToHandleString());
            }
            else if (_type == typeof(Point2d))
            {
                return new TypedValue((int)DxfCode.ExtendedDataXCoordinate, (Point2d)_obj);
            }
            else if (_type == typeof(Point3d))
            {
                // In this overload both point types share the extended-data X-coordinate code,
                // whereas the three-argument overload gives Point3d the world-coordinate code.
                return new TypedValue((int)DxfCode.ExtendedDataXCoordinate, (Point3d)_obj);
            }
            else if (_type == typeof(LayerTableRecord))
            {
                return new TypedValue((int)DxfCode.ExtendedDataLayerName, ((LayerTableRecord)_obj).Name);
            }

            return new TypedValue();
        }
        /// <summary>
        /// Returns DXF TypedValue for supported Types
        /// </summary>
        internal static TypedValue GetTypedValue(object _obj, bool _asXData, int _IntegerAsDxfCode)
        {
            // The 1000 offset applies only to the integer branch. For example, a caller code of 90
            // with asXData true produces group code 1090; with asXData false it stays 90.
            int _Offset = 0;
            if (_asXData) { _Offset = 1000; }

            Type _type = _obj.GetType();

            // Only strings switch code with asXData, between the plain Text code and the extended
            // ASCII string code. Doubles, handles, points and layer names keep their extended-data
            // codes either way.
            if (_type == typeof(string))
            {
                if (_asXData)
                {
                    return new TypedValue((int)DxfCode.ExtendedDataAsciiString, (string)_obj);
                }
                else
                {
                    return new TypedValue((int)DxfCode.Text, (string)_obj);
                }
            }
            else if (_type == typeof(double))
            {
                return new TypedValue((int)DxfCode.ExtendedDataReal, (double)_obj);
            }
            else if (_type == typeof(int))
            {
                return new TypedValue(_IntegerAsDxfCode + _Offset, (int)_obj);
            }
            else if (_type == typeof(short))
            {
                // Shorts ignore both asXData and the caller's integer code and always get the LISP
                // 16-bit integer code.
                return new TypedValue((int)LispDataType.Int16, (short)_obj);
            }
            else if (_type == typeof(ObjectId))
            {
                return new TypedValue((int)DxfCode.ExtendedDataHandle, ((ObjectId)_obj).dtToHandleString());
            }
            else if (_type == typeof(Point2d))
            {
                return new TypedValue((int)DxfCode.ExtendedDataXCoordinate, (Point2d)_obj);
            }
            else if (_type == typeof(Point3d))
            {
                return new TypedValue((int)DxfCode.ExtendedDataWorldXCoordinate, (Point3d)_obj);
            }
            else if (_type == typeof(bool))
            {
                if ((bool)_obj)
                {
                    // Booleans become the LISP T or nil atom, with -1 as the stored value in both
                    // cases.
                    return new TypedValue((int)LispDataType.T_atom, -1);
                }
                else
                {
                    return new TypedValue((int)LispDataType.Nil, -1);
                }
            }
            else if (_type == typeof(LayerTableRecord))
            {
                return new TypedValue((int)DxfCode.ExtendedDataLayerName, ((LayerTableRecord)_obj).Name);
            }

            // Unsupported types, such as long or float, yield a default TypedValue instead of an
            // error.
            return new TypedValue();
        }
        /// <summary>
        /// Liefert die Drucker des Systems als List<string>
        /// </summary>
        internal static List<string> GetPrinters()
        {
            PlotSettingsValidator psv = PlotSettingsValidator.Current;

            StringCollection sc = psv.GetPlotDeviceList();

            List<string> _strRes = new List<string>();

            // The StringCollection is copied index by index, so callers get a List<string> in the
            // validator's order. An empty device list gives an empty list.
            for (int i = 0; i < sc.Count; i++)
            {
                _strRes.Add(sc[i]);
            }

            return _strRes;
        }

        /// <summary>
        /// Liefert alle verfügbaren Stift-Tabellen im Hilfsdateien-Pfad der ACAD-Settings
        /// </summary>
        internal static List<string> GetPlotStyleSheets()
        {
            PlotSettingsValidator psv = PlotSettingsValidator.Current;

            StringCollection sc = psv.GetPlotStyleSheetList();

            List<string> _strRes = new List<string>();

            for (int i = 0; i < sc.Count; i++)
            {
                _strRes.Add(sc[i]);
            }

            return _strRes;
        }
        /// <summary>
        /// Returns CanonicalMediaNames
        /// </summary>
        internal static List<string> GetCaononicalMediaNames(PlotSettings _ps)
        {
            PlotSettingsValidator psv = PlotSettingsValidator.Current;

            StringCollection sc = psv.GetCanonicalMediaNameList(_ps);

            List<string> _strRes = new List<string>();

            for (int i = 0; i < sc.Count; i++)
            {
                _strRes.Add(sc[i]);
            }

            return _strRes;
        }
    }
}
