/*
 * Holds basic layer settings and a list of them that is loaded from, and written back to, a named
 * dictionary in the drawing through clLayerManagement. Each setting has a usage key, a layer name
 * and a color index. CreateLayer writes the usage key into the layer's description and can make
 * that layer current with the entry's color. The list finds entries by usage key (case-sensitive)
 * or by layer name (ignoring case). A lookup by key that misses can add an entry and save the
 * whole list to the drawing at once. SaveToRegistry copies known keys onto registry properties by
 * reflection.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;

using AcObjectExtensions;

namespace meldaNix.pxLayer
{
    /// <summary>
    /// One entry of the basic-layer list: PXVerwendung is the key it is stored under in the drawing
    /// dictionary, LayerName the layer it maps to, and Color an integer color index.
    /// </summary>
    public class clBasicLayer
    {
        /// <summary>
        /// Only ever assigned ObjectId.Null, by the three-argument constructor.
        /// </summary>
        ObjectId _LayerId;
        string _LayerName;
        string _PXVerwendung;
        int _Color;

        public string LayerName
        {
            get { return _LayerName; }
            set { _LayerName = value; }
        }
        public string PXVerwendung
        {
            get { return _PXVerwendung; }
            set { _PXVerwendung = value; }
        }
        public int Color
        {
            get { return _Color; }
            set { _Color = value; }
        }

        /// <summary>
        /// Leaves every field at its default, so LayerName and PXVerwendung are null;
        /// GetLeitungLayer returns such an instance when nothing matches.
        /// </summary>
        public clBasicLayer()
        {
        }

        public clBasicLayer(string _Verwendung, string _Name, int _Farbe)
        {
            _LayerId = ObjectId.Null;
            _LayerName = _Name;
            _PXVerwendung = _Verwendung;
            _Color = _Farbe;
        }

        public void CreateLayer(Database _db)
        {
            CreateLayer(_db, false);
        }
        /// <summary>
        /// Opens for write the record that dtGetLayerTableRecord returns for LayerName, stores
        /// PXVerwendung as its description and commits. With _SetToCurrentLayer the layer is also
        /// thawed and turned on before it becomes current, because AutoCAD refuses a frozen layer
        /// as the current layer.
        /// </summary>
        public void CreateLayer(Database _db, bool _SetToCurrentLayer)
        {
            using (Transaction trans = _db.TransactionManager.StartTransaction())
            {
                ObjectId _LayerId = _db.dtGetLayerTableRecord(trans, LayerName, true);

                LayerTableRecord _LayerRecord = (LayerTableRecord)trans.GetObject(_LayerId, OpenMode.ForWrite);
                _LayerRecord.Description = PXVerwendung;

                if (_SetToCurrentLayer)
                {
                    if (_LayerRecord.IsFrozen)
                        _LayerRecord.IsFrozen = false;

                    if (_LayerRecord.IsOff)
                        _LayerRecord.IsOff = false;

                    _db.Clayer = _LayerId;
                    // The current entity color follows this entry's Color index, converted by the
                    // extension helper, rather than the layer's own color.
                    _db.Cecolor = AcObjectExtensions._Color.dtConvertToAcColor(Color);
                }

                _LayerRecord.Close();

                trans.Commit();
            }
        }

        public void SetToCurrentLayer(Database _db)
        {
            CreateLayer(_db, true);
        }

    }

    /// <summary>
    /// A List of clBasicLayer that mirrors the PXBASICLAYERS dictionary when it is built with true.
    /// </summary>
    public class clBasicLayersCollection : List<clBasicLayer>
    {
        //aktueller Key
        public const string DictKey = "PXBASICLAYERS";

        public clBasicLayersCollection()
            : base()
        {
        }

        /// <summary>
        /// With true, the list is filled with one entry per record in the DictKey dictionary; with
        /// false it starts empty.
        /// </summary>
        public clBasicLayersCollection(bool _ReadFromDrawing)
            : base()
        {
            if (_ReadFromDrawing)
            {
                List<clBasicLayer> _LeitungLayers = clLayerManagement.GetBasicLayerSettingsFromDrawing(DictKey);
                foreach (clBasicLayer _sl in _LeitungLayers)
                {
                    base.Add(_sl);
                }
            }
        }

        public bool ContainsLayerName(clBasicLayer _l)
        {
            return ContainsLayerName(_l.LayerName);
        }
        /// <summary>
        /// Compares names after ToUpper, so "Pipe" and "PIPE" count as the same layer; the loop
        /// stops at the first hit.
        /// </summary>
        public bool ContainsLayerName(string _ln)
        {
            bool bTrue = false;

            foreach (clBasicLayer _sll in this)
            {
                if (_sll.LayerName.ToUpper() == _ln.ToUpper())
                {
                    bTrue = true;
                    break;
                }
            }

            return bTrue;
        }
        public bool Contains(clBasicLayer _l)
        {
            return Contains(_l.PXVerwendung);
        }
        /// <summary>
        /// Unlike the name check, this uses exact string equality, so "Blöcke" does not match
        /// "BLÖCKE".
        /// </summary>
        public bool Contains(string _lnr)
        {
            bool bTrue = false;
            foreach (clBasicLayer _sll in this)
            {
                if (_sll.PXVerwendung == _lnr)
                {
                    bTrue = true;
                    break;
                }
            }
            return bTrue;
        }

        /// <summary>
        /// Returns the first entry whose PXVerwendung equals _SearchName. On a miss with a
        /// non-empty fallback name, an entry with color index 7 is appended and the whole list is
        /// written to the drawing before returning. On a miss with an empty fallback, an empty
        /// instance is returned and nothing is stored.
        /// </summary>
        public clBasicLayer GetLeitungLayer(string _SearchName, string _NewLayerNameIfDoesntExist)
        {
            clBasicLayer _l = new clBasicLayer();

            if (Contains(_SearchName))
            {
                foreach (clBasicLayer _sl in this)
                {
                    if (_sl.PXVerwendung == _SearchName)
                    {
                        _l = _sl;
                        break;
                    }
                }
            }
            else
            {
                if (_NewLayerNameIfDoesntExist != "")
                {
                    _l = new clBasicLayer(_SearchName, _NewLayerNameIfDoesntExist, 7);
                    base.Add(_l);
                    SaveToDrawing();
                }
            }

            return _l;
        }

        /// <summary>
        /// Looks up by layer name, ignoring case; it never adds an entry and returns an empty
        /// instance on a miss.
        /// </summary>
        public clBasicLayer GetLeitungLayer(string _NewLayerName)
        {
            clBasicLayer _l = new clBasicLayer();

            if (ContainsLayerName(_NewLayerName))
            {
                foreach (clBasicLayer _sl in this)
                {
                    if (_sl.LayerName.ToUpper() == _NewLayerName.ToUpper())
                    {
                        _l = _sl;
                        break;
                    }
                }
            }

            return _l;
        }

        /// <summary>
        /// Replaces the drawing's DictKey dictionary with this list; entities on layers renamed for
        /// an existing key are moved too.
        /// </summary>
        public void SaveToDrawing()
        {
            clLayerManagement.SetBasicLayerSettingsToDrawing(this, DictKey);
        }

        /// <summary>
        /// Each entry's upper-cased key selects a layer property name and a color property name;
        /// entries with any other key are skipped. For example, an entry keyed "Iso-Linien" with
        /// layer L1 and color 3 writes L1 to the property named LINE_LAYER and 3 to ColLine, both
        /// matched ignoring case. The registry object is saved once, after all entries.
        /// </summary>
        public void SaveToRegistry(meldaNix.pxRegistry.PX_RegistryRead _regObject)
        {
            System.Reflection.PropertyInfo[] infos = typeof(meldaNix.pxRegistry.PX_RegistryRead).GetProperties();

            string PVerwendung;
            string PLayerProp, PLayerColor;

            foreach (clBasicLayer _ll in this)
            {
                PVerwendung = _ll.PXVerwendung.ToUpper();
                PLayerProp = "";
                PLayerColor = "";

                switch (PVerwendung)
                {
                    case "BLÖCKE":
                        PLayerProp = "INSERT_LAYER";
                        PLayerColor = "ColInsert";
                        break;
                    case "MITTELLINIEN":
                        PLayerProp = "MITTE_LAYER";
                        PLayerColor = "ColMitte";
                        break;
                    case "ISO-LINIEN":
                        PLayerProp = "LINE_LAYER";
                        PLayerColor = "ColLine";
                        break;
                    case "ISO-KREISE":
                        PLayerProp = "CIRCLE_LAYER";
                        PLayerColor = "ColCircle";
                        break;
                    case "3D-GEOMETRIE":
                        PLayerProp = "D3_LAYER";
                        PLayerColor = "Col3d";
                        break;
                    case "HILFSPUNKTE":
                        PLayerProp = "POINT_LAYER";
                        PLayerColor = "ColHelpPoint";
                        break;
                }

                if (PLayerProp != "")
                {
                    foreach (System.Reflection.PropertyInfo pi in infos)
                    {
                        if (pi.Name.ToUpper() == PLayerProp)
                        {
                            pi.SetValue(_regObject, _ll.LayerName, null);
                        }
                        else if (pi.Name.ToUpper() == PLayerColor.ToUpper())
                        {
                            pi.SetValue(_regObject, _ll.Color, null);
                        }
                    }

                }
            }

            _regObject.SaveSettingsToRegistry();
        }
    }

}
