/*
 * Holds one record of screw-connection values in settable properties with no logic or checks of
 * its own. The record is filled either field by field through the setters or all at once through
 * the eight-argument constructor.
 */
using System;
using System.Xml.Serialization;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace meldaNix.SVdata
{
	public class Schraubverbindung_Data
	{
		/// <summary>
		/// Being const, this value is compiled into every assembly that reads it.
		/// </summary>
		public const string Kurzzeichen = "SVB";

		// https://de.wikipedia.org/wiki/Schraube
		// https://de.wikipedia.org/wiki/Feingewinde
		private string _Name;
		private int _DN1;
		private double _Steigung;
		private double _Mutter_Länge;
		private double _Schraube_Länge_delta;
		private double _Schraube_Länge_max;
		private string _DIN_Mutter;
		private string _DIN_Schraube;

		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		public Int32 DN1
		{
			get { return _DN1; }
			set { _DN1 = value; }
		}

		public double Steigung
		{
			get { return _Steigung; }
			set { _Steigung = value; }
		}

		public double Mutter_Länge
		{
			get { return _Mutter_Länge; }
			set { _Mutter_Länge = value; }
		}

		public double Schraube_Länge_delta
		{
			get { return _Schraube_Länge_delta; }
			set { _Schraube_Länge_delta = value; }
		}

		public double Schraube_Länge_max
		{
			get { return _Schraube_Länge_max; }
			set { _Schraube_Länge_max = value; }
		}

		public string DIN_Mutter
		{
			get { return _DIN_Mutter; }
			set { _DIN_Mutter = value; }
		}

		public string DIN_Schraube
		{
			get { return _DIN_Schraube; }
			set { _DIN_Schraube = value; }
		}

		/// <summary>
		/// Leaves the string fields null and the numbers zero, so callers using this constructor
		/// must set the properties afterwards.
		/// </summary>
		public Schraubverbindung_Data() { }
		/// <summary>
		/// Copies the arguments to the fields in declared order without validation; swapping two of
		/// the double arguments still compiles but stores values in the wrong properties.
		/// </summary>
		public Schraubverbindung_Data(string _n, int _d, double _s, double _l_m, double _l_s, double _l_s_m, string _din_m, string _din_s)
		{
			_Name = _n;
			_DN1 = _d;
			_Steigung = _s;
			_Mutter_Länge = _l_m;
			_Schraube_Länge_delta = _l_s;
			_Schraube_Länge_max = _l_s_m;
			_DIN_Mutter = _din_m;
			_DIN_Schraube = _din_s;
		}

	}
}
