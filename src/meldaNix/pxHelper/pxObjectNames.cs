/*
 * Holds the block names that count as pipe objects and checks a name against them.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using acMain;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;

namespace meldaNix.pxHelper
{
	//Der Objektnamen für Bloecke.
	public static class pxObjectNames
	{
		
		public static string Bogen =  "BOGEN";
		public static string Rohr =  "ROHR";
		public static string TStueck =  "TSTÜCK";

		public static bool IsPipeObjectName(string _CheckName)
		{
			bool _Return = false;
			
			// Upper-casing first lets "rohr" match ROHR, and a null name throws here.
			_CheckName = _CheckName.ToUpper();

			_Return = _CheckName == Bogen || _CheckName == Rohr || _CheckName == TStueck;
			
			return _Return;
		}

	}
}
