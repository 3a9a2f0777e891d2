/*
 * Small conversions: copying a dictionary with upper-cased keys, copying an ObjectIdCollection
 * into a List, and fetching the temporary-file folder through the preference reader in the other
 * part of this class.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;                  //操作類的頂層 如 ObjectId 的類都位在此之下 
using Autodesk.AutoCAD.ApplicationServices;             //CAD應用相關 


/********************************************************
                    自製函數擴充方法                    
 
    此類型拿來自己寫拿的self-defined的method。       
    
*********************************************************/
namespace AcObjectExtensions
{
    internal static partial class _HelperExtensions
    {
        /// <summary>
        /// 將字典的鍵全部轉成大寫
        /// </summary>
        /// <param name="_InputDictionary"></param>
        /// <returns></returns>
        internal static Dictionary<string, ObjectId> dtKeyToUpper(this Dictionary<string, ObjectId> _InputDictionary)
        {
            Dictionary<string, ObjectId> UPPERDICT = new Dictionary<string, ObjectId>();                        //設置回傳用資料
            foreach (KeyValuePair<string, ObjectId> KV in _InputDictionary)
            {
                // ToUpper uses the current culture. Keys that differ only by case, such as "a" and
                // "A", collide here and Add throws ArgumentException.
                UPPERDICT.Add(KV.Key.ToUpper(), KV.Value);                                                  //鍵轉大寫後加入
            }
            return UPPERDICT;
        }

        /// <summary>
        /// 將ObjectIdCollection轉成List
        /// </summary>
        /// <param name="_oids"></param>
        /// <returns></returns>
        internal static List<ObjectId> dtToList(this ObjectIdCollection _oids)
        {
            List<ObjectId> OIDS = new List<ObjectId>();                                                     //設置回傳用資料
            // Copies the ids in the collection's enumeration order, duplicates included, into a
            // new list.
            foreach (ObjectId OID in _oids)
            {
                OIDS.Add(OID);
            }
            return OIDS;
        }

        /// <summary>
        /// 取得暫存檔路徑
        /// </summary>
        /// <returns></returns>
        internal static string dt_Preferences_Files_Temppath()
        {
            // TempFilePath is the name of the Files preference property that the reflection lookup
            // reads.
            return _GetPreferencesPath("TempFilePath");
        }
    }
}
