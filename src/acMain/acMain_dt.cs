/*
 * Adds startup helpers to the shared initialization base class. _myInit caches the working
 * database, the active document and its editor in the inherited static fields. DoLicenseHandling
 * derives a padded version string from the host's product registry key, writes the install
 * location into a per-version folder under local application data, and then resolves the license
 * id and runs the license checks. ShowUpdateInfo and its click handler pass _ToolLizenzId and
 * _AutoCADVersion to the update service, so they rely on DoLicenseHandling having filled those
 * fields in first.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.AcInfoCenterConn;

using Autodesk.Internal.InfoCenter;

using System.IO;
using Microsoft.Win32;

namespace acMain
{
    public class acMain : meldaNix.ToolMain.mInitialize
    {
        protected static AcObjectExtensions.StatusDialog.StatusWindow _StatusDialog;

        /// <summary>
        /// When no document is active, _doc is set to null but _ed keeps whatever value it held
        /// before.
        /// </summary>
        internal static void _myInit()
        {
            _db = HostApplicationServices.WorkingDatabase;
            _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (_doc != null)
            {
                _ed = _doc.Editor;
            }
        }

        public static void ShowUpdateInfo()
        {
            // Any non-blank reply from checkUpdate counts as an available update; an empty or
            // whitespace-only reply shows no balloon.
            if(meldaNix.PrisaLor.Update.checkUpdate(_ToolLizenzId, _ToolVersion).Trim() !="")
            { 
                // This overload creates its own InfoCenterManager, while the overload below reuses
                // one supplied by the caller.
                InfoCenterManager _icm = new InfoCenterManager();

                ResultItem _ri = new ResultItem();
                _ri.Category = _Company;
                _ri.Title = "pipeXPRESS - Neue Version verfügbar";
                _ri.Uri = new Uri("http://www.vendor-engineering.example/");
                _ri.TooltipText = "Zur Installation klicken";
                _ri.IsFavorite = true;
                _ri.IsNew = true;
                // Clicking the balloon starts the update through _ri_ResultClicked.
                _ri.ResultClicked += new EventHandler<ResultClickEventArgs>(_ri_ResultClicked);
                _icm.PaletteManager.ShowBalloon(_ri);
            }
        }

        public static void ShowUpdateInfo(object _ICM)
        {
            if (meldaNix.PrisaLor.Update.checkUpdate(_ToolLizenzId, _ToolVersion).Trim() != "")
            {
                // The argument must be an InfoCenterManager; any other type makes this cast throw
                // InvalidCastException.
                InfoCenterManager _icm = (InfoCenterManager)_ICM;

                ResultItem _ri = new ResultItem();
                _ri.Category = _Company;
                _ri.Title = "pipeXPRESS - Neue Version verfügbar";
                _ri.Uri = new Uri("http://www.vendor-engineering.example/");
                _ri.TooltipText = "Zur Installation klicken";
                _ri.IsFavorite = true;
                _ri.IsNew = true;
                _ri.ResultClicked += new EventHandler<ResultClickEventArgs>(_ri_ResultClicked);
                _icm.PaletteManager.ShowBalloon(_ri);
            }
        }

        static void _ri_ResultClicked(object sender, ResultClickEventArgs e)
        {
            ResultItem _ri = (ResultItem)sender;
            // The update is started from the static license id, version and tool name, not from
            // data on the clicked item.
            meldaNix.PrisaLor.Update.loadAndExecuteUpdate(_ToolLizenzId, _ToolVersion, _ToolName, _AutoCADVersion);
        }

        public static void DoLicenseHandling()
        {
            RegistryKey _myActRoot = Registry.CurrentUser;

            string systemPath = "";

            // The property is looked up by reflection, so the same code works on hosts that expose
            // only RegistryProductRootKey or only MachineRegistryProductRootKey.
            if (Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.GetType().GetProperty("RegistryProductRootKey") != null)
            {
                systemPath = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.GetType().GetProperty("RegistryProductRootKey").
                                GetValue(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current, null).ToString();
            }
            else
            {
                systemPath = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.GetType().GetProperty("MachineRegistryProductRootKey").
                                GetValue(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current, null).ToString();
            }

            // The product key path is opened under HKEY_CURRENT_USER with write access.
            RegistryKey _rkproduct = _myActRoot.OpenSubKey(systemPath, true);

            // The version is derived only while _AutoCADVersion differs from this literal pattern.
            if (_AutoCADVersion != "R##.###")
            {
                string[] _rkArr;

                // Key names that contain the checked host name split their version segment on 'x'
                // instead of '.'.
                bool _isBrics = (_rkproduct.Name.ToUpper().Contains("BRICSCAD"));
                char[] _splitdelimiter = { '.' };
                if (_isBrics) { _splitdelimiter = new char[] { 'x' }; }

                _rkArr = _rkproduct.Name.Split(new char[] { '\\' });
                // The second-to-last path segment holds the version, e.g.
                // "...\R20.1\ACAD-E001:409" gives "R20.1", which splits into ["R20", "1"].
                string[] _VersionArr = _rkArr[_rkArr.Length - 2].Split(_splitdelimiter);

                // Traced for "R20.1": "R20" is already three characters, and "1" is padded right
                // to "100", giving "R20.100". A segment with no delimiter gets ".000", and the
                // other host always gets ".000" after its first part.
                _AutoCADVersion = (!_isBrics ? _VersionArr[0].PadLeft(3, '0') + "." + (_VersionArr.Length == 1 ? "000" : _VersionArr[1].PadRight(3, '0')) :
                                               _VersionArr[0].PadLeft(3, '0') + ".000");
            }

            string _AppDataStandLocalBasePath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";

            // Each version gets its own folder, so data for different host versions stays
            // separate.
            string _LclAppPfad = _AppDataStandLocalBasePath + "VendorEng\\pipeXPRESS_" + _AutoCADVersion + "\\";
            string _LstDastFile = "mypath.dat";

            // This is the folder path relative to local application data, split below into the
            // segments to create.
            string _AppShortPath = _LclAppPfad.Substring(_AppDataStandLocalBasePath.Length);

            System.Reflection.Assembly ThisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            string[] _AppDirs = _AppShortPath.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
            DirectoryInfo _createdir = new DirectoryInfo(_AppDataStandLocalBasePath);

            // The segments are created one by one, starting from the local application data
            // folder, and only when the full folder is missing.
            if (!System.IO.Directory.Exists(_LclAppPfad))
            {
                foreach (string _dirname in _AppDirs)
                {
                    _createdir = _createdir.CreateSubdirectory(_dirname);
                }
            }

            try
            {
                string _LstDastFileContent = "";

                FileInfo _ApplicationFile = new FileInfo(ThisAssembly.Location);
                // The written path is the assembly file name placed one directory level up, e.g.
                // C:\A\B\tool.dll is written as C:\A\tool.dll.
                _LstDastFileContent = _ApplicationFile.Directory.Parent.FullName;
                _LstDastFileContent += (_LstDastFileContent.EndsWith("\\") ? "" : "\\");
                _LstDastFileContent += _ApplicationFile.Name;
                // Write errors are swallowed, so license handling below still runs when the file
                // cannot be written.
                System.IO.File.WriteAllText(_LclAppPfad + _LstDastFile, _LstDastFileContent);
            }
            catch { }

            // An id of -1 skips all license checks and leaves _IsLizensiert unchanged.
            _ToolLizenzId = meldaNix.PrisaLor.License.getToolId(_ToolName, _AutoCADVersion);

            if (_ToolLizenzId != -1)
            {
                _IsLizensiert = meldaNix.PrisaLor.License.checkLicense(_ToolLizenzId, _AutoCADVersion, _ToolName);
                // A test license is refreshed first; the reminder appears only if the license is
                // still a test license after the refresh and the check passed.
                if (meldaNix.PrisaLor.LicenseInfo.licenseType.ToUpper() == "TESTLICENSE")
                {
                    meldaNix.PrisaLor.License.updateLicense(_ToolName, _AutoCADVersion);
                    if (meldaNix.PrisaLor.LicenseInfo.licenseType.ToUpper() == "TESTLICENSE" && _IsLizensiert)
                    {
                        meldaNix.PrisaLor.License.showTestLicenseReminder(_ToolName, _AutoCADVersion);
                    }
                }
                // If the checks so far did not succeed, the full licensing process decides the
                // final _IsLizensiert value.
                if (!_IsLizensiert)
                {
                    _IsLizensiert = meldaNix.PrisaLor.License.doLicenseProcess(_ToolName, _AutoCADVersion);
                }
            }
        }
    }
}
