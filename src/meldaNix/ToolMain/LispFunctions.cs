/*
 * Registers AutoCAD commands and LISP functions for bolted flange joints, part insertion, Leitung
 * and basic layers, registry data, geometry helpers and a GAEB X81 export. The joint add, lookup,
 * drawing, parts-list, labelling, dialog and export entry points do their work only once
 * mInitialize reports that licensing has finished and succeeded. LISP results are built by hand
 * from ListBegin, key, DottedPair, value and ListEnd entries, which gives association lists. The
 * selection, lookup and basic-layer functions call CheckOrSetLayerVorgaben first, so layer
 * settings exist in the drawing before any layer is looked up or created. The static field _or
 * keeps the active marking between SetMarkierung and ResetMarkierung.
 */
using System;
using System.IO;
using WFS = System.Windows.Forms;

using System.Linq;

using System.Reflection; //for FieldInfo, MethodInfo
using System.Collections;
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;

using meldaNix.pxRegistry;

namespace meldaNix.ToolMain
{
    /// <summary>
    /// The instance methods are the entry points AutoCAD binds through their CommandMethod and
    /// LispFunction attributes. CheckOrSetLayerVorgaben, SetMarkierung and ResetMarkierung are
    /// static and need no instance.
    /// </summary>
    public class LispFunctions : acMain.acMain
    {

        /// <summary>
        /// Holds the object returned by Markierung.GetInstance while markings are active, and is
        /// null once ResetMarkierung has run. Because it is static, every instance of this class
        /// shares it, so the show and hide entry points act on the same marking.
        /// </summary>
        public static meldaNix.Schraubverbindung.Markierung _or = null;

        #region SCHRAUBVERBINDUNGEN
        /// <summary>
        /// Markiert die in der Zeichnung gespeicherten Schraubverbindungen
        /// </summary>
        [CommandMethod("px-SV-Show")]
        public void cmdSvShow()
        {
            // Reads the joint data stored in the drawing's dictionary and hands it to
            // SetMarkierung. That method clears any earlier marking and starts a new one only when
            // the data holds at least one entry.
            meldaNix.Schraubverbindung.acSvDatas x = meldaNix.Schraubverbindung.SVTool.ReadFromDictionary();
            SetMarkierung(x);
        }

        /// <summary>
        /// Has the same name as the command but is registered for LISP. The argument buffer is
        /// ignored and nothing is returned to the caller.
        /// </summary>
        [LispFunction("px-SV-Show")]
        public void torrinorSvShow(ResultBuffer _RBargs)
        {
            cmdSvShow();
        }

        /// <summary>
        /// Clears before it starts. An existing marking is reset with true when the new set is
        /// empty and with false otherwise. A nonempty set then restarts overruling on the instance
        /// from GetInstance. With an empty set nothing new starts and _or keeps its earlier
        /// reference, so a later ResetMarkierung still reaches it.
        /// </summary>
        public static void SetMarkierung(meldaNix.Schraubverbindung.acSvDatas _ToMarkGAEBIDs)
        {
            if (_or != null) _or.ResetOverrule(_ToMarkGAEBIDs.Count == 0);
            if (_ToMarkGAEBIDs.Count > 0)
            {
                _or = meldaNix.Schraubverbindung.Markierung.GetInstance;
                _or.StartOverruling(1, 3, _ToMarkGAEBIDs, 0.1, 5);
            }
        }

        [CommandMethod("px-SV-Hide")]
        public void torrinorSvHide()
        {
            ResetMarkierung();
        }

        /// <summary>
        /// Does nothing when no marking is active. Otherwise it resets with true and drops the
        /// reference, so the next SetMarkierung fetches the instance from GetInstance again.
        /// </summary>
        public static void ResetMarkierung()
        {
            if (_or != null)
            {
                _or.ResetOverrule(true);
                _or = null;
            }
        }

        /// <summary>
        /// Creates a GAEB IDs on the selected entities
        /// </summary>
        /// <param name="_RBargs">An ID and Entity ID or selection set.</param>
        [LispFunction("px-SV-Add")]
        public void torrinorSvAdd(ResultBuffer _RBargs)
        {
            ResultBuffer rb = new ResultBuffer();
            TypedValue tv = new TypedValue((int)LispDataType.Nil, -1);
            rb.Add(tv);

            // While licensing is still running, only an alert appears. When licensing has ended
            // unsuccessfully, the call does nothing, because there is no else branch that shows an
            // error here.
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {
                if (mInitialize._IsLizensiert)
                {
                    // Expects the ID as text, followed by a list of entity IDs that arrives
                    // flattened: (px-SV-Add "A" (list e1 e2)) gives Text, ListBegin, ObjectId,
                    // ObjectId, ListEnd. The length test of more than two guarantees that index 1
                    // exists before its type code is read.
                    TypedValue[] tva = _RBargs.AsArray();

                    if (tva.Length > 2)
                    {
                        if (tva[0].TypeCode == (int)LispDataType.Text & tva[1].TypeCode == (int)LispDataType.ListBegin)
                        {
                            string _id = (string)tva[0].Value;
                            ObjectIdCollection _coll = new ObjectIdCollection();

                            // Starts after the ListBegin at index 1 and stops before the last
                            // element, which is the closing ListEnd; for the five entries above, i
                            // takes the values 2 and 3. Entries that are not ObjectId are skipped,
                            // so a list without IDs still calls AddToDictionary, with an empty
                            // collection.
                            for (int i = 2; i < tva.Length - 1; i++)
                            {
                                if (tva[i].TypeCode == (int)LispDataType.ObjectId)
                                {
                                    _coll.Add((ObjectId)tva[i].Value);
                                }
                            }

                            meldaNix.Schraubverbindung.SVTool.AddToDictionary(_id, _coll);

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Holt die SV-Details für eine bestimmte Nennweite
        /// </summary>
        /// <param name="_RBargs"> DN, PN</param>
        /// <returns>Dictionary</returns>
        [LispFunction("px-SV-Get")]
        public ResultBuffer torrinorSvGet(ResultBuffer _RBargs)
        {
            // Starts as a single nil entry. This is what LISP receives while licensing runs, when
            // licensing failed, or when the argument count is not exactly two.
            ResultBuffer rb = new ResultBuffer();

            TypedValue tv = new TypedValue((int)LispDataType.Nil, -1);
            rb.Add(tv);
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
                return rb;
            }

            if (mInitialize._IsLizensiert)
            {
                TypedValue[] tvarr = _RBargs.AsArray();

                // Expects DN, then PN. Convert.ToInt32 accepts both LISP integers and reals. A
                // real is rounded to the nearest integer, with halves going to the even neighbour,
                // so 100.0 gives 100 and 62.5 gives 62.
                if (tvarr.Length == 2)
                {
                    int lDN = Convert.ToInt32(tvarr[0].Value);
                    int lPN = Convert.ToInt32(tvarr[1].Value);

                    // The flange entry found for DN and PN supplies Name. That Name is the key
                    // under which both the washer data and the joint data are then looked up.
                    meldaNix.FlanschSVData.Flansch_SV_Data fsvd = mInitialize._SVFlanschdatas.GetBy_DN_PN(lDN, lPN);
                    meldaNix.ScheibeData.Scheibe_Data scei = mInitialize._SCEdatas.GetBy_Name(fsvd.Name);
                    meldaNix.SVdata.Schraubverbindung_Data sv = mInitialize._SVdatas.GetBy_Name(fsvd.Name);

                    // A fresh buffer replaces the nil default. The result is one list of dotted
                    // pairs, (("NAME" . name) ("ANZAHL" . count) ...), which LISP can search with
                    // assoc. Of the two ListBegin entries below, the first opens that outer list
                    // and the second opens the NAME pair.
                    rb = new ResultBuffer();
                    TypedValue tvOpen = new TypedValue((int)LispDataType.ListBegin, -1);
                    rb.Add(tvOpen);
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "NAME"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Text     , fsvd.Name));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "ANZAHL"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    // ANZAHL goes out as a LISP integer. The lengths, the pitch and the washer
                    // thickness go out as reals, and the DIN designations as strings.
                    rb.Add(new TypedValue((int)LispDataType.Int16, fsvd.Anzahl));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "LOCHKREIS"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Double, fsvd.LockkreisDRM));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "L-MUTTER"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Double, sv.Mutter_Länge));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "L-SCHRAUBE"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    // The key L-SCHRAUBE carries Schraube_Länge_delta, while LMAX-SCHRAUBE carries
                    // Schraube_Länge_max. LISP code reading these keys receives those two
                    // properties.
                    rb.Add(new TypedValue((int)LispDataType.Double, sv.Schraube_Länge_delta));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "LMAX-SCHRAUBE"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Double, sv.Schraube_Länge_max));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "STEIGUNG"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Double, sv.Steigung));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "DIN-MUTTER"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Text     , sv.DIN_Mutter));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "DIN-SCHRAUBE"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Text     , sv.DIN_Schraube));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "L-SCHEIBE"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Double, scei.Dicke ));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    rb.Add(tvOpen);
                    rb.Add(new TypedValue((int)LispDataType.Text     , "DIN-SCHEIBE"));
                    rb.Add(new TypedValue((int)LispDataType.DottedPair , -1));
                    rb.Add(new TypedValue((int)LispDataType.Text     , scei.DIN));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));
                    // The last ListEnd closes the outer list opened first. Each pair above opens
                    // and closes itself, so adding or removing a key means adding or removing a
                    // whole group of four entries.
                    rb.Add(new TypedValue((int)LispDataType.ListEnd  , -1));

                }
            }

            return rb;
        }

        /// <summary>
        /// Zeichnet eine Schraubverbindung
        /// </summary>
        /// <param name="_RBargs">The args.</param>
        [LispFunction("px-DrawSchraubverbindung")]
        public void torrinorDrawSchraubverbindung(ResultBuffer _RBargs)
        {
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {
                if (mInitialize._IsLizensiert)
                {
                    // The first reflection pass over PXBauteilDatenSatz only finds which argument
                    // position carries the Kurzzeichen property. If the call has fewer arguments
                    // than that position, the code "BM" is kept. The code must be known before the
                    // second pass, because it selects which part type's properties are read.
                    TypedValue[] tva = _RBargs.AsArray();
                    string _Kurzzeichen = "BM";

                    System.Reflection.PropertyInfo[] _infos;
                    foreach (PropertyInfo _pInf in typeof(Daten.PXBauteilDatenSatz).GetProperties())
                    {
                        object[] _attributes = _pInf.GetCustomAttributes(true);
                        if (_attributes.Length > 0)
                        {
                            foreach (object _attr in _attributes)
                            {
                                if (_attr.GetType() == typeof(LispParameterPositionAttribute))
                                {
                                    int _lPos = ((LispParameterPositionAttribute)_attr).Position;
                                    if (_pInf.Name == "Kurzzeichen")
                                    {
                                        _Kurzzeichen = tva.Length > _lPos ? tva[_lPos].Value.ToString() : "BM";
                                    }
                                }
                                else if (_attr.GetType() == typeof(FilterAttribute))
                                {
                                    int _lPos = ((FilterAttribute)_attr).Position;
                                }
                            }
                        }
                    }

                    // Chooses the property set, ignoring case. BM and BMK both read PxMuffenbogen,
                    // BS reads PxSegmentbogen, and any other code falls back to
                    // PXBauteilDatenSatz. The code string itself is passed on without changing its
                    // case, so "bm" selects PxMuffenbogen but reaches PXBauteilDaten as "bm".
                    switch (_Kurzzeichen.ToUpper())
                    {
                        case "BM":
                            _infos = typeof(Daten.Bauteil.PxMuffenbogen).GetProperties();
                            break;
                        case "BMK":
                            _infos = typeof(Daten.Bauteil.PxMuffenbogen).GetProperties();
                            break;
                        case "BS":
                            _infos = typeof(Daten.Bauteil.PxSegmentbogen).GetProperties();
                            break;
                        default:
                            _infos = typeof(Daten.PXBauteilDatenSatz).GetProperties();
                            break;
                    }

                    // _filterInfo maps an argument position to the property tagged with
                    // LispParameterPositionAttribute; _filterInfo1 records which properties carry
                    // FilterAttribute. Dictionary.Add throws ArgumentException on a duplicate key,
                    // so two properties with the same argument position make this call fail.
                    Dictionary<int, PropertyInfo> _filterInfo = new Dictionary<int, PropertyInfo>();
                    Dictionary<PropertyInfo, int> _filterInfo1 = new Dictionary<PropertyInfo, int>();
                    foreach (PropertyInfo _pInf in _infos)
                    {
                        object[] _attributes = _pInf.GetCustomAttributes(true);
                        if (_attributes.Length > 0)
                        {
                            foreach (object _attr in _attributes)
                            {
                                if (_attr.GetType() == typeof(FilterAttribute))
                                {
                                    int _lPos = ((FilterAttribute)_attr).Position;
                                    _filterInfo1.Add(_pInf, _lPos);
                                }
                                else if (_attr.GetType() == typeof(LispParameterPositionAttribute))
                                {
                                    int _lPos = ((LispParameterPositionAttribute)_attr).Position;

                                    if (_pInf.Name == "Kurzzeichen")
                                    {
                                        // Reading Kurzzeichen again, from the chosen type's own
                                        // position, can replace the value from the first pass. The
                                        // switch is not run again, so the property set stays the
                                        // one already chosen.
                                        _Kurzzeichen = tva.Length > _lPos ? tva[_lPos].Value.ToString() : "BM";
                                    }

                                    _filterInfo.Add(_lPos, _pInf);
                                }
                            }
                        }
                    }

                    // Argument 0 must be the text ID. A value of another type throws
                    // InvalidCastException, and an empty array throws IndexOutOfRangeException.
                    string _ID = ((string)tva[0].Value);

                    Document _doc = Application.DocumentManager.MdiActiveDocument;

                    // Aktuelle Arbeitsdatenbank holen.
                    Database _db = HostApplicationServices.WorkingDatabase;

                    // Stored layer settings must exist before the four basic layers are resolved
                    // by their logical names. Each layer is created in the working database
                    // without becoming the current layer.
                    CheckOrSetLayerVorgaben();
                    pxLayer.clBasicLayer _lay1 = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Linien", "");
                    _lay1.CreateLayer(_db, false);

                    pxLayer.clBasicLayer _lay2 = pxLayer.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
                    _lay2.CreateLayer(_db, false);

                    pxLayer.clBasicLayer _lay3 = pxLayer.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
                    _lay3.CreateLayer(_db, false);

                    pxLayer.clBasicLayer _lay4 = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
                    _lay4.CreateLayer(_db, false);


                    // The part data object gets the code, the ID, the attribute set named in the
                    // registry object, the working database by reference and the four layers. It
                    // supplies default values in the loop below and is the object that runs the
                    // jig.
                    Daten.PXBauteilDaten _pxBTDt = new Daten.PXBauteilDaten(_Kurzzeichen,
                                                                            _ID,
                                                                            mInitialize._regObject.PARTS_ATTSATZ,
                                                                            ref _db,
                                                                            _lay1,
                                                                            _lay2,
                                                                            _lay3,
                                                                            _lay4);

                    Dictionary<PropertyInfo, object> _dictForDraw = new Dictionary<PropertyInfo, object>();

                    // Merges call arguments with defaults. For each positioned property, a present
                    // argument that is neither nil nor T is converted to the property type, but
                    // only when the property also carries FilterAttribute. A missing, nil or T
                    // argument takes its value from FilterAttributeHelper and the part data.
                    // Example: nil in tva[3] gets the computed value, while 45.0 there becomes 45
                    // for an int property.
                    foreach (KeyValuePair<int, PropertyInfo> _kvp in _filterInfo)
                    {
                        int _lPos = _kvp.Key;
                        PropertyInfo _pInfo = _kvp.Value;

                        if (tva.Length > _lPos && tva[_lPos].TypeCode != (int)LispDataType.Nil && tva[_lPos].TypeCode != (int)LispDataType.T_atom)
                        {
                            if (_filterInfo1.ContainsKey(_pInfo))
                            {
                                // Convert.ChangeType throws when the LISP value cannot become the
                                // property type; for example, text that does not parse as a
                                // number, going into a double property, raises FormatException.
                                _dictForDraw.Add(_pInfo, Convert.ChangeType(tva[_lPos].Value, _pInfo.PropertyType));
                            }
                        }
                        else
                        {

                            object _p = Daten.FilterAttributeHelper.FilterAttributeGetValue(_pInfo, _pxBTDt);
                            _dictForDraw.Add(_pInfo, _p);
                        }
                    }

                    // InsertJig receives only the merged values. Positioned properties that
                    // received an argument but lack FilterAttribute do not appear in the
                    // dictionary at all.
                    _pxBTDt.InsertJig(_doc, _dictForDraw);
                    return;
                }
                else
                {
                    // When licensing has failed, the license error is shown for _ToolName and
                    // nothing is drawn.
                    PrisaLor.License.showLicenseError(_ToolName);
                }
            }
        }
        /// <summary>
        /// Erstellt eine Stückliste der Schraubverbindungen ( Muttern, Unterlegscheiben, Scheiben, Schrauben )
        /// </summary>
        [CommandMethod("px-SV-Stk")]
        public void cmdSvStk()
        {
            // The command form builds the bolted-joint parts list and discards the returned list;
            // only the LISP form below passes it on.
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {
                if (mInitialize._IsLizensiert)
                {
                    meldaNix.Schraubverbindung.SVTool.CreateStückliste(true);
                }
            }
        }

        /// <summary>
        /// Erstellt eine Stückliste der Schraubverbindungen ( Muttern, Unterlegscheiben, Scheiben, Schrauben )
        /// </summary>
        /// <returns>Objekt mit Bauteilen</returns>
        [LispFunction("px-SV-Stk")]
        public ResultBuffer cmdSvStk(ResultBuffer _arg)
        {
            // There are three outcomes: null while licensing is still running, an empty buffer
            // when licensing failed, and otherwise one outer list holding one association list per
            // parts-list entry.
            ResultBuffer rb = new ResultBuffer();

            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
                return null;
            }
            else
            {

                if (mInitialize._IsLizensiert)
                {
                    meldaNix.SVdata.SV_Stückliste stk = meldaNix.Schraubverbindung.SVTool.CreateStückliste(true);
                    rb.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Each entry becomes a list of 21 dotted pairs with fixed keys. Only ANZ,
                    // BENENNUNG and NORM carry data; the other keys get empty strings.
                    // pxExportGEAB reads these keys: it needs BENENNUNG, DN1, HERSTELLER and ANZ,
                    // and leaves ANZ and BLKNAME out of the description.
                    foreach (meldaNix.SVdata.stkDS sr in stk)
                    {
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "ANZ"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        // The count goes out as text, so 4 becomes "4"; pxExportGEAB turns it back
                        // into a number with Convert.ToInt16.
                        rb.Add(new TypedValue((int)LispDataType.Text, sr.Anzahl.ToString()));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "BENENNUNG"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));

                        // Compares exact types: only entries whose runtime type is stkSchraube get
                        // their length appended. TypeName "A", Name "M16" and Länge 60 give "A,
                        // M16x60". A type derived from stkSchraube would take the else branch.
                        if (sr.GetType() == typeof(meldaNix.SVdata.stkSchraube))
                        {
                            rb.Add(new TypedValue((int)LispDataType.Text, sr.TypeName + ", " + sr.Name + "x" + ((meldaNix.SVdata.stkSchraube)sr).Länge.ToString()));
                        }
                        else
                        {
                            rb.Add(new TypedValue((int)LispDataType.Text, sr.TypeName + ", " + sr.Name));
                        }
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "LAENGE1"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "DN1"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "DN2"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "PN"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "NORM"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, sr.DIN));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "WERKSTOFF"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "MKL"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "S1"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "S2"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "DA1"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "DA2"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "HERSTELLER"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "BESTELLNR"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "GEWICHT"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "E-NUMMER"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "FREI1"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "FREI2"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "FREI3"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        rb.Add(new TypedValue((int)LispDataType.Text, "BLKNAME"));
                        rb.Add(new TypedValue((int)LispDataType.DottedPair));
                        rb.Add(new TypedValue((int)LispDataType.Text, ""));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                    // Closes the outer list. With an empty parts list the result is a ListBegin
                    // followed by a ListEnd, an empty list, which LISP reads as nil.
                    rb.Add(new TypedValue((int)LispDataType.ListEnd));
                }
            }

            return rb;

        }

        /// <summary>
        /// Beschriftung der Schraubverbindungen
        /// </summary>

        [CommandMethod("px-sv-beschriften", CommandFlags.NoTileMode)]
        public void cmdSvBeschriften()
        {
            // CommandFlags.NoTileMode keeps AutoCAD from running this command while TILEMODE is 1.
            // The labelling itself happens in SVTool.Beschriftung once licensing has succeeded.
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {
                if (mInitialize._IsLizensiert)
                {
                    meldaNix.Schraubverbindung.SVTool.Beschriftung();

                }
            }
        }
        #endregion

        #region Einzelelemente  --  Exe
        /// <summary>
        /// Zeichnet einen Muffenbogen an der Lisp Insertion-Point ( BM - gebogen, BMK - gebogen + kleine), macht dynamische Einfügung ( Eigenschaften ) 
        /// </summary>
        /// <param name="_RBargs">The args.</param>
        [LispFunction("px-DrawMuffenBogenDynamic")]
        public void torrinorDrawMuffenBogenDynamic(ResultBuffer _RBargs)
        {
            // Takes the same steps as torrinorDrawSchraubverbindung: find the Kurzzeichen, choose
            // the property set, map argument positions, create the basic layers, merge arguments
            // with defaults and run the jig. A change to that flow has to be made in both methods
            // to keep them alike.
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {
                if (mInitialize._IsLizensiert)
                {
                    // Kurzzeichen defaults to "BM" when the call is shorter than its argument
                    // position.
                    TypedValue[] tva = _RBargs.AsArray();
                    string _Kurzzeichen = "BM";

                    System.Reflection.PropertyInfo[] _infos;
                    foreach (PropertyInfo _pInf in typeof(Daten.PXBauteilDatenSatz).GetProperties())
                    {
                        object[] _attributes = _pInf.GetCustomAttributes(true);
                        if (_attributes.Length > 0)
                        {
                            foreach (object _attr in _attributes)
                            {
                                if (_attr.GetType() == typeof(FilterAttribute))
                                {
                                    int _lPos = ((FilterAttribute)_attr).Position;
                                    
                                }
                                else if (_attr.GetType() == typeof(LispParameterPositionAttribute))
                                {
                                    int _lPos = ((LispParameterPositionAttribute)_attr).Position;
                                    if (_pInf.Name == "Kurzzeichen")
                                    {
                                        _Kurzzeichen = tva.Length > _lPos ? tva[_lPos].Value.ToString() : "BM";
                                    }
                                
                                }

                            }
                        }
                    }

                    // BM and BMK share the PxMuffenbogen property set. The code string itself is
                    // passed unchanged to PXBauteilDaten.
                    switch (_Kurzzeichen.ToUpper())
                    {
                        case "BM":
                            _infos = typeof(Daten.Bauteil.PxMuffenbogen).GetProperties();
                            break;
                        case "BMK":
                            _infos = typeof(Daten.Bauteil.PxMuffenbogen).GetProperties();
                            break;
                        case "BS":
                            _infos = typeof(Daten.Bauteil.PxSegmentbogen).GetProperties();
                            break;
                        default:
                            _infos = typeof(Daten.PXBauteilDatenSatz).GetProperties();
                            break;
                    }

                    // These are the same two maps as in torrinorDrawSchraubverbindung. Two
                    // properties with the same position throw ArgumentException from
                    // Dictionary.Add.
                    Dictionary<int, PropertyInfo> _filterInfo = new Dictionary<int, PropertyInfo>();
                    Dictionary<PropertyInfo, int> _filterInfo1 = new Dictionary<PropertyInfo, int>();
                    foreach (PropertyInfo _pInf in _infos)
                    {
                        object[] _attributes = _pInf.GetCustomAttributes(true);
                        if (_attributes.Length > 0)
                        {
                            foreach (object _attr in _attributes)
                            {
                                if (_attr.GetType() == typeof(FilterAttribute))
                                {
                                    int _lPos = ((FilterAttribute)_attr).Position;
                                    _filterInfo1.Add(_pInf, _lPos);
                                }
                                else if (_attr.GetType() == typeof(LispParameterPositionAttribute))
                                {
                                    int _lPos = ((LispParameterPositionAttribute)_attr).Position;

                                    if (_pInf.Name == "Kurzzeichen")
                                    {
                                        _Kurzzeichen = tva.Length > _lPos ? tva[_lPos].Value.ToString() : "BM";
                                    }

                                    _filterInfo.Add(_lPos, _pInf);
                                }
                            }
                        }
                    }
                    // Argument 0 must be the text ID; any other type fails the cast.
                    string _ID = ((string)tva[0].Value);

                    Document _doc = Application.DocumentManager.MdiActiveDocument;

                    // Aktuelle Arbeitsdatenbank holen.
                    Database _db = HostApplicationServices.WorkingDatabase;

                    CheckOrSetLayerVorgaben();
                    pxLayer.clBasicLayer _lay1 = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Linien" ,"");
                    _lay1.CreateLayer(_db,false);

                    pxLayer.clBasicLayer _lay2 = pxLayer.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
                    _lay2.CreateLayer(_db, false);

                    pxLayer.clBasicLayer _lay3 = pxLayer.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
                    _lay3.CreateLayer(_db, false);

                    pxLayer.clBasicLayer _lay4 = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
                    _lay4.CreateLayer(_db, false);


                    Daten.PXBauteilDaten _pxBTDt = new Daten.PXBauteilDaten(_Kurzzeichen,
                                                                            _ID,
                                                                            mInitialize._regObject.PARTS_ATTSATZ,
                                                                            ref _db,
                                                                            _lay1,
                                                                            _lay2,
                                                                            _lay3,
                                                                            _lay4);

                    Dictionary<PropertyInfo, object> _dictForDraw = new Dictionary<PropertyInfo, object>();

                    // A value given in the call is used only if the property carries
                    // FilterAttribute. A missing, nil or T argument falls back to
                    // FilterAttributeHelper, so passing T asks for the computed default just as
                    // nil does.
                    foreach (KeyValuePair<int, PropertyInfo> _kvp in _filterInfo)
                    {
                        int _lPos = _kvp.Key;
                        PropertyInfo _pInfo = _kvp.Value;

                        if (tva.Length > _lPos && tva[_lPos].TypeCode != (int)LispDataType.Nil && tva[_lPos].TypeCode != (int)LispDataType.T_atom)
                        {
                            if (_filterInfo1.ContainsKey(_pInfo))
                            {
                                _dictForDraw.Add(_pInfo, Convert.ChangeType(tva[_lPos].Value, _pInfo.PropertyType));
                            }
                        }
                        else
                        {

                            object _p = Daten.FilterAttributeHelper.FilterAttributeGetValue(_pInfo, _pxBTDt);
                            _dictForDraw.Add(_pInfo, _p);
                        }
                    }

                    // The jig places the part interactively with the merged values; nothing is
                    // returned to LISP.
                    _pxBTDt.InsertJig( _doc,  _dictForDraw);
                    
                }
                else
                {
                    PrisaLor.License.showLicenseError(_ToolName);
                }
            }
        }

        /// <summary>
        /// Pads the number to at least two digits after the registry prefix. With PREFIX "L", 3
        /// gives "L03", 12 gives "L12" and 123 gives "L123", since PadLeft never shortens.
        /// </summary>
        private string CreateLayerNameByStandard(int _nr)
        {
            return mInitialize._regObject.PREFIX + _nr.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// Makes sure the drawing holds both layer lists. When no Leitung layers are stored, they
        /// are rebuilt from the registry object's properties and saved, and the six basic layers
        /// are appended from the registry and saved. Separately, a basic list with fewer than six
        /// entries gets Mittellinien appended and is saved again.
        /// </summary>
        internal static void CheckOrSetLayerVorgaben()
        {
            // Both lists are read from the drawing under the keys PXBASICLAYERS and
            // PXLEITUNGLAYERS. Additions to lst stay in memory until SaveToDrawing runs.
            List<pxLayer.clBasicLayer> lst = pxLayer.clLayerManagement.GetBasicLayerSettingsFromDrawing("PXBASICLAYERS");
            List<pxLayer.clLeitungLayer> lstPX = pxLayer.clLayerManagement.GetLayerSettingsFromDrawing("PXLEITUNGLAYERS");

            if (lstPX.Count == 0)
            {
                string _Prefix = ((string)mInitialize._regObject.PREFIX);

                // Layer numbers come from the property names of PX_RegistryRead. Names starting
                // with COL0 or COL1, compared in upper case, are split at L: "COL05" gives "CO"
                // and "05", while ColINSERT does not match. Names such as COL20 do not match
                // either.
                PropertyInfo[] _infos = typeof(PX_RegistryRead).GetProperties();
                List<string> _Liste = new List<string>();
                foreach (PropertyInfo _info in _infos)
                {

                    if (_info.Name.ToUpper().StartsWith("COL0") | _info.Name.ToUpper().StartsWith("COL1"))
                    {
                        string[] _strInfo = _info.Name.ToUpper().Split('L');

                        _Liste.Add(_strInfo[1]);
                    }


                }

                int _LayerNumber;

                foreach (string _nr in _Liste)
                {
                    // Convert.ToUInt16 turns "05" into 5; a suffix that is not numeric throws
                    // FormatException.
                    _LayerNumber = Convert.ToUInt16(_nr);

                    string _LayerName = "";
                    string _LayerDescription = "";
                    int _LayerColor = int.MaxValue;

                    // For each number, the properties are scanned again for its color, name and
                    // description. LTGLAYNAME05 split at E, and LTGLAYDESCR05 split at R, both
                    // leave "05" as the second part, because E and R occur only as the last letter
                    // of those prefixes. That part is then compared numerically with the layer
                    // number.
                    foreach (PropertyInfo _info in _infos)
                    {

                        if (_info.Name.ToUpper().StartsWith("COL0") | _info.Name.ToUpper().StartsWith("COL1"))
                        {
                            string[] _strInfo = _info.Name.ToUpper().Split('L');

                            if (Convert.ToInt16(_strInfo[1]) == _LayerNumber)
                            {
                                // The value read must be a boxed int for this cast to succeed.
                                _LayerColor = (int)_info.GetValue(mInitialize._regObject, null);
                            }
                        }
                        else if (_info.Name.ToUpper().StartsWith("LTGLAYNAME0") | _info.Name.ToUpper().StartsWith("LTGLAYNAME1"))
                        {
                            string[] _strInfo = _info.Name.ToUpper().Split('E');

                            if (Convert.ToInt16(_strInfo[1]) == _LayerNumber)
                            {
                                _LayerName = (string)_info.GetValue(mInitialize._regObject, null);
                            }
                        }
                        else if (_info.Name.ToUpper().StartsWith("LTGLAYDESCR0") | _info.Name.ToUpper().StartsWith("LTGLAYDESCR1"))
                        {
                            string[] _strInfo = _info.Name.ToUpper().Split('R');

                            if (Convert.ToInt16(_strInfo[1]) == _LayerNumber)
                            {
                                _LayerDescription = (string)_info.GetValue(mInitialize._regObject, null);
                            }
                        }
                    }

                    // int.MaxValue marks that no color was found. A number is added only when it
                    // has both a color and a non-empty name; the description may stay empty.
                    if (_LayerColor < int.MaxValue && _LayerName != "")
                    {
                        lstPX.Add(new pxLayer.clLeitungLayer(_LayerNumber, _LayerName, _LayerColor, _LayerDescription));
                    }
                }
                
                // All collected Leitung layers, including any already read from the drawing, are
                // written back together in one collection through SaveToDrawing.
                pxLayer.clLeitungLayersCollection _pLayers = new pxLayer.clLeitungLayersCollection();

                foreach (pxLayer.clLeitungLayer _pl in lstPX)
                {
                    _pLayers.Add(_pl);
                }

                _pLayers.SaveToDrawing();

                // The six basic layers pair a logical name, as used in lookups like
                // cmdGetBasicLayer("ISO-Linien", ""), with the registry's layer name and color.
                // They are appended after whatever basic entries were already stored.
                lst.Add(new pxLayer.clBasicLayer("Blöcke", mInitialize._regObject.INSERT_LAYER, System.Convert.ToInt32(mInitialize._regObject.ColINSERT)));
                lst.Add(new pxLayer.clBasicLayer("Mittellinien", mInitialize._regObject.MITTE_LAYER, System.Convert.ToInt32(mInitialize._regObject.ColMITTE)));
                lst.Add(new pxLayer.clBasicLayer("ISO-Linien", mInitialize._regObject.LINE_LAYER, System.Convert.ToInt32(mInitialize._regObject.ColLINE)));
                lst.Add(new pxLayer.clBasicLayer("ISO-Kreise", mInitialize._regObject.CIRCLE_LAYER, System.Convert.ToInt32(mInitialize._regObject.ColCIRCLE)));
                lst.Add(new pxLayer.clBasicLayer("3D-Geometrie", mInitialize._regObject.D3_LAYER, System.Convert.ToInt32(mInitialize._regObject.Col3D)));
                lst.Add(new pxLayer.clBasicLayer("Hilfspunkte", mInitialize._regObject.POINT_LAYER, System.Convert.ToInt32(mInitialize._regObject.ColHelpPoint)));

                pxLayer.clBasicLayersCollection _BasicLayers = new pxLayer.clBasicLayersCollection();

                foreach (pxLayer.clBasicLayer _pl in lst)
                {

                    _BasicLayers.Add(_pl);
                }

                _BasicLayers.SaveToDrawing();

               
            }

            // This check is also reached after the block above, where the six appended entries
            // already satisfy the count. Otherwise a stored list with, say, five entries gets
            // Mittellinien appended and grows to six; this one entry is the only one added,
            // whatever the count.
            if (lst.Count < 6)
            {
                lst.Add(new pxLayer.clBasicLayer("Mittellinien", mInitialize._regObject.MITTE_LAYER, System.Convert.ToInt32(mInitialize._regObject.ColMITTE)));

                pxLayer.clBasicLayersCollection _BasicLayers = new pxLayer.clBasicLayersCollection();

                foreach (pxLayer.clBasicLayer _pl in lst)
                {

                    _BasicLayers.Add(_pl);
                }

                _BasicLayers.SaveToDrawing();
            }

        }
        #endregion

        #region Setzt den Layer nach PipeXpress Norm 
        /// <summary>
        /// Gets the or create leitung layer.
        /// </summary>
        /// <param name="_rb">The _rb.</param>
        /// <returns>Layername</returns>
        [LispFunction("pxCreateLeitungLayerByName")]
        public string pxCreateLeitungLayer(ResultBuffer _rb)
        {
            // With exactly one argument, it is taken as the layer name, and a non-text value fails
            // the cast. Any other count passes an empty name to cmdGetLayer. Returns the name of
            // the layer that cmdGetLayer resolves.
            string _LayerName = "";
            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;

            switch (_tvarrlen)
            {
                case 1:
                    _LayerName = (string)tvarr[0].Value;
                    break;
                default:
                    break;     
            }

            pxLayer.clLeitungLayer _retLayer = pxLayer.clLayerManagement.cmdGetLayer(_LayerName);

            return _retLayer.LayerName;
        }
        #endregion

        #region Baut eine Dropdown-Liste für Pumpenstulpen

        [LispFunction("PX-PunmpeDialog")]
        public ResultBuffer PX_PunmpeDialog(ResultBuffer _args)
        {
            // Starts empty, and LISP receives this empty buffer while licensing runs or after it
            // failed. With a licence, the pump dialog runs and its hashtable is converted; a null
            // or empty result yields nil instead.
            ResultBuffer rb = new ResultBuffer();

            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {

                if (mInitialize._IsLizensiert)
                {

                    System.Collections.Hashtable hst = meldaNix.pxPumpe.pxPumpeDialog.PumpeDoit();

                    if (hst != null && hst.Count > 0)
                    {
                        rb = meldaNix.pxHelper.PipeHelperClass._DatenToResultBuffer(hst);
                    }
                    else
                    {
                        TypedValue tv = new TypedValue((int)LispDataType.Nil);
                        rb.Add(tv);
                    }

                    
                }
                else
                {
                    meldaNix.PrisaLor.License.showLicenseError(_ToolName);  
                    
                }

            }

            return rb;

        }

        #endregion

        #region Global: Check pipeXpress licence vorhanden - 26.02.2020
        /// <summary>
        /// Check LIzensierung für diverse Bauteil ...
        /// </summary>
        /// <param name="_args">The _args.</param>
        /// <returns>1 = wenn jaaaa; 0 = wenn nein;</returns>
        [LispFunction("WSP-CHECK-LICENCE")]
        public bool WSPcheckLicence(ResultBuffer _args)
        {

            // Returns true only when licensing has finished successfully. While it runs, an alert
            // is shown and false is returned; when it failed, the license error appears and false
            // is returned. LISP sees true as T and false as nil.
            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
                return false;
            }

            if (mInitialize._IsLizensiert)
            {
                return true;
            }
            else
            {
                PrisaLor.License.showLicenseError(_ToolName);
            }
            return false;           
        }
        #endregion

        #region Global: Get pipeXpress version - 11.05.2020
        /// <summary>
        /// Get Version von pipeXPRESS  !!!
        /// </summary>
        /// <param name="_args">The _args.</param>
        /// <returns>string mit Version</returns>
        [LispFunction("WSP-GET-VERSION")]
        public string WSPgetVersion(ResultBuffer _args)
        {
            return string.Format("Build {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }
        #endregion

        #region Global: Ermittelt Werte aus der Registrierung
        /// <summary>
        /// Liefert die Werte aus der pipeXpress-Registrierung
        /// </summary>
        /// <param name="_args">The _args.</param>
        /// <returns>Lisp-Liste mit den Registrierungsdaten</returns>
        [LispFunction("WSP-GET-REGDATA")]
        public ResultBuffer GetRegListe(ResultBuffer _args)
        {
            // Builds its own PX_RegistryRead for mInitialize._pipeVersion rather than reading
            // mInitialize._regObject.
            PX_RegistryRead _reg = new PX_RegistryRead(mInitialize._pipeVersion);

            ResultBuffer res = new ResultBuffer();

            //MKL- Daten
            TypedValue resS = new TypedValue(Convert.ToInt32(LispDataType.ListBegin), -1);
            // resS opens a list, resL marks the dot of a dotted pair and resO closes a list. Each
            // section becomes (NAME . ((KEY . value) ...)), which LISP reads as (NAME (KEY .
            // value) ...), so (cdr (assoc "CUI" data)) gives that section's pairs. All values are
            // sent as text.
            TypedValue resL = new TypedValue(Convert.ToInt32(LispDataType.DottedPair), -1);
            TypedValue resO = new TypedValue(Convert.ToInt32(LispDataType.ListEnd), -1);
            // The first resS opens the outer list that holds every section; the last resO at the
            // end closes it. The second resS opens the MKL section pair.
            res.Add(resS);
            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "MKL"));

            res.Add(resL);
            res.Add(resS);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "FILE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.MKL_FILE));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LISP"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.MKL_LISP));
            res.Add(resO);

            // Two closings end a section: the first closes its list of key pairs, the second
            // closes the section's own dotted pair.
            res.Add(resO);
            res.Add(resO);


            //toolbar - Abschnitt ***
            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "CUI"));
            res.Add(resL);
            // Here, as in MKL and the sections after it, the two resS entries open the key-pair
            // list and then the first key pair.
            res.Add(resS);
            res.Add(resS);

            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "TYP"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.CUI_TYP));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LOCAL"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.CUI_LOCAL));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "NETWORK"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.CUI_NETWORK));
            res.Add(resO);

            res.Add(resO);
            res.Add(resO);

            //Bauteileinfügung - PARTS ***
            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "PARTS"));
            res.Add(resL);
            res.Add(resS);
            res.Add(resS);

            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "BAUTEILE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PARTS_BAUTEILE));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "ATTSATZ"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PARTS_ATTSATZ));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "STLBLOCK"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PARTS_STLBLOCK));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "STLTITLE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PARTS_STLTITLE));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "STLXLSVORLAGE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PARTS_STLXLSVORLAGE));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "STARTSPALTE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.STARTSPALTE));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "STARTZEILE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.STARTZEILE));
            res.Add(resO);

            res.Add(resO);                              // Abschnitt
            res.Add(resO);                              // Abschnitt

            //Plotvorlagen - BMPPLOTT ***
            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "BMPPLOTT"));
            res.Add(resL);
            res.Add(resS);
            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "PATH"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.BMPPLOTT));
            res.Add(resO);
            res.Add(resO);                              // Abschnitt
            res.Add(resO);                              // Abschnitt

            // Bereich  [LEITUNG_XX]
            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LEITUNG"));
            res.Add(resL);
            res.Add(resS);

            // Adds one pair per registry layer. The key is the number with two digits, so 5 gives
            // "05". The value is its ARGB color converted to a color index and sent as text.
            foreach (PX_RegLayer _rL in _reg.RegLayers)
            {
                res.Add(resS);
                res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _rL.Nummer.ToString("00")));
                res.Add(resL);
                res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(_rL.Color)).ToString()));
                res.Add(resO);
            }

            res.Add(resO);
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "ATTRIBUTE"));
            res.Add(resL);
            res.Add(resS);
            res.Add(resS);

            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "BENENNUNG"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.BENENNUNG));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LAENGE"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.LAENGE));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LTGNR"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.LTGNR));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "DN"));
            res.Add(resL);
            // The key DN carries the registry value DN1, and E-NUMMER further down carries
            // ENUMMER.
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.DN1));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "DN2"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.DN2));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "PN"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PN));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "NORM"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.NORM));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "WERKSTOFF"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.WERKSTOFF));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "MKL"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.MKL));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "S1"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.S1));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "S2"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.S2));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "DA1"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.DA1));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "DA2"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.DA2));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "HERSTELLER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.HERSTELLER));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "BESTELLNR"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.BESTELLNR));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "GEWICHT"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.GEWICHT));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "FREI1"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.FREI1));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "E-NUMMER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.ENUMMER));
            res.Add(resO);

            res.Add(resO);
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LAYER_OBJEKT"));
            res.Add(resL);
            res.Add(resS);
            res.Add(resS);

            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "INSERT_LAYER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.INSERT_LAYER));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "INSERT_COLOR"));
            res.Add(resL);
            // Colors are converted from ARGB to a color index with GetColorIndexByARGB and sent as
            // text, like the layer names.
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(_reg.ColINSERT)).ToString()));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LINE_LAYER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.LINE_LAYER));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LINE_COLOR"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(_reg.ColLINE)).ToString()));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "3D_LAYER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.D3_LAYER));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "3D_COLOR"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(_reg.Col3D)).ToString()));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "CIRCLE_LAYER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.CIRCLE_LAYER));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "CIRCLE_COLOR"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(_reg.ColCIRCLE)).ToString()));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "POINT_LAYER"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.POINT_LAYER));
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "POINT_COLOR"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), meldaNix.pxHelper.PipeHelperClass.GetColorIndexByARGB(System.Convert.ToInt32(_reg.ColHelpPoint)).ToString()));
            res.Add(resO);

            res.Add(resO);
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "LAYER_LEITUNG"));
            res.Add(resL);
            res.Add(resS);
            res.Add(resS);

            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "PREFIX"));
            res.Add(resL);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _reg.PREFIX));
            res.Add(resO);

            res.Add(resO);
            res.Add(resO);

            res.Add(resS);
            res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), "MKLDATEN"));
            res.Add(resL);
            res.Add(resS);
            // Nested hashtables become nested lists: ("MKLDATEN" (key1 (k . v) ...) (key2 ...)).
            // Hashtable enumeration order is not defined, so sections and pairs may come in any
            // order. Every inner value is cast to string, and a non-string value throws
            // InvalidCastException.
            foreach (string _key in _reg.MKLausReg.Keys)
            {
                res.Add(resS);
                res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _key));
                res.Add(resL);
                res.Add(resS);

                Hashtable _ht = (Hashtable)_reg.MKLausReg[_key];

                foreach (string _key1 in _ht.Keys)
                {
                    res.Add(resS);
                    res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), _key1));
                    res.Add(resL);
                    res.Add(new TypedValue(Convert.ToInt32(LispDataType.Text), (string)_ht[_key1]));
                    res.Add(resO);
                }
                res.Add(resO);
                res.Add(resO);
            }
            // Closes the MKLDATEN pair list, then the MKLDATEN pair, and finally the outer list
            // opened first.
            res.Add(resO);
            res.Add(resO);
            res.Add(resO);
            return res;
        }

    #endregion

    #region Lisp Layer umschalten
    /// <summary>
    /// Setzt Leitungslayer
    /// </summary>
    /// <param name="_rb">The _rb.</param>
    /// <returns>Layer-Name oder leer</returns>
    [LispFunction("pxSetLeitungLayer")]
        public string pxSetLeitungLayer(ResultBuffer _rb)
        {
            // One argument fills _NennweiteInt; a second adds a base layer name. Any other count
            // leaves -1 and an empty name for cmdGetLayer. Convert.ToInt16 rounds a real, and
            // values outside the short range throw OverflowException.
            string _baseLayer = "";
            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;
            int _NennweiteInt = -1;

            switch (_tvarrlen)
            {
                case 1:
                    _NennweiteInt = System.Convert.ToInt16(tvarr[0].Value);
                    break;
                case 2:
                    _NennweiteInt = System.Convert.ToInt16(tvarr[0].Value);
                    _baseLayer = (string)tvarr[1].Value;
                    break;
                default:
                    break;

            }

            pxLayer.clLeitungLayer _retLayer =  pxLayer.clLayerManagement.cmdGetLayer(_NennweiteInt,_baseLayer);

            // The layer found is reduced to its PXLeitungNummer, which cmdGetSetLeitungLay turns
            // into the returned string.
            return pxLayer.clLayerManagement.cmdGetSetLeitungLay(_retLayer.PXLeitungNummer);

        }
        /// <summary>
        /// Sets the or create leitung layer.
        /// </summary>
        /// <param name="_rb">The _rb.</param>
        /// <returns>Leitungsnummer</returns>
        [LispFunction("pxSelectLeitung")]
        public int pxSelectLeitung(ResultBuffer _rb)
        {
            // Datenbank-Objekt anzeigen, updaten, wenn notwendig
            acMain.acMain._myInit();

            // Layer-baseGet ggf. Bereich einrichten in Datenbank...
            CheckOrSetLayerVorgaben();
            // Defaults to Leitung number 1. GetLeitungLayer is called with 1 when there are no
            // arguments, or with the given number when there is one. A result of -1 skips the
            // layer switch and is returned as it is.
            int _LayerNummer = 1;

            // A LISP call without arguments can arrive with a null buffer; replacing it with an
            // empty one sends that call to case 0.
            if (null == _rb)
            {
                _rb = new ResultBuffer();
            }

            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;

            string _LayerName = CreateLayerNameByStandard(1);


            switch (_tvarrlen)
            {
                case 0:
                    _LayerNummer = pxLayer.clLayerManagement.GetLeitungLayer(1);
                    break;
                case 1:
                    // Only a LISP integer replaces the default; a real such as 3.0 is ignored and
                    // number 1 is used.
                    if (tvarr[0].TypeCode == (int)LispDataType.Int16)
                    {
                        _LayerNummer = System.Convert.ToInt16(tvarr[0].Value);
                    }

                    // Layername bestimmen 
                    _LayerName = CreateLayerNameByStandard(_LayerNummer);
                    _LayerNummer = pxLayer.clLayerManagement.GetLeitungLayer(_LayerNummer);
                    break;
                default:
                    break;
            }

            // For a valid number, the name is built from the prefix, so 3 gives PREFIX + "03". The
            // layer is then resolved through cmdGetLayer, echoed to the command line as number,
            // name and description, and made current. The number returned is the resolved layer's
            // PXLeitungNummer.
            if (_LayerNummer != -1)
            {
                _LayerName = CreateLayerNameByStandard(_LayerNummer);

                pxLayer.clLeitungLayer _retLayer = pxLayer.clLayerManagement.cmdGetLayer( _LayerNummer , _LayerName);
                _LayerNummer = _retLayer.PXLeitungNummer;

                mInitialize._ed.WriteMessage("\n" + _retLayer.PXLeitungNummer.ToString() + " - " + _retLayer.LayerName + " (" + _retLayer.LayerDescription + ")");
                _retLayer.SetToCurrentLayer(mInitialize._db);
            }

            return _LayerNummer;

        }
        /// <summary>
        /// Gets the or create leitung layer.
        /// </summary>
        /// <param name="_rb">The _rb.</param>
        /// <returns>Layername</returns>
        [LispFunction("pxGetOrCreateLeitungLayer")]
        public string pxGetOrCreateLeitungLayer(ResultBuffer _rb)
        {
            // Datenbank-Objekt anzeigen, updaten, wenn notwendig
            acMain.acMain._myInit();

            // Layer-baseGet ggf. Bereich einrichten in Datenbank...
            CheckOrSetLayerVorgaben();
            // Works like pxSelectLeitung, with two differences: a single integer argument is used
            // directly as the number, without going through GetLeitungLayer, and the return value
            // is the layer name.
            int _LayerNummer = 1;

            if (null == _rb)
            {
                _rb = new ResultBuffer();
            }

            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;

            string _LayerName = CreateLayerNameByStandard(1);


            switch (_tvarrlen)
            {
                case 0:
                    _LayerNummer = pxLayer.clLayerManagement.GetLeitungLayer(1);
                    break;
                case 1:
                    if (tvarr[0].TypeCode == (int)LispDataType.Int16)
                    {
                        _LayerNummer = System.Convert.ToInt16(tvarr[0].Value);
                    }
                    break;
                default:
                    break;
            }

            // Returns null, which LISP sees as nil, only when the number is -1. That value can
            // come from GetLeitungLayer in the no-argument case or from an explicit -1 argument.
            if (_LayerNummer != -1)
            {
                _LayerName = CreateLayerNameByStandard(_LayerNummer);

                pxLayer.clLeitungLayer _retLayer = pxLayer.clLayerManagement.cmdGetLayer(_LayerNummer, _LayerName);
                _LayerNummer = _retLayer.PXLeitungNummer;

                mInitialize._ed.WriteMessage("\n" + _retLayer.PXLeitungNummer.ToString() + " - " + _retLayer.LayerName + " (" + _retLayer.LayerDescription + ")");
                _retLayer.SetToCurrentLayer(mInitialize._db);

                return _retLayer.LayerName;
            }

            return null;
        }
        /// <summary>
        /// Ermittelt die Leitungsnummer zu einem Layernamen.
        /// </summary>
        /// <param name="_rb">The _rb.</param>
        /// <returns>Leitungsnummer</returns>
        [LispFunction("pxGetLeitungLayerByName")]
        public int pxGetLeitungLayerByName(ResultBuffer _rb)
        {
            // Datenbank-Objekt anzeigen, updaten, wenn notwendig
            acMain.acMain._myInit();

            // Layer-baseGet ggf. Bereich einrichten in Datenbank...
            CheckOrSetLayerVorgaben();
            // Returns 1 unless exactly one text argument is given. In that case the result is the
            // PXLeitungNummer of the layer cmdGetLayer finds for that name.
            int _LayerNummer = 1;

            if (null == _rb)
            {
                _rb = new ResultBuffer();
            }

            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;

            string _LayerName = CreateLayerNameByStandard(1);

            switch (_tvarrlen)
            {
                case 1:
                    if (tvarr[0].TypeCode == (int)LispDataType.Text)
                    {
                        _LayerNummer = pxLayer.clLayerManagement.cmdGetLayer( (System.Convert.ToString(tvarr[0].Value))).PXLeitungNummer;
                    }
                    break;
                default:
                    break;
            }

            return _LayerNummer;

        }

        /// <summary>
        /// Gets the or create leitung layer.
        /// </summary>
        /// <param name="_rb">The _rb.</param>
        /// <returns>Layername</returns>
        [LispFunction("pxGetBasicLayer")]
        public string pxGetBasicLayer(ResultBuffer _rb)
        {
            // Looks up or creates the basic layer without making it current;
            // pxGetOrCreateBasicLayer is the variant that makes it current.
            return pxGetBasicLayer(_rb,false);
        }
    

        [LispFunction("pxGetBasicLayerColor")]
        public int pxGetBasicLayerColor(ResultBuffer _rb)
        {
            return pxGetBasicLayerColor(_rb, false);
        }

        /// <summary>
        /// Handles arguments like the private pxGetBasicLayer: a logical base name and an optional
        /// prefix, with empty strings for any other count. The layer is created if needed, and its
        /// Color is returned as stored on the layer object.
        /// </summary>
        private int pxGetBasicLayerColor(ResultBuffer _rb, bool _SetToCurrent)
        {
            acMain.acMain._myInit();

            // Layer-baseGet ggf. Bereich einrichten in Datenbank...
            CheckOrSetLayerVorgaben();

            string _Basename = "";
            string _prefix = "";

            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;

            switch (_tvarrlen)
            {
                case 1:
                    _Basename = System.Convert.ToString(tvarr[0].Value);
                    break;
                case 2:

                    _Basename = System.Convert.ToString(tvarr[0].Value);
                    _prefix = System.Convert.ToString(tvarr[1].Value);
                    break;
                default:
                    break;

            }

            pxLayer.clBasicLayer _retLayer = pxLayer.clLayerManagement.cmdGetBasicLayer(_Basename, _prefix);
            _retLayer.CreateLayer(mInitialize._db, _SetToCurrent);

            return _retLayer.Color;
        }

        [LispFunction("pxGetOrCreateBasicLayer")]
        public string pxGetOrCreateBasicLayer(ResultBuffer _rb)
        {
            return pxGetBasicLayer(_rb, true);
        }

        /// <summary>
        /// Argument one is the logical base name, such as "ISO-Linien", and argument two an
        /// optional prefix; with any other count both stay empty. _SetToCurrent decides whether
        /// CreateLayer makes the layer current. The returned value is the resolved layer name.
        /// </summary>
        private string pxGetBasicLayer(ResultBuffer _rb,bool _SetToCurrent)
        {
            acMain.acMain._myInit();

            // Layer-baseGet ggf. Bereich einrichten in Datenbank...
            CheckOrSetLayerVorgaben();

            string _Basename = "";
            string _prefix = "";

            TypedValue[] tvarr = _rb.AsArray();
            int _tvarrlen = tvarr.Length;

            switch (_tvarrlen)
            {
                case 1:
                    _Basename = System.Convert.ToString(tvarr[0].Value);
                    break;
                case 2:

                    _Basename = System.Convert.ToString(tvarr[0].Value);
                    _prefix = System.Convert.ToString(tvarr[1].Value);
                    break;
                default:
                    break;

            }

            pxLayer.clBasicLayer _retLayer = pxLayer.clLayerManagement.cmdGetBasicLayer(_Basename, _prefix);
            _retLayer.CreateLayer(mInitialize._db,_SetToCurrent);

            return _retLayer.LayerName;
        }

        #endregion

        #region Hilfsfunktionen

        /// <summary>
        /// Transformiert ein beliebiges Objekt im Space in WCS.
        /// </summary>
        /// <param name="_rb">Das zu tranformierende Objekt.</param>
        [LispFunction("pxTransObjectToWCS")]
        public void pxTransObjectToWCS(ResultBuffer _rb)
        {
            // Datenbank-Objekt anzeigen, updaten, wenn notwendig
            acMain.acMain._myInit();

            // Arguments may come in any order. The last ObjectId wins, the first Point3d is the
            // plane origin, each later Point3d replaces the direction point, and a T anywhere
            // reverses the transform. With only one point, the second point stays at the origin
            // (0,0,0).
            TypedValue[] tvarr = _rb.AsArray();

            // Alle Objekt-Daten holen.....
            ObjectId newObjId = ObjectId.Null;
            bool _First = false;
            List<double> _UdescB = new List<double>();
            List<double> _UdescE = new List<double>();
            Point3d _FirstPoint = new Point3d();
            Point3d _SecondPoint = new Point3d();

            bool _Reverse = false;

            foreach (TypedValue _pt in tvarr)
            {
                switch (_pt.TypeCode)
                {

                    case (int)(LispDataType.ObjectId):
                        newObjId = (ObjectId)(_pt.Value);
                        break;
                    case (int)(LispDataType.Point3d):
                        if (_First == false)
                        {
                            _FirstPoint = (Point3d)(_pt.Value);
                            _First = true;
                        }
                        else { _SecondPoint = (Point3d)(_pt.Value); }
                        break;
                    case (int)(LispDataType.T_atom):
                        _Reverse = true;
                        break;
                }
            }

            // Ebene aus Ursprung und Normale erzeugen
            Autodesk.AutoCAD.Geometry.Plane _plane = new Autodesk.AutoCAD.Geometry.Plane(_FirstPoint, _FirstPoint.GetVectorTo(_SecondPoint).GetNormal());

            // Transformationsmatrix Welt -> Ebene holen
            Matrix3d worldToPlaneMatrix = Matrix3d.WorldToPlane(_plane);

            // The plane's normal runs from the first point to the second. WorldToPlane maps world
            // coordinates into that plane's coordinate system; with T, the inverse maps plane
            // coordinates back to world coordinates.
            if (_Reverse)
            {
                worldToPlaneMatrix = worldToPlaneMatrix.Inverse();
            }

            //Transaktion holen
            Transaction Trans = mInitialize._db.TransactionManager.StartTransaction();
            // The entity is opened for write, transformed in place and the change committed. An ID
            // whose object is not an Entity fails the cast.
            using (Trans)
            {
                // Ggf. das Objekt holen...
                Entity enBase = (Entity)Trans.GetObject(newObjId, OpenMode.ForWrite);
                enBase.TransformBy(worldToPlaneMatrix);

                enBase.Close();
                Trans.Commit();
            }

        }

        #endregion

        #region Mnu - BlockBauteil - Neuer Layer
        /// <summary>
        /// Setzt die Layer der Elemente einer Blockdefinition
        /// </summary>
        /// <param name="_rb">Blockname</param>
        [LispFunction("pxMnuBlockBauteilSetLayers")]
        public void pxMnuBlockBauteilSetLayers(ResultBuffer _rb)
        {
            // Datenbank-Objekt anzeigen, updaten, wenn notwendig
            acMain.acMain._myInit();

            // Alle Blockname-Daten holen.....
            TypedValue[] tvarr = _rb.AsArray();
            // Only the first text argument counts as the block name. With none, the method returns
            // without opening a transaction.
            string _BlockName = "";

            foreach (TypedValue _pt in tvarr)
            {
                if (_pt.TypeCode == (int)LispDataType.Text)
                {
                    _BlockName = (string)_pt.Value;
                    break;
                }
            }

            // Ggf. das Objekt holen...
            if (_BlockName != "")
            {
                //Transaktion holen
                Transaction Trans = mInitialize._db.TransactionManager.StartTransaction();
                using (Trans)
                {
                    // Grundvorgaben für Layer...
                    CheckOrSetLayerVorgaben();
                    // The four basic layers are resolved inside the transaction; the entities
                    // below receive their names and colors.
                    pxLayer.clBasicLayer _l1 = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Linien", "");
                    _l1.CreateLayer(mInitialize._db, false);

                    pxLayer.clBasicLayer _l2 = pxLayer.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
                    _l2.CreateLayer(mInitialize._db, false);

                    pxLayer.clBasicLayer _l3 = pxLayer.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
                    _l3.CreateLayer(mInitialize._db, false);

                    pxLayer.clBasicLayer _l4 = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
                    _l4.CreateLayer(mInitialize._db, false);

                    BlockTable _bt = (BlockTable)Trans.GetObject(mInitialize._db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord _Bd = AcObjectExtensions._BlockTable.dtGetBlockTableRecord(_bt, Trans, _BlockName);

                    // A block name that is not in the block table gives null here, and no entity
                    // changes, although the transaction is still committed.
                    if (_Bd != null)
                    {
                        // Wenn ja - auslesen
                        foreach (ObjectId Ob in _Bd)
                        {
                            // Every entity is opened for write, including types that none of the
                            // branches below change.
                            Entity _f = (Entity)Trans.GetObject(Ob, OpenMode.ForWrite);


                            // Exact runtime types decide the target layer. Points go to
                            // Hilfspunkte. Lines and arcs go to ISO-Linien unless they already sit
                            // on _HELPPOINT or on the Hilfspunkte layer. Circles go to ISO-Kreise
                            // and 3D solids to 3D-Geometrie. Subclasses and other entity types
                            // keep their layer and color.
                            if (_f.GetType() == typeof(DBPoint))
                            {
                                _f.Layer = _l2.LayerName;
                                _f.Color = AcObjectExtensions._Color.dtConvertToAcColor(_l2.Color);
                            }
                            else if (_f.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line) || _f.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc))
                            {
                                // The test ignores case, so a line on "_helppoint" counts as a
                                // helper line and moves to the Hilfspunkte layer.
                                if (_f.Layer.ToUpper() == "_HELPPOINT" || _f.Layer.ToUpper() == _l2.LayerName.ToUpper())
                                {
                                    _f.Layer = _l2.LayerName;
                                    _f.Color = AcObjectExtensions._Color.dtConvertToAcColor(_l2.Color);
                                }
                                else
                                {
                                    _f.Layer = _l1.LayerName;
                                    _f.Color = AcObjectExtensions._Color.dtConvertToAcColor(_l1.Color);
                                }
                            }
                            else if (_f.GetType() == typeof(Circle))
                            {
                                _f.Layer = _l4.LayerName;
                                _f.Color = AcObjectExtensions._Color.dtConvertToAcColor(_l4.Color);
                            }
                            else if (_f.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Solid3d))
                            {
                                _f.Layer = _l3.LayerName;
                                // Color index 256 is ByLayer. Only solids whose color is ByLayer
                                // get the layer color written explicitly; any other solid color is
                                // kept.
                                if (_f.Color == AcObjectExtensions._Color.dtConvertToAcColor(256))
                                {
                                    _f.Color = AcObjectExtensions._Color.dtConvertToAcColor(_l3.Color);
                                }
                            }

                            _f.Close();


                        }

                        _Bd.Close();

                    }

                    _bt.Close();

                    Trans.Commit();
                }
            }
        }
        #endregion

        #region Exportiert ein xml-Datei für GAEB - X-81 (Standard NRW)
        /// <summary>
        ///  Exportiert ein xml-Datei für GAEB - X-81
        /// </summary>
        /// <param name="_rb">Materialliste</param>
        [LispFunction("pxExportGAEB")]
        public void pxExportGEAB(ResultBuffer _rb)
        {
       

            if (mInitialize._LizenzInProgress)
            {
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            }
            else
            {
                if (mInitialize._IsLizensiert)
                {
                    // Asks for project data first, in a modal dialog. The material list is parsed
                    // and written only when the dialog ends with OK, and the dialog is closed and
                    // disposed on both paths.
                    meldaNix.pxGAEB.GAEB_StlWriter.ProjektDatenAbfrage _PjtDt = new meldaNix.pxGAEB.GAEB_StlWriter.ProjektDatenAbfrage();
                    
                    if (WFS.DialogResult.OK == Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog( _PjtDt ))
                    {
                        // The dialog is closed and disposed before parsing starts.
                        _PjtDt.Close();
                        _PjtDt.Dispose();

                        // _rb is expected to hold a list of items, each item a list of dotted
                        // pairs, like the list px-SV-Stk returns.
                        TypedValue[] _tv = _rb.AsArray();
                        bool _FirstDefine = false;
                        bool _SecondDefine = false;
                        bool _TextOrValue = false;
                        bool _OK = false;

                        Dictionary<int, Dictionary<string, string>> _Material = new Dictionary<int, Dictionary<string, string>>();
                        Dictionary<string, string> _MatField = new Dictionary<string, string>();
                        string _Title1 = "";
                        string _value1 = "";
                        int _i = 0;

                        #region Wertermittlung
                        // Flags track nesting depth. The first ListBegin opens the material list,
                        // the next opens an item and creates a fresh field dictionary, and any
                        // ListBegin inside an item opens a pair and sets _OK so the next atom
                        // becomes the key. Later atoms in the same pair overwrite the value.
                        foreach (TypedValue _val in _tv)
                        {
                            switch (_val.TypeCode)
                            {
                                case (int)LispDataType.ListBegin:

                                    if (!_FirstDefine)
                                    {
                                        _FirstDefine = true;
                                        _Material = new Dictionary<int, Dictionary<string, string>>();
                                    }
                                    else
                                    {
                                        if (_FirstDefine && !_SecondDefine)
                                        {
                                            _SecondDefine = true;
                                            _MatField = new Dictionary<string, string>();
                                        }
                                        else
                                        {
                                            if (_FirstDefine && _SecondDefine)
                                            {
                                                _TextOrValue = true;
                                                _OK = true;
                                            }
                                        }
                                    }
                                    break;
                                // A DottedPair or ListEnd inside a pair stores the key and value.
                                // Outside a pair but inside an item, it ends the item, which gets
                                // the next number starting from 1. Trace: ListBegin, "ANZ", "4",
                                // DottedPair stores ANZ = "4"; the item's closing ListEnd then
                                // adds its dictionary as item 1. A repeated key within one item
                                // throws ArgumentException.
                                case (int)LispDataType.DottedPair:
                                    if (_TextOrValue)
                                    {
                                        _TextOrValue = false;
                                        _MatField.Add(_Title1, _value1);
                                    }
                                    else
                                    {
                                        if (_SecondDefine)
                                        {
                                            _SecondDefine = false;
                                            _i++;
                                            _Material.Add(_i, _MatField);
                                        }
                                    }

                                    break;
                                case (int)LispDataType.ListEnd:
                                    if (_TextOrValue)
                                    {
                                        _TextOrValue = false;
                                        _MatField.Add(_Title1, _value1);
                                    }
                                    else
                                    {
                                        if (_SecondDefine)
                                        {
                                            _SecondDefine = false;
                                            _i++;
                                            _Material.Add(_i, _MatField);
                                        }
                                    }
                                    break;
                                default:
                                    if (_OK)
                                    {
                                        _Title1 = _val.Value.ToString();
                                        _OK = false;
                                    }
                                    else
                                    {
                                        _value1 = _val.Value.ToString();
                                    }

                                    break;
                            }
                        } 
                        #endregion

                        pxGAEB.GAEB_StlWriter.GAEB_Items _gItems = new pxGAEB.GAEB_StlWriter.GAEB_Items();

                        #region Ausgeben in xml
                        // Each item's description lists every key except ANZ and BLKNAME as "KEY:
                        // value". The short text joins BENENNUNG, DN1 and HERSTELLER, so "X",
                        // "100" and "" give "X, DN100()". The quantity comes from ANZ, and the
                        // item numbers passed are the item index and the index plus 10.
                        foreach (int _key in _Material.Keys)
                        {
                            Dictionary<string, string> _d1 = _Material[_key];
                            List<string> _desc = new List<string>();

                            foreach (string _key2 in _d1.Keys)
                            {
                                if (_key2 != "ANZ" && _key2 != "BLKNAME")
                                {
                                    _desc.Add( _key2 + ": " + _d1[_key2] );
                                }
                            }

                            // An item without BENENNUNG, DN1, HERSTELLER or ANZ throws
                            // KeyNotFoundException here, and an ANZ that is not an integer string
                            // throws FormatException.
                            _gItems.Add(new pxGAEB.GAEB_StlWriter.GAEB_Item( _desc, _d1["BENENNUNG"] + ", DN" + _d1["DN1"] + "(" + _d1["HERSTELLER"] + ")" , Convert.ToInt16(  _d1["ANZ"] ) , _key, _key + 10));
                            
                        }

                        acMain.acMain._myInit();
                        // The file is written next to the drawing. The drawing's name is
                        // upper-cased and .DWG replaced by .x81, so "Plan.dwg" becomes "PLAN.x81".
                        // The drawing's file name is passed along as well.
                        System.IO.FileInfo _fInfo = new System.IO.FileInfo(mInitialize._doc.Name);
                        _gItems.WriteTo(Path.Combine(_fInfo.DirectoryName, _fInfo.Name.ToUpper().Replace(".DWG", ".x81")), _fInfo.Name);
                        #endregion

                    }
                    else
                    {
                        _PjtDt.Close();
                        _PjtDt.Dispose();
                    }

                    // Datenbank-Objekt anzeigen, updaten, wenn notwendig
                    acMain.acMain._myInit();
                }
                else
                {
                    PrisaLor.License.showLicenseError(_ToolName);
                }
            }

        }
        #endregion

        [LispFunction( "pxGetIntersectSolidLine")]
        public ResultBuffer pxGetIntersectSolidLine( ResultBuffer _rb)
        {
            acMain.acMain._myInit();

            // Returns an empty buffer unless exactly two arguments name two different objects.
            // Otherwise it returns nil when the pair is not one Solid3d and one Line or when they
            // do not intersect, and a point with a direction when they do.
            ResultBuffer retRB = new ResultBuffer();
            ObjectId objGeom = ObjectId.Null;
            ObjectId objRound = ObjectId.Null;

            TypedValue[] _arr = _rb.AsArray();

            if (_arr.Length == 2)
            {
                foreach (TypedValue oneValue in _arr)
                {
                    // The first ObjectId fills objGeom and the second fills objRound. Passing the
                    // same ID twice leaves both equal, and the method then returns an empty
                    // buffer.
                    if (oneValue.TypeCode == (int)LispDataType.ObjectId & objGeom == ObjectId.Null)
                    {
                        objGeom = (ObjectId)oneValue.Value;
                    }
                    else if (oneValue.TypeCode == (int)LispDataType.ObjectId & objRound == ObjectId.Null)
                    {
                        objRound = (ObjectId)oneValue.Value;
                    }


                }

                if (objGeom != objRound)
                {
                    Solid3d solid3D = null;
                    Line line = null;


                    using (Transaction trans = mInitialize._db.TransactionManager.StartTransaction())
                    {
                        Entity entGeom = (Entity)trans.GetObject(objGeom, OpenMode.ForRead);
                        Entity entRound = (Entity)trans.GetObject(objRound, OpenMode.ForRead);

                        // Exact type checks accept the solid and the line in either order. A
                        // subclass of either type, or any other pair of types, ends in nil.
                        if (entGeom.GetType() == typeof(Solid3d) && entRound.GetType() == typeof(Line))
                        {
                            solid3D = (Solid3d)entGeom;

                            line = (Line)entRound;
                        }
                        else if (entRound.GetType() == typeof(Solid3d) && entGeom.GetType() == typeof(Line))
                        {
                            solid3D = (Solid3d)entRound;
                            line = (Line)entGeom;


                        }

                        if (solid3D != null && line != null)
                        {

                            // dtGetIntersectWithLine returns a point and a vector; a zero-length
                            // vector is treated as no intersection.
                            KeyValuePair<Point3d, Vector3d> _kvp = AcObjectExtensions._Solid3d.dtGetIntersectWithLine(solid3D, trans, line);

                            if (_kvp.Value.Length != 0.0)
                            {

                                retRB.Add(new TypedValue((int)LispDataType.ListBegin));
                                TypedValue tv = new TypedValue((int)(LispDataType.Point3d), _kvp.Key);
                                retRB.Add(tv);
                                retRB.Add(new TypedValue((int)LispDataType.DottedPair));
                                // LISP has no vector type, so the vector's components are sent as
                                // a second point. The result is built as a dotted pair of the
                                // intersection point and those components.
                                TypedValue tv1 = new TypedValue((int)(LispDataType.Point3d), new Point3d(_kvp.Value.X, _kvp.Value.Y, _kvp.Value.Z));
                                retRB.Add(tv1);

                                retRB.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                            else
                            {
                                TypedValue tv = new TypedValue((int)(LispDataType.Nil));
                                retRB.Add(tv);
                            }
                        }
                        else
                        {
                            TypedValue tv = new TypedValue((int)(LispDataType.Nil));
                            retRB.Add(tv);
                        }

                        entGeom.Close();
                        entRound.Close();
                    }
                }
            }
            return retRB;
        }
        /// <summary>
        /// Wandelt einen Laut in String um.
        /// </summary>
        /// <param name="_rb">Lisp - ResultBuffer</param>
        /// <returns>string</returns>
        [LispFunction("pxToString")]
        public string pxToString(ResultBuffer _rb)
        {
            string _Content = "";

            TypedValue[] _args_rb = _rb.AsArray();

            // Only a single argument is converted. Any other count, or any exception while reading
            // or formatting the value, yields the empty string. A LISP real is formatted with the
            // current culture, so 2.5 may come out as "2,5".
            if ((_args_rb.Length == 1))
            {
                TypedValue _rbtv = _args_rb[0];

                try
                {
                    _Content = _rbtv.Value.ToString();
                }
                catch
                {

                }

            }

            return _Content;
        }
    }
}
