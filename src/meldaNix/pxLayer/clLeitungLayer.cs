/*
 * Models one pipe-line layer as a number, layer name, colour and description, and applies it to a
 * drawing's layer table. The collection holds all such entries and loads them from, and saves them
 * to, the drawing through clLayerManagement under DictKey. The lookups by number or by name add a
 * missing entry with colour 7 and save the whole list back to the drawing at once, so entries
 * added any other way persist only after SaveToDrawing is called.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

using AcObjectExtensions;

namespace meldaNix.pxLayer
{
    /// <summary>Leitungslayer: Leitungsnummer, Layername, Farbe (Farbindex oder ARGB), Beschreibung (Zwilling von clBasicLayer).</summary>
    public class clLeitungLayer
    {
        public int PXLeitungNummer { get; set; }
        public string LayerName { get; set; }
        public int Color { get; set; }
        public string LayerDescription { get; set; }

        public clLeitungLayer()
        {
        }

        public clLeitungLayer(int _Nummer, string _Name, int _Farbe, string _Beschreibung)
        {
            PXLeitungNummer = _Nummer;
            LayerName = _Name;
            Color = _Farbe;
            LayerDescription = _Beschreibung;
        }

        /// <summary>
        /// Writes description and colour onto the layer record that dtGetLayerTableRecord returns,
        /// all inside one transaction. Nothing reaches the drawing unless Commit runs, because
        /// disposing an uncommitted transaction aborts it. A null description is stored as an empty
        /// string.
        /// </summary>
        public void CreateLayer(Database _db, bool _SetToCurrentLayer)
        {
            using (Transaction trans = _db.TransactionManager.StartTransaction())
            {
                ObjectId _LayerId = _db.dtGetLayerTableRecord(trans, LayerName, true);

                LayerTableRecord _LayerRecord = (LayerTableRecord)trans.GetObject(_LayerId, OpenMode.ForWrite);
                _LayerRecord.Description = LayerDescription ?? "";
                _LayerRecord.Color = Color.dtConvertToAcColor();

                // AutoCAD cannot make a frozen layer current, so the layer is thawed and switched
                // on before CLAYER is set. CECOLOR gets the same colour, so new objects take that
                // colour directly.
                if (_SetToCurrentLayer)
                {
                    _LayerRecord.IsFrozen = false;
                    _LayerRecord.IsOff = false;
                    _db.Clayer = _LayerId;
                    _db.Cecolor = Color.dtConvertToAcColor();
                }

                trans.Commit();
            }
        }

        public void SetToCurrentLayer(Database _db)
        {
            CreateLayer(_db, true);
        }
    }

    public class clLeitungLayersCollection : List<clLeitungLayer>
    {
        public const string DictKey = "PXLEITUNGLAYERS";

        public clLeitungLayersCollection()
            : base()
        {
        }

        public clLeitungLayersCollection(bool _ReadFromDrawing)
            : base()
        {
            if (_ReadFromDrawing)
                AddRange(clLayerManagement.GetLayerSettingsFromDrawing(DictKey));
        }

        public bool Contains(int _Nummer)
        {
            return Exists(_l => _l.PXLeitungNummer == _Nummer);
        }

        /// <summary>Leitungslayer zur Nummer; fehlt er und ist ein Name angegeben, wird er mit Farbe 7 angelegt und gespeichert.</summary>
        public clLeitungLayer GetLeitungLayer(int _SearchedNummer, string _NewLayerNameIfDoesntExist)
        {
            clLeitungLayer _l = Find(_sl => _sl.PXLeitungNummer == _SearchedNummer);
            // Not found: with an empty name, a blank entry (number 0, no name) is returned without
            // being added or saved.
            if (_l == null)
            {
                _l = new clLeitungLayer();
                if (_NewLayerNameIfDoesntExist != "")
                {
                    _l = new clLeitungLayer(_SearchedNummer, _NewLayerNameIfDoesntExist, 7, "");
                    Add(_l);
                    SaveToDrawing();
                }
            }
            return _l;
        }

        /// <summary>Leitungslayer zum Layernamen; fehlt er, wird er mit der nächsten freien Nummer angelegt und gespeichert.</summary>
        public clLeitungLayer GetLeitungLayer(string _NewLayerName)
        {
            // Names match case-insensitively by upper-casing both sides.
            clLeitungLayer _l = Find(_sl => _sl.LayerName.ToUpper() == _NewLayerName.ToUpper());
            if (_l == null)
            {
                _l = new clLeitungLayer();
                if (_NewLayerName != "")
                {
                    // Picks the smallest number not yet used; for example, existing numbers 1, 2
                    // and 4 give 3.
                    int _Nummer = 1;
                    while (Contains(_Nummer)) _Nummer++;
                    _l = new clLeitungLayer(_Nummer, _NewLayerName, 7, "");
                    Add(_l);
                    SaveToDrawing();
                }
            }
            return _l;
        }

        public void SaveToDrawing()
        {
            clLayerManagement.SetLayerSettingsToDrawing(this, DictKey);
        }
    }
}
