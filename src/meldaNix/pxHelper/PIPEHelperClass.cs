using System;
using System.Collections;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Management;
using Autodesk.AutoCAD.EditorInput;
using AcObjectExtensions;

namespace meldaNix.pxHelper
{
	// Providing Helper methods for operations regarding the PIPE programm. 
	public class PipeHelperClass
	{

    /// <summary>
    /// Wandelt eine HashTable in einen ResultBuffer um, der als Lisp-Liste aus Punktpaaren zurückgegeben wird.
    /// </summary>
    /// <param name="_Daten">Hashtable - Zu übernehmenden Daten als HashTable</param>
    /// <returns>ResultBuffer</returns>
    public static ResultBuffer _DatenToResultBuffer(Hashtable _Daten)
    {

        // Produces one Lisp list of dotted pairs, e.g. {"DN" = 100} becomes (("DN" . 100.0)). An
        // empty table gives (). Pair order follows Hashtable enumeration, not insertion order.
        ResultBuffer _Rb = new ResultBuffer();

        TypedValue _TypedStart = new TypedValue((Int32)LispDataType.ListBegin);
        TypedValue _TypedDotted = new TypedValue((Int32)LispDataType.DottedPair);
        TypedValue _TypedEnde = new TypedValue((Int32)LispDataType.ListEnd);

        _Rb.Add(_TypedStart);
        foreach (string _Key in _Daten.Keys)
        {
            _Rb.Add(_TypedStart);
            _Rb.Add(new TypedValue((Int32)LispDataType.Text, _Key));
            _Rb.Add(_TypedDotted);
            _Rb.Add(new TypedValue((Int32)LispDataType.Double, Convert.ToDouble(_Daten[_Key])));
            _Rb.Add(_TypedEnde);
        }

        _Rb.Add(_TypedEnde);


        return _Rb;

    }





    /// <summary>
    /// Provides the AutoCAD version number by providing regiStry key request.
    /// </summary>
    /// <param name="_AcadVersion">string with 4 digits for Acad </param>
    /// <returns> TRUE, when the version is known. </returns>
    public static bool GetAcadVersion(out string _AcadVersion)
    {
        _AcadVersion = "";
        bool _return = false;
        string _RootKey = "";

		// The root key is read by reflection from whichever of the two property names the running
		// host exposes.
		if (HostApplicationServices.Current.GetType().GetProperty("RegistryProductRootKey") != null) {
			_RootKey = HostApplicationServices.Current.GetType ().GetProperty ("RegistryProductRootKey").
			GetValue (HostApplicationServices.Current, null).ToString ();
		} else {
			_RootKey = HostApplicationServices.Current.GetType ().GetProperty ("MachineRegistryProductRootKey").
			GetValue (HostApplicationServices.Current, null).ToString ();
		}

		// Only whole backslash-separated segments match, so a key containing ...\R19.1\... yields
		// "2014".
		var _lit = _RootKey.Split (char.Parse ("\\"));
		var k = new System.Collections.Generic.List<string>();

        k.AddRange(_lit);
		// The first matching release wins. An unknown release yields "?X?" and false.
		if (k.Contains ("R17.2")) {
			_AcadVersion += "2009";
			_return = true;
		} else if (k.Contains ("R18.0")) {
			_AcadVersion += "2010";
			_return = true;
		} else if (k.Contains ("R18.1")) {
			_AcadVersion += "2011";
			_return = true;
		} else if (k.Contains ("R18.2")) {
			_AcadVersion += "2012";
			_return = true;
		} else if (k.Contains ("R19.0")) {
			_AcadVersion += "2013";
			_return = true;
		} else if (k.Contains ("R19.1")) {
			_AcadVersion += "2014";
			_return = true;
		} else if (k.Contains ("R20.0")) {
			_AcadVersion += "2015";
			_return = true;
		}else {
			_AcadVersion += "?X?";
			_return = false;
		}

        return _return;
    }





    /// <summary>
    /// Provides the PIPE version name by providing regiStry key request.
    /// </summary>
    /// <param name="_pipeVersion">PIPE name with the 4 digits of the Acad version </param>
    /// <returns> TRUE, when the version is known. </returns>
    public static bool GetPipeVersion(ref string _pipeVersion)
    {
		// The result is "WS-PIPE" plus the year, e.g. R19.0 gives "WS-PIPE2013". For R17.2,
		// appending null leaves "WS-PIPE" unchanged.
		_pipeVersion = "WS-PIPE";
        bool _return = false;
        string _RootKey = "";
		if (HostApplicationServices.Current.GetType().GetProperty("RegistryProductRootKey") != null) {
			_RootKey = HostApplicationServices.Current.GetType ().GetProperty ("RegistryProductRootKey").
			GetValue (HostApplicationServices.Current, null).ToString ();
		} else {
			_RootKey = HostApplicationServices.Current.GetType ().GetProperty ("MachineRegistryProductRootKey").
			GetValue (HostApplicationServices.Current, null).ToString ();
		}

        var _lit = _RootKey.Split(char.Parse("\\"));
        var k = new System.Collections.Generic.List<string>();
        k.AddRange(_lit);
		if (k.Contains ("R17.2")) {
			_pipeVersion += null;
			_return = true;
		} else if (k.Contains ("R18.0")) {
			_pipeVersion += "2010";
			_return = true;
		} else if (k.Contains ("R18.1")) {
			_pipeVersion += "2011";
			_return = true;
		} else if (k.Contains ("R18.2")) {
			_pipeVersion += "2012";
			_return = true;
		} else if (k.Contains ("R19.0")) {
			_pipeVersion += "2013";
			_return = true;
		} else if (k.Contains ("R19.1")) {
			_pipeVersion += "2014";
			_return = true;
		} else if (k.Contains ("R20.0")) {
			_pipeVersion += "2015";
			_return = true;
		}else {
			_pipeVersion += "?X?";
			_return = false;
		}

        return _return;
    }

    /// <summary>
    /// Negative input is taken as packed ARGB and mapped to a colour index. An alpha of 0x80 or
    /// more sets the sign bit, e.g. opaque red 0xFFFF0000 is -65536. Non-negative input is returned
    /// unchanged as an index.
    /// </summary>
    public static int GetColorIndexByARGB(int _colARGB)
    {
        if (_colARGB < 0)
        {
            System.Drawing.Color _col = System.Drawing.Color.FromArgb(_colARGB);
            return _col.dtConvertToAcColor().ColorIndex;
        }
        return _colARGB;
    }

}
}
