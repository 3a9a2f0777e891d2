/*
 * Reads a folder path from AutoCAD's preferences through late-bound COM calls, going from
 * Application.AcadApplication to Preferences, then to Files, then to the property named by the
 * argument.
 */
using System.Reflection;


using Autodesk.AutoCAD.Runtime;                                         //CAD執行功能相關 
using Autodesk.AutoCAD.DatabaseServices;                  //操作類的頂層 如 ObjectId 的類都位在此之下 
using Autodesk.AutoCAD.ApplicationServices;             //CAD應用相關 
using Autodesk.AutoCAD.EditorInput;                                 //CAD編輯器相關 
using Autodesk.AutoCAD.Publishing;

/********************************************************
                    自製函數擴充方法                    
 
    此類型拿來自己寫拿的self-defined的method。       
    
*********************************************************/
namespace AcObjectExtensions
{
    internal static partial class _HelperExtensions
    {
        /// <summary>
        /// Reflection with InvokeMember is used because AcadApplication is exposed as an untyped
        /// object. A name that Files does not have makes InvokeMember throw, and the property value
        /// is cast to string.
        /// </summary>
        private static string _GetPreferencesPath(string _NAME)
        {                                   //取得Preferences路徑
            var _ACAD = Application.AcadApplication;
            var _pref = _ACAD.GetType().InvokeMember("Preferences", BindingFlags.GetProperty, null, _ACAD, null);
            var _files = _pref.GetType().InvokeMember("Files", BindingFlags.GetProperty, null, _pref, null);
            var _buf = (string)_files.GetType().InvokeMember(_NAME, BindingFlags.GetProperty, null, _files, null);
            return _buf;                                                                                 //回傳路徑
        }
    }
}
