/*
 * Registers the commands and AutoLISP functions of the meldaNix tool and passes each one on to a
 * worker class elsewhere in the program. Most entry points first read the shared flags in
 * mInitialize. While _LizenzInProgress is set they only show an alert. When _IsLizensiert is set
 * they do their work. Otherwise they show the license error, so work runs only after licensing has
 * finished and succeeded. The Lisp functions unpack their ResultBuffer into a TypedValue array and
 * read the values by position and type code. The steel-profile part keeps one palette set and its
 * control in static fields, builds them on the first pxStahlbau call and wires their menu and tree
 * events to handlers, which turn the control's active object into a drawable profile wrapper on
 * every click.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.ToolMain
{
    /// <summary>
    /// AutoCAD invokes the instance methods marked CommandMethod or LispFunction on instances it
    /// creates itself, so any state that must outlive a single call is kept in static fields
    /// further down.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Unregisters the application from for demand loading
        /// for AutoCAD 2007 and higher.
        /// </summary>
        [CommandMethod("meldaNix", "_Unregister-meldaNix", "cmdpxTORRINORUnregister", CommandFlags.Modal, null)]
        public void UNREGISTER()
        {
            // This command skips the license gate, so it also runs when the tool is unlicensed or
            // licensing is still in progress.
            RegistryUpdate.UnregisterForDemandLoading();
        }

        /// <summary>
        /// Anzeige der PXLicense: LizenzInfo
        /// </summary>
        [CommandMethod("LizenzInfo-pipeXPRESS")]
        public void LizenzInfo()
        {
            // Like the unregister command, this one shows its information without checking the
            // license flags, so it works in every license state.
            meldaNix.PrisaLor.License.showLicenseInfo("pipeXPRESS");
        }

        [CommandMethod("meldaNix", "_meldaNix", "cmdpxTORRINOR", CommandFlags.Modal)]
        public void cmdCommand()
        {
            // The order of the tests matters: the in-progress check comes first, so the alert
            // appears whenever licensing is still running, whatever _IsLizensiert holds at that
            // moment.
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                Tool.RunTool(false, false);
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        [CommandMethod("meldaNix", "_meldaNix-Batch", "cmdpxTORRINORBatch", CommandFlags.Modal)]
        public void cmdBatchCommand()
        {
            // This is the same gate as cmdCommand, written with the negated test. It has the same
            // three outcomes, and only the batch runner at the end differs.
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (!ToolMain.mInitialize._IsLizensiert)
                meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
            else BatchTool.RunToolBatch();
        }

        [CommandMethod("meldaNix", "_meldaNix-CreateStandardConfig", "cmdpxTORRINORStandardConfig", CommandFlags.Modal)]
        public void cmdCreateStandardConfig()
        {
            // All the work of this command happens inside the ConfigTemplate constructor called
            // with true. The created object is not stored anywhere.
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                new ConfigTemplate(true);
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        //------------ LISP-BEREICH ------------


        /* LISP-Beispiel 
        meldaNix-LispFunktion                      liefert RÜCKGABE-WERT

        (defun MEINE_FUNKTION () 
          ;;; LISP-Funktion nimmt beliebige Anzahl und beliebige Argument-Typen entgegen
          (setq MEINE_ARGS    ^(;;;;;;  zur Info:   alle beliebigen Datentypen und Anzahl an Argumenten möglich !
                             (1 . 42)  
                             (1.33 . 44.33)  
                             (5005 . "Text")
                             (5005 . "ByLayer")  ^;;;;;;  hier im Beispiel: String, Kanalkennung, oder ByLayer
                             (5005 . "True")     ^;;;;;;  hier im Beispiel: String, Speicherspalte, z.B. "True", "False", oder Zahl 

                                                 ^;;;;;;  Beachte:  innerhalb TypedValue-Objekt (Zahl-Zahl),
                                                                    darf es kein ASCII-Zeichen wie \n \t geben
                                                                    -->  corruption exception !!!

                                                 ^;;;;;;  Bitte keine eckigen Klammern []
                                                                    sondern runde Klammern () verwenden !

                            )
          )
            (setq RueckgabeWert(meldaNix-LispFunktion MEINE_ARGS))
        )
         ;;; Funktionsaufruf der LISP-Funktion
        MEINE_FUNKTION
        */


        [LispFunction("meldaNix-LispFunktion")]
        public static string torrinorBlockElementsToLayer(ResultBuffer _arg)
        {
            // The method dispatches on the number and type codes of the Lisp arguments. It accepts
            // one to four values, and the first one or two are always text. A third value may be
            // text, Int16 or a nil/T flag, and a fourth may be text or a nil/T flag. Each branch
            // only copies the values into locals, and RueckgabeWert is returned as it is set here.
            // Any other combination, zero arguments included, matches no branch and returns the
            // same value.
            string RueckgabeWert = "";

            // If the buffer is null, it is replaced with an empty one. AsArray then yields a
            // zero-length array, and every Length test below fails without an exception.
            if (_arg == null)
                _arg = new ResultBuffer();
            TypedValue[] v = _arg.AsArray();

            // The branches are tested top to bottom. Each one requires an exact Length and exact
            // type codes, and the code sets differ between branches of the same length, so at most
            // one branch can match a given argument list.
            if ((v.Length == 1) && 
                (v[0].TypeCode == (int)LispDataType.Text))
            {
                string sString = v[0].Value.ToString();
            }
            else if ((v.Length == 2) && 
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text))
            {
                string sString = v[0].Value.ToString();
                string sKanal  = v[1].Value.ToString();
            }
            else if ((v.Length == 3) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     ((v[2].TypeCode == (int)LispDataType.Nil) || (v[2].TypeCode == (int)LispDataType.T_atom) ))
            {
                string sString    = v[0].Value.ToString();
                string sKanal     = v[1].Value.ToString();
                // For a nil/T flag only the type code is kept, because the flag's meaning lies in
                // which of the two codes arrived rather than in its Value.
                int    iTypeCode2 = v[2].TypeCode;
            }
            else if ((v.Length == 3) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     (v[2].TypeCode == (int)LispDataType.Text))
            {
                string sString       = v[0].Value.ToString();
                string sKanal        = v[1].Value.ToString();
                string sKlasse       = v[2].Value.ToString();
                // The keyword checks compare upper-cased copies, so "bylayer", "ByLayer" and
                // "BYLAYER" all match the same test, and VONLAYER and VONBLOCK are accepted
                // alongside BYLAYER and BYBLOCK.
                string sKlasse_Upper = v[2].Value.ToString().ToUpper();
                if ((sKlasse_Upper == "BYLAYER") || (sKlasse_Upper == "VONLAYER") ) {}       // hier..
                if ((sKlasse_Upper == "BYBLOCK" ) || (sKlasse_Upper == "VONBLOCK")  ) {}     // oder da
            }
            else if ((v.Length == 3) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     (v[2].TypeCode == (int)LispDataType.Int16))
            {
                string sString = v[0].Value.ToString();
                string sKanal  = v[1].Value.ToString();
                // The Int16 type code tested above guarantees that the value is a short, so this
                // conversion cannot overflow. For example, a Lisp integer 7 arrives here as 7.
                int iFarbe     = Convert.ToInt16(v[2].Value);
            }
            else if ((v.Length == 4) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     ((v[2].TypeCode == (int)LispDataType.Nil) || (v[2].TypeCode == (int)LispDataType.T_atom)) && 
                     ((v[3].TypeCode == (int)LispDataType.Nil) || (v[3].TypeCode == (int)LispDataType.T_atom)) )
            {
                string sString    = v[0].Value.ToString();
                string sKanal     = v[1].Value.ToString();
                int    iTypeCode2 = v[2].TypeCode;
                int    iTypeCode3 = v[3].TypeCode;
            }
            else if ((v.Length == 4) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     (v[2].TypeCode == (int)LispDataType.Text) && 
                     ((v[3].TypeCode == (int)LispDataType.Nil) || (v[3].TypeCode == (int)LispDataType.T_atom)) )
            {
                string sString       = v[0].Value.ToString();
                string sKanal        = v[1].Value.ToString();
                string sKlasse       = v[2].Value.ToString();
                string sKlasse_Upper = v[2].Value.ToString().ToUpper();
                if ((sKlasse_Upper == "BYLAYER") || (sKlasse_Upper == "VONLAYER") ) {}       // hier..
                if ((sKlasse_Upper == "BYBLOCK" ) || (sKlasse_Upper == "VONBLOCK")  ) {}     // oder da
                int    iTypeCode3    = v[3].TypeCode;
            }
            else if ((v.Length == 4) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     (v[2].TypeCode == (int)LispDataType.Int16) && 
                     ((v[3].TypeCode == (int)LispDataType.Nil) || (v[3].TypeCode == (int)LispDataType.T_atom)) )
            {
                string sString = v[0].Value.ToString();
                string sKanal  = v[1].Value.ToString();
                int iFarbe     = Convert.ToInt16(v[2].Value);
                int    iTypeCode3 = v[3].TypeCode;
            }
            else if ((v.Length == 4) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     (v[2].TypeCode == (int)LispDataType.Text) && 
                     (v[3].TypeCode == (int)LispDataType.Text) )
            {
                string sString        = v[0].Value.ToString();
                string sKanal         = v[1].Value.ToString();
                string sKlasse        = v[2].Value.ToString();
                string sKlasse_Upper  = v[2].Value.ToString().ToUpper();
                // Only in the four-text case are both the third and the fourth value tested
                // against the BYLAYER and BYBLOCK keywords.
                string sVariante      = v[3].Value.ToString();
                string sVariante_Upper= v[3].Value.ToString().ToUpper();
                if ((sKlasse_Upper  == "BYLAYER") || (sKlasse_Upper  == "VONLAYER") ) {}       // hier..
                if ((sKlasse_Upper  == "BYBLOCK" ) || (sKlasse_Upper  == "VONBLOCK")  ) {}     // oder da
                if ((sVariante_Upper== "BYLAYER") || (sVariante_Upper== "VONLAYER") ) {}       // hier..
                if ((sVariante_Upper== "BYBLOCK" ) || (sVariante_Upper== "VONBLOCK")  ) {}     // oder da
            }
            else if ((v.Length == 4) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     ((v[2].TypeCode == (int)LispDataType.Nil) || (v[2].TypeCode == (int)LispDataType.T_atom)) && 
                      (v[3].TypeCode == (int)LispDataType.Text) )
            {
                // In this branch the flag sits in third place and the keyword check applies to the
                // fourth value only.
                string sString = v[0].Value.ToString();
                string sKanal  = v[1].Value.ToString();
                int    iTypeCode2 = v[2].TypeCode;
                string sVariante      = v[3].Value.ToString();
                string sVariante_Upper= v[3].Value.ToString().ToUpper();
                if ((sVariante_Upper== "BYLAYER") || (sVariante_Upper== "VONLAYER") ) {}       // hier..
                if ((sVariante_Upper== "BYBLOCK" ) || (sVariante_Upper== "VONBLOCK")  ) {}     // oder da
            }
            else if ((v.Length == 4) &&
                     (v[0].TypeCode == (int)LispDataType.Text) && 
                     (v[1].TypeCode == (int)LispDataType.Text) && 
                     (v[2].TypeCode == (int)LispDataType.Int16) && 
                      (v[3].TypeCode == (int)LispDataType.Text) )
            {
                string sString = v[0].Value.ToString();
                string sKanal  = v[1].Value.ToString();
                int iFarbe     = Convert.ToInt16(v[2].Value);
                string sVariante      = v[3].Value.ToString();
                string sVariante_Upper= v[3].Value.ToString().ToUpper();
                if ((sVariante_Upper== "BYLAYER") || (sVariante_Upper== "VONLAYER") ) {}       // hier..
                if ((sVariante_Upper== "BYBLOCK" ) || (sVariante_Upper== "VONBLOCK")  ) {}     // oder da
             }


            return RueckgabeWert;
        }

        [CommandMethod("pxLayerSettings")]
        public void pxLayerSettings()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                meldaNix.pxLayer.clLayerManagement.cmdLayerConfig(ToolMain.mInitialize._pipeVersion);
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }
        [CommandMethod("pxSetLtgLay")]
        public void pxSetLtgLay()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
            {
                // The layer defaults are checked or set before the layer name is fetched, so the
                // name is read after that step has run.
                LispFunctions.CheckOrSetLayerVorgaben();
                string _LayerName = meldaNix.pxLayer.clLayerManagement.cmdGetSetLeitungLay();
                // A null or empty name leaves the current layer unchanged. Otherwise the named
                // layer is made current in the working database.
                if (!string.IsNullOrEmpty(_LayerName))
                    meldaNix.pxLayer.clLayerManagement.cmdGetLayer(_LayerName).SetToCurrentLayer(HostApplicationServices.WorkingDatabase);
            }
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }
        [CommandMethod("pxLeitungLayerPalette")]
        public void pxLeitungLayerPalette()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                meldaNix.pxLayer.clLayerManagement.cmdLayerPalette(ToolMain.mInitialize._pipeVersion);
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        //---------------------------------------------------
        // Muffenbogen mit 4 Argumenten
        //---------------------------------------------------
        [LispFunction("px-DrawMuffenBogen")]
        public void torrinorDrawMuffenBogen(ResultBuffer _RBargs)
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
            {
                TypedValue[] tvArgs = _RBargs.AsArray();
                double nBogenInnenradius    = Convert.ToDouble(tvArgs[0].Value);
                double nBindemaß            = Convert.ToDouble(tvArgs[1].Value);
                double nAnzahlSegmente      = Convert.ToDouble(tvArgs[2].Value);
                double nBogenWinkel         = Convert.ToDouble(tvArgs[3].Value);

                // Only the fourth value is converted, from degrees to radians. For example, 45
                // becomes π/180 × 45 ≈ 0.7854. The segment count is passed on as a double, exactly
                // as given.
                meldaNix.Bauteile.Tool.DrawMuffenbogen(nBogenInnenradius, nBindemaß, nAnzahlSegmente, Math.PI / 180.0 * nBogenWinkel);
            }
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        //---------------------------------------------------
        // Muffenbogen dynamische Argumente
        //---------------------------------------------------
        [LispFunction("px-DrawMuffenBogenDynamic")]
        public void torrinorDrawMuffenBogenDynamic(ResultBuffer _RBargs)
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
            {
                // Filter und Position aus der Daten-Klasse holen
                Dictionary<int, System.Reflection.PropertyInfo> oLispParPosDict = new Dictionary<int, System.Reflection.PropertyInfo>();
                // Both maps are filled by reflection over the public properties of PxMuffenbogen.
                // oFilterDict maps a property to its FilterAttribute position, and oLispParPosDict
                // maps a Lisp argument position to the property that position fills.
                Dictionary<System.Reflection.PropertyInfo, int> oFilterDict = new Dictionary<System.Reflection.PropertyInfo, int>();
                foreach (System.Reflection.PropertyInfo oProp in typeof(meldaNix.Daten.Bauteil.PxMuffenbogen).GetProperties())
                {
                    object[] oAttributList = oProp.GetCustomAttributes(true);
                    if (oAttributList.Length > 0)
                    {
                        foreach (object oAttribut in oAttributList)
                        {
                            // Attribute types are compared exactly with GetType, so a subclass of
                            // either attribute is not picked up. A property that carries both
                            // attributes lands in both maps.
                            if (oAttribut.GetType() == typeof(meldaNix.pxRegistry.FilterAttribute))
                            {
                                var iPos = ((meldaNix.pxRegistry.FilterAttribute)oAttribut).Position;
                                oFilterDict.Add(oProp, iPos);
                            }
                            else if (oAttribut.GetType() == typeof(meldaNix.pxRegistry.LispParameterPositionAttribute))
                            {
                                var iPos = ((meldaNix.pxRegistry.LispParameterPositionAttribute)oAttribut).Position;
                                // Add throws ArgumentException if two properties declare the same
                                // Lisp position, so these positions must be unique across
                                // PxMuffenbogen.
                                oLispParPosDict.Add(iPos, oProp);
                            }
                        }
                    }
                }



                TypedValue[] tvArgs         = _RBargs.AsArray();
                // The first argument is always read as the layer name. The cast throws
                // InvalidCastException if that value is not a string.
                string       sLayer            = (string)tvArgs[0].Value;
                var          oAcDoc  = Application.DocumentManager.MdiActiveDocument;
                var          oAcD   = HostApplicationServices.WorkingDatabase;
                // The part data is built for the PxMuffenbogen type on that layer, using
                // PARTS_ATTSATZ from the shared _regObject. The working database is passed by ref.
                var          oBaut  = new meldaNix.Daten.PXBauteilDaten(typeof(meldaNix.Daten.Bauteil.PxMuffenbogen), sLayer, mInitialize._regObject.PARTS_ATTSATZ, ref oAcD);
                var oExplizitDict = new Dictionary<System.Reflection.PropertyInfo, object>();
                foreach (var paar in oLispParPosDict)
                {
                    var iPosition       = paar.Key;
                    var oProperty       = paar.Value;
                    // An argument is used as given only if its position exists in tvArgs and it is
                    // not nil or T. Otherwise the property's value comes from
                    // FilterAttributeGetValue on oBaut. For example, with three arguments a
                    // property at position 4 gets that fallback value, and so does a property at
                    // position 2 that was passed nil.
                    if ((tvArgs.Length > iPosition) && (tvArgs[iPosition].TypeCode != (int)LispDataType.Nil) && (tvArgs[iPosition].TypeCode != (int)LispDataType.T_atom))
                    {
                        oExplizitDict.Add(oProperty, tvArgs[iPosition].Value);
                    }
                    else
                    {
                        var oPropertyvalue = meldaNix.Daten.FilterAttributeHelper.FilterAttributeGetValue(oProperty, oBaut);
                        oExplizitDict.Add(oProperty, oPropertyvalue);
                    }
                }

                // oExplizitDict holds exactly one entry per property that has a Lisp position,
                // each filled from the call or from the fallback. Properties without a position
                // are not in it.
                oBaut.InsertJig(oAcDoc, oExplizitDict);
            }
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        [CommandMethod("pxLockDrawing")]
        public void cmdpxLockDrawing()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                Tool.LockDrawing();
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }
        [CommandMethod("pxUnlockDrawing")]
        public void cmdpxUnlockDrawing()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                Tool.UnLockDrawing();
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }








        #region Stahlbau

        //--------------------------------------------------------------
        // "pxStahlbau" Kommando
        //--------------------------------------------------------------
        private static Autodesk.AutoCAD.Windows.PaletteSet _stahlbauprofileSet = null;
        /// <summary>
        /// Both palette fields are static, so one palette set and one control serve every document
        /// and every call. The click handlers also read _stahlbauprofileControl to find the profile
        /// to draw.
        /// </summary>
        private static FSP.StahlbauProfile.StahlbauProfile _stahlbauprofileControl;


        //--------------------------------------------------------------
        // "pxStahlbau" Kommando
        //--------------------------------------------------------------
        [CommandMethod("pxStahlbau")]
        public void cmdpxStahlbau()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                OpenPalette();
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        static private void OpenPalette()
        {
            // Everything is built only once per process. The first call creates and shows the set,
            // adds both panels and attaches the event handlers. Later calls skip all of that, so
            // no handler is ever attached twice.
            if (_stahlbauprofileSet == null)
            {
                // The Guid is a fixed literal, so the palette set gets the same identity every
                // time it is created.
                _stahlbauprofileSet = new Autodesk.AutoCAD.Windows.PaletteSet("pxStahlbau", new Guid("6669DBE9-8AD7-450e-9654-44F7B2202767"));
                _stahlbauprofileSet.Visible = true;

                _stahlbauprofileControl = createStahlbauprofile();
                // The control's Name, "Stahlbauprofile" as set in createStahlbauprofile, is the
                // title under which it is added to the palette set.
                _stahlbauprofileSet.Add(_stahlbauprofileControl.Name, _stahlbauprofileControl);

                _stahlbauprofileControl.frontMenuItem.Click += frontMenuItemClick;
                _stahlbauprofileControl.leftMenuItem.Click += leftMenuItemClick;
                _stahlbauprofileControl.rightMenuItem.Click += rightMenuItemClick;
                _stahlbauprofileControl.topMenuItem.Click += topMenuItemClick;
                _stahlbauprofileControl.bottomMenuItem.Click += bottomMenuItemClick;
                _stahlbauprofileControl.d3MenuItem.Click += d3MenuItemClick;
                _stahlbauprofileControl.d3MenuItemBlock.Click += d3MenuItemBlockClick;
                // Double-clicking a tree node does the same as the block 3D menu item: both call
                // Draw3dAsBlock on the active profile.
                _stahlbauprofileControl.tv.NodeMouseDoubleClick += tv_NodeMouseDoubleClick;
                _stahlbauprofileControl.chk_AsSimple3D.CheckedChanged += chk_AsSimple3D_CheckedChanged;

                // The second panel, added as "Komponenten", is built with the same shared
                // _regObject as the profile control.
                lorviRo.Bauteile.UI.ControlContainerPanel oComponPanel = new lorviRo.Bauteile.UI.ControlContainerPanel(mInitialize._regObject);
                _stahlbauprofileSet.Add("Komponenten", oComponPanel);
            }
            else
            {
                // Later calls toggle visibility, so running pxStahlbau again hides a shown palette
                // set or shows a hidden one.
                _stahlbauprofileSet.Visible = !_stahlbauprofileSet.Visible;
            }
        }

        static private FSP.StahlbauProfile.StahlbauProfile createStahlbauprofile()
        {
            // The control is sized 1064 by 501 and placed at the top-left corner. GrowAndShrink
            // lets it resize to fit its content.
            return new FSP.StahlbauProfile.StahlbauProfile(ToolMain.mInitialize._regObject)
            {
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                Location = new System.Drawing.Point(0, 0),
                Name = "Stahlbauprofile",
                Size = new System.Drawing.Size(1064, 501),
                TabIndex = 0
            };
        }




        static private void chk_AsSimple3D_CheckedChanged(object sender, EventArgs e)
        {
            // Each change copies the checkbox state into the shared mInitialize.Draw3dAsSimple.
            // Before the first change, that flag keeps whatever value mInitialize already holds.
            meldaNix.ToolMain.mInitialize.Draw3dAsSimple = _stahlbauprofileControl.chk_AsSimple3D.Checked;
        }

        internal static lorviRo.acStbProfile getAcProfile(object _o)
        {
            // The method returns null for a null object or for any type not listed, so every
            // caller must test the result. acIPE, acU, acL and acR need an exact type match, while
            // acI accepts any type assignable to it. Because the exact acIPE test runs first, an
            // acIPE object gets the acIPE wrapper even if it is also assignable to acI.
            if (_o != null)
            {
                if (_o.GetType() == typeof(pxStahlbauprofile.acProfileData.acIPE))
                    return new AcStbProfiles.acProfile.acIPE((pxStahlbauprofile.acProfileData.acIPE)_o);
                else if (typeof(pxStahlbauprofile.acProfileData.acI).IsAssignableFrom(_o.GetType()))
                    return new AcStbProfiles.acProfile.acI((pxStahlbauprofile.acProfileData.acI)_o);
                else if (_o.GetType() == typeof(pxStahlbauprofile.acProfileData.acU))
                    return new AcStbProfiles.acProfile.acU((pxStahlbauprofile.acProfileData.acU)_o);
                else if (_o.GetType() == typeof(pxStahlbauprofile.acProfileData.acL))
                    return new AcStbProfiles.acProfile.acL((pxStahlbauprofile.acProfileData.acL)_o);
                else if (_o.GetType() == typeof(pxStahlbauprofile.acProfileData.acR))
                    return new AcStbProfiles.acProfile.acR((pxStahlbauprofile.acProfileData.acR)_o);

            }
            return null;
        }

        #region Click on visualizing-Buttons
        static private void frontMenuItemClick(object _o, EventArgs _e)
        {
            // Each handler converts the control's _activeObject at click time, so it draws
            // whichever profile object is active at that moment. A null or unsupported object
            // draws nothing.
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw2dView(oData.GetViewFront);
        }


        static private void leftMenuItemClick(object _o, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            // Unlike the front view, which uses Draw2dView, the left, right, top and bottom views
            // go through Draw2dViewLengthVariable, each passing its own view getter.
            if (oData != null)
                oData.Draw2dViewLengthVariable(oData.GetViewLeft);
        }
        static private void rightMenuItemClick(object _o, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw2dViewLengthVariable(oData.GetViewRight);
        }
        static private void topMenuItemClick(object _o, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw2dViewLengthVariable(oData.GetViewTop);
        }
        static private void bottomMenuItemClick(object _o, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw2dViewLengthVariable(oData.GetViewBottom);
        }

        /// <summary>
        /// This handler draws the profile as plain 3D, while d3MenuItemBlockClick and the tree
        /// double-click draw it as a block.
        /// </summary>
        static private void d3MenuItemClick(object _o, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw3d();
        }

        static private void d3MenuItemBlockClick(object _o, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw3dAsBlock();
        }

        static private void tv_NodeMouseDoubleClick(object sender, EventArgs _e)
        {
            var oData = getAcProfile(_stahlbauprofileControl._activeObject);
            if (oData != null)
                oData.Draw3dAsBlock();
        }



        #endregion

        [CommandMethod("pxStbStretchProfile")]
        public void cmdpxStbStretchProfile()
        {
            // Both StbTool commands receive the shared _regObject, the same object the palettes
            // were built with. The delete command below takes no argument.
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                meldaNix.pxStahlbauprofile.StbTool.StretchProfile(ToolMain.mInitialize._regObject);
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        [CommandMethod("pxGehrung")]
        public void cmdpxStbCutProfiles()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                meldaNix.pxStahlbauprofile.StbTool.CutProfiles(ToolMain.mInitialize._regObject);
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        [CommandMethod("pxStbDeletePart")]
        public void cmdpxStbDeletePart()
        {
            if (ToolMain.mInitialize._LizenzInProgress)
                Application.ShowAlertDialog("pipeXPRESS\n" + meldaNix.Resources.Res.LicenseInProgress);
            else if (ToolMain.mInitialize._IsLizensiert)
                meldaNix.lorviRo.Bauteile.acComponentFunctions.DeleteNestedComponent();
            else meldaNix.PrisaLor.License.showLicenseError("pipeXPRESS");
        }

        #endregion
    }
}
