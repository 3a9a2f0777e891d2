/*
 * Shows a modal input form for pump dimensions and returns the Hashtable the form collected, or
 * null when the user does not confirm with OK. The form is disposed on both paths, and on the OK
 * path only after its table has been taken.
 */
using System;
using System.Collections;

namespace meldaNix.pxPumpe
{
    public class pxPumpeDialog
    {
        public static Hashtable PumpeDoit()
        {
            Hashtable Daten = new System.Collections.Hashtable();

            // 1) PUMPEN MASSE AUSGEBEN

            Pumpe_MassEingabe _Eingabe = new Pumpe_MassEingabe();
            System.Windows.Forms.DialogResult _er = _Eingabe.ShowDialog();
            // Any result other than OK, such as Cancel or closing the window, disposes the form
            // and returns null, so callers must check for null.
            if (_er != System.Windows.Forms.DialogResult.OK) { _Eingabe.Dispose(); return null;}

            // HASHTABLE ÜBERGEBEN
            Daten = _Eingabe.Daten;
            // Daten already holds the table reference at this point, so disposing the form does
            // not lose the collected values.
            _Eingabe.Dispose();

            double b1 = System.Convert.ToDouble(Daten["b1"]);
            double b2 = System.Convert.ToDouble(Daten["b2"]);
            double b3 = System.Convert.ToDouble(Daten["b3"]);
            double l1 = System.Convert.ToDouble(Daten["l1"]);
            double l2 = System.Convert.ToDouble(Daten["l2"]);
            double l3 = System.Convert.ToDouble(Daten["l3"]);
            double DN2 = System.Convert.ToDouble(Daten["DN2"]);
            double DN1 = System.Convert.ToDouble(Daten["DN1"]);
            double h1 = System.Convert.ToDouble(Daten["h1"]);
            double h2 = System.Convert.ToDouble(Daten["h2"]);
            double m1 = System.Convert.ToDouble(Daten["m1"]);
            double m2 = System.Convert.ToDouble(Daten["m2"]);
            double i = System.Convert.ToDouble(Daten["i"]);
            double f = System.Convert.ToDouble(Daten["f"]);
            double a = System.Convert.ToDouble(Daten["a"]);

            // The table goes back exactly as the form filled it, because the conversions above
            // never write into it.
            return Daten;
        }
    }
}
