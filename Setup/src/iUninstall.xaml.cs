/*
 * Runs an uninstall window that first validates the installation record and then removes files and
 * registry entries on a background thread. The constructor loads uninst.xml beside the program,
 * checks its MD5 against a registry value and extends its registry list, exiting the process on
 * any failure. Once the window loads, Uninstall collects targets through PrepareDeleteFiles, then
 * deletes component files, component registry entries, add-in files and the remaining registry
 * keys, sending every UI update through the Dispatcher. Closing stays blocked until the confirm
 * button is re-enabled, either at the end or on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Threading;
using Microsoft.Win32;

namespace Setup
{
    /// <summary>
    /// Interaction logic for Uninstall.xaml
    /// </summary>
    public partial class iUninstall : Window
    {
        #region Fields
        /// <summary>
        /// Deserialized uninst.xml. GetInstallInfor appends registry entries to its ProductRegList,
        /// and Uninstall later passes that list to DeleteReg.
        /// </summary>
        private InstalledXmlHelper m_installedXml;
        private TranslateHelper m_trans;
        private const string m_szError = "The package was corrupted, please retry uninstall after reinstall.";
        private long m_lSize;
        /// <summary>
        /// Registry root for the stored MD5 of uninst.xml; the value InstInfo is read under the
        /// AddinsReg subkey of this path.
        /// </summary>
        private string m_szMD5RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Norlafen\";
        #endregion

        #region Public Method

        public iUninstall()
        {
            InitializeComponent();
            // Validation must succeed before any translated text is used. The error box uses the
            // ownerless Show, which passes no translator and labels its Ok button literally, so it
            // does not depend on m_trans.
            if (!GetInstallInfor("uninst.xml"))
            {
                iMessageBox.Show(m_szError,"Error", iMessageBox.ENUM_MSGBUTTON.Ok);
                Environment.Exit(0);
            }
            Title = m_trans.L(TranslateHelper.ENUM_Translate.Uninstall_Title);
            txt_uninstalling.Text = m_trans.L(TranslateHelper.ENUM_Translate.Uninstall_Uninstalling);
            btn_confirm.Content = m_trans.L(TranslateHelper.ENUM_Translate.BTN_Ok);
        }
        #endregion

        #region Private Method
        private void Btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The confirm button is disabled while the uninstall thread runs, so closing is
            // refused until Uninstall re-enables it.
            e.Cancel = !btn_confirm.IsEnabled;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on a background thread so the window stays responsive, and the thread does not
            // keep the process alive on its own.
            new Thread(Uninstall) { IsBackground = true }.Start();
        }
        #endregion


        /// <summary>
        /// to get the installation information from the xml beside the program and from the registry.
        /// </summary>
        /// <returns>
        /// true if the installation information is complete and valid.
        /// </returns>
        private bool GetInstallInfor(string xmlName)
        {
            object objUninstRegValue;
            // BaseDirectory ends with a separator, so plain concatenation gives a path beside the
            // executable.
            string szInstalledxmlPath = AppDomain.CurrentDomain.BaseDirectory + xmlName;
            if (!System.IO.File.Exists(szInstalledxmlPath))
            {
                return false;
            }

            m_installedXml = (InstalledXmlHelper)XmlHelper.Xml2Object(szInstalledxmlPath, typeof(InstalledXmlHelper));
            if (m_installedXml == null)
            {
                return false;
            }

            // The language file is Resources\<Language>.xaml under the program folder; for
            // example, Language "en" gives ...\Resources\en.xaml.
            string szLanXmlPath = AppDomain.CurrentDomain.BaseDirectory + @"Resources" + string.Format(@"\{0}.xaml", m_installedXml.Config.Language);
            if (!System.IO.File.Exists(szLanXmlPath))
            {
                return false;
            }

            m_trans = new TranslateHelper(szLanXmlPath, m_installedXml.ParamDetails.AddinsProduct);

            string szCalcMD5String;
            // The hash of uninst.xml must equal the InstInfo value in the registry. A missing
            // value or any mismatch makes validation fail.
            if (!MD5Helper.CalcMD5(szInstalledxmlPath, out szCalcMD5String))
            {
                return false;
            }

            if (!RegEditHelper.IsRegExists(string.Format("{0}{1}", m_szMD5RegPath, m_installedXml.ParamDetails.AddinsReg), RegEditHelper.ENUM_RegItemName.InstInfo.ToString(),
                out objUninstRegValue, ""))
            {
                return false;
            }

            if (objUninstRegValue.ToString() != szCalcMD5String)
            {
                return false;
            }

            // Items under SOFTWARE\<AddinsCompany>\<AddinsReg> are treated as components, and an
            // empty list counts as invalid installation data.
            string szAddinsKey = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\{0}\{1}", m_installedXml.ParamDetails.AddinsCompany, m_installedXml.ParamDetails.AddinsReg);
            List<string> lstComponents = RegEditHelper.GetAllItemsByPath(szAddinsKey);
            if (lstComponents.Count == 0)
            {
                return false;
            }

            foreach (string itemComName in lstComponents)
            {
                // Each component key is queued with empty Name and Text and the behaviour Create,
                // so the final DeleteReg over ProductRegList includes it.
                RegDetails itemCom = new RegDetails();
                itemCom.Text = "";
                itemCom.Name = "";
                itemCom.Path = szAddinsKey + "\\" + itemComName;
                itemCom.BehaviorString = "Create";
                m_installedXml.ProductRegList.Add(itemCom);
            }

            if (!RegEditHelper.IsRegExists(szAddinsKey, RegEditHelper.ENUM_RegItemName.Platform.ToString(),
                out objUninstRegValue, ""))
                return false;

            // The Platform value is queued with its current text and the behaviour AddOrCreate,
            // after the component keys.
            RegDetails itemPlatform = new RegDetails();
            itemPlatform.Text = objUninstRegValue.ToString();
            itemPlatform.Name = RegEditHelper.ENUM_RegItemName.Platform.ToString();
            itemPlatform.Path = szAddinsKey;
            itemPlatform.BehaviorString = "AddOrCreate";
            m_installedXml.ProductRegList.Add(itemPlatform);
            return true;
        }

        /// <summary>
        /// to collect the files and directories to be deleted and their total size.
        /// </summary>
        /// <param name="insXml"></param>
        /// <param name="lstComFileInfo"></param>
        /// <param name="lstAddinsFileInfo"></param>
        /// <param name="lstDir2BeDeleted"></param>
        /// <param name="lFileSize"></param>
        /// <returns></returns>
        private bool PrepareDeleteFiles(InstalledXmlHelper insXml, out List<FileInfo> lstComFileInfo,
            out List<FileInfo> lstAddinsFileInfo, out List<string> lstDir2BeDeleted, out long lFileSize)
        {
            // The outputs start empty so that the false return leaves no stale data. A missing
            // Platform value or an empty component list throws instead of returning false.
            lFileSize = 0;
            long lAllFileSize = 0;

            lstComFileInfo = new List<FileInfo>();
            lstAddinsFileInfo = new List<FileInfo>();
            lstDir2BeDeleted = new List<string>();

            List<DirectoryInfo> lstDir = new List<DirectoryInfo>();
            List<string> lstCom = new List<string>();
            List<string> lstPath = new List<string>();
            object objTmp;
            RegistryKey regKey;

            string szAddinsKey = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\{0}\{1}", insXml.ParamDetails.AddinsCompany, insXml.ParamDetails.AddinsReg);
            RegEditHelper.IsRegExists(szAddinsKey, false, out regKey);

            if (!RegEditHelper.IsRegExists(szAddinsKey, RegEditHelper.ENUM_RegItemName.Platform.ToString(),
                out objTmp, ""))
            {
                throw new Exception("Get <Platform> failed");
            }

            lstCom = RegEditHelper.GetAllItemsByPath(szAddinsKey);
            if (lstCom.Count == 0)
            {
                throw new Exception("Get Components failed");
            }

            // Platform holds ';'-separated registry paths, and empty pieces are skipped; for
            // example, "P1;P2;" yields P1 and P2. Each path must carry a Location value, and one
            // missing Location aborts the whole collection with false.
            string[] szPfInfoArray = objTmp.ToString().Split(';');
            foreach (string szPf in szPfInfoArray)
            {
                if (szPf == "")
                {
                    continue;
                }

                if (!RegEditHelper.IsRegExists(szPf, RegEditHelper.ENUM_RegItemName.Location.ToString(),
                    out objTmp, ""))
                {
                    return false;
                }
                lstPath.Add(objTmp.ToString());

            }
            // For each location, the add-in folder is queued for directory removal and every
            // component subfolder is scanned into the component list. The whole add-in folder is
            // then scanned into the add-in list, with the component names passed along.
            foreach (string szPath in lstPath)
            {
                string szAddinsDir = string.Format(@"{0}\{1}", szPath, insXml.ParamDetails.AddinsFolder);
                lstDir2BeDeleted.Add(szAddinsDir);
                //collect com's files
                foreach (string szCom in lstCom)
                {
                    FileProcessHelper.GetAllDirectoriesAndFilesFromPath(
                        string.Format(@"{0}\{1}\{2}", szPath, insXml.ParamDetails.AddinsFolder, szCom), ref
                        lstComFileInfo, ref lstDir, true);
                }
                FileProcessHelper.GetAllDirectoriesAndFilesFromPath(szAddinsDir, ref lstAddinsFileInfo, ref lstDir, true,
                    lstCom);
            }

            // The byte total of both lists, also kept in m_lSize, becomes the progress bar
            // maximum.
            lstComFileInfo.ForEach(x => lAllFileSize += x.Length);
            lstAddinsFileInfo.ForEach(x => lAllFileSize += x.Length);

            lFileSize = lAllFileSize;
            m_lSize = lAllFileSize;
            return true;
        }

        /// <summary>
        /// to uninstall
        /// </summary>
        private void Uninstall()
        {
            Thread.Sleep(1000);
            //Delete files FileProcessHelper
            List<FileInfo> lstComFileInfo = new List<FileInfo>();
            List<FileInfo> lstAddinsFileInfo = new List<FileInfo>();
            List<string> lstDir2BeDelete = new List<string>();
            long lFileSize = 0;

            //collect the files and directories of the addins to be deleted; without a platform's
            //Location nothing is removed and the record is reported lost
            if (!PrepareDeleteFiles(m_installedXml, out lstComFileInfo, out lstAddinsFileInfo, out lstDir2BeDelete, out lFileSize))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    btn_confirm.IsEnabled = true;
                    txt_uninstalling.Text = m_trans.L(TranslateHelper.ENUM_Translate.Uninstall_LostInstalledInfor);
                }));
                return;
            }

            // The controls belong to the UI thread, so this worker reaches them only through
            // Dispatcher.Invoke, which waits until the update has run.
            this.Dispatcher.Invoke(new Action(() =>
            {
                iProgress.SetMaximumValue(lFileSize);
            }));

            DeleteFileInfo delObj = new DeleteFileInfo();
            delObj.IProgressBar = iProgress;
            delObj.DelFilesList = lstComFileInfo;
            delObj.DelDirList = lstDir2BeDelete;
            // The progress step per file is the average file size: 1000 bytes over 4 files gives
            // 250. With no files the step is 0, which avoids a division by zero.
            delObj.AddUnit = (lstComFileInfo.Count + lstAddinsFileInfo.Count) > 0 ? lFileSize / (lstComFileInfo.Count + lstAddinsFileInfo.Count) : 0;
            delObj.FileType = FileProcessHelper.ENUM_FileType.ComponentsFiles;
            delObj.DoneSize = 0;
            delObj.IsModify = false;
            // Component files go first, then the component registry entries, then the add-in
            // files, so components under AddinsFolder are handled before the folder as a whole.
            FileProcessHelper.DeleteFiles(delObj);

            m_installedXml.ComponentsReg.ForEach(delegate(CommonReg comCol)
            {
                RegEditHelper.DeleteReg(comCol.ComReg);
            });

            DeleteFileInfo delObjAddins = new DeleteFileInfo();
            delObjAddins.IProgressBar = iProgress;
            delObjAddins.DelFilesList = lstAddinsFileInfo;
            delObjAddins.DelDirList = lstDir2BeDelete;
            delObjAddins.AddUnit = delObj.AddUnit;
            delObjAddins.FileType = FileProcessHelper.ENUM_FileType.AddinsFiles;
            // The second pass continues the progress count from the first: DoneSize is read after
            // the first DeleteFiles call, and FullSize is the combined total.
            delObjAddins.DoneSize = delObj.DoneSize;
            delObjAddins.FullSize = lFileSize;
            delObjAddins.IsModify = false;

            // The uninstall entry is appended to ProductRegList so the final DeleteReg call covers
            // it together with the product entries.
            RegDetails itemUninstReg = new RegDetails();
            itemUninstReg.Path = m_installedXml.ParamDetails.UninstRegPath;
            itemUninstReg.Name = "";
            itemUninstReg.Text = "";
            itemUninstReg.BehaviorString = "Create";
            m_installedXml.ProductRegList.Add(itemUninstReg);

            FileProcessHelper.DeleteFiles(delObjAddins);

            //delete <Addins> Registry
            RegEditHelper.DeleteReg(m_installedXml.AddinsReg);
            //delete <Product> Registry
            RegEditHelper.DeleteReg(m_installedXml.ProductRegList);
            // Re-enabling the button also lifts the close block in Window_Closing.
            this.Dispatcher.Invoke(new Action(() =>
            {
                btn_confirm.IsEnabled = true;
                txt_uninstalling.Text = m_trans.L(TranslateHelper.ENUM_Translate.Uninstall_Finish);
            }));
        }
    }
}
