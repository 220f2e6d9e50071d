/*
 * Drives an add-in installer window through tabs whose order follows ENUM_SetupTab. Loading reads
 * and merges the setup XML files and waits for the CAD process to close. It then finds supported
 * platforms in the registry and decides, from uninst.xml and its MD5 in the registry, whether to
 * open MaintainMode or Welcome. StartInstall gathers and maps the package files on the UI thread,
 * and Install then runs on a worker thread to remove dropped components, copy files and write
 * uninst.xml, md5.xml and the registry entries. Cancel during copying marks the last copied file
 * so that the copier rolls back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static Setup.SetupHelper;
using static Setup.TranslateHelper;
using static Setup.RegEditHelper;
using static Setup.iMessageBox;

namespace Setup
{
    /// <summary>
    /// The installer's main window: reads setup.xml beside Setup.exe and leads through the tabs of
    /// ENUM_SetupTab, or through MaintainMode when the add-in is installed already.
    /// </summary>
    public partial class SetupMain : Window
    {
        #region Fields
        /// <summary>
        /// Put in front of the name of a setup XML file that could not be read; the message is
        /// shown before the window closes.
        /// </summary>
        private const string m_szError = "The package was corrupted, please download it again: ";
        // the setup xml's Evaluate enumerable filled with the chosen platforms, and its Fixed
        // enumerable of components
        private const string m_szPlatforms = "Platforms";
        private const string m_szComponents = "Components";
        /// <summary>
        /// File names are appended straight to this folder, as in m_szBaseDir + "uninst.xml".
        /// </summary>
        private readonly string m_szBaseDir = AppDomain.CurrentDomain.BaseDirectory;
        // where iUninstall reads the MD5 of uninst.xml
        private string m_szMD5RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Norlafen\";
        /// <summary>
        /// Built in Window_Loaded from the company and reg names. Its subkeys name the installed
        /// components and its Platform value names the installed platforms.
        /// </summary>
        private string m_szAddinsKey;
        private SetupInfor m_setupInfor;
        private ParamDetail m_param;
        private TranslateHelper m_trans;
        /// <summary>
        /// Kept parallel to m_lstPlatformData: DetectPlatforms adds to both lists together, and
        /// Install pairs them by index.
        /// </summary>
        private List<PlatformDetail> m_lstPlatforms = new List<PlatformDetail>();
        private List<PlatformData> m_lstPlatformData = new List<PlatformData>();
        private List<ComponentDetail> m_lstComponents = new List<ComponentDetail>();
        /// <summary>
        /// Filled only when the add-in is installed. On a fresh install it stays empty, so Install
        /// removes nothing.
        /// </summary>
        private List<string> m_lstInstalledComs = new List<string>();
        /// <summary>
        /// Read from uninst.xml only when the add-in is installed; RemoveComponent uses it to find
        /// a component's recorded registry entries.
        /// </summary>
        private InstalledXmlHelper m_installedXml;
        private bool m_bInstalled;
        /// <summary>
        /// Every package file of this run, kept so that md5.xml can be written after copying.
        /// </summary>
        private List<FileInfo> m_lstFiles;
        /// <summary>
        /// Shared by the copier and the cancel button. StartInstall sets it before the Installing
        /// tab is shown, so a cancel during copying finds it set.
        /// </summary>
        private FileBaseInfor m_cpyInfo;
        #endregion

        #region Constructor
        public SetupMain()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Method
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                m_setupInfor = ReadSetupXml("setup.xml");
                // Features lists further XML files that are merged into setup.xml before
                // OnInitializing. A file that fails to read throws, and the catch shows the
                // message and closes the window.
                m_setupInfor.Features?.Items.ForEach(x => m_setupInfor.MergeWith(ReadSetupXml(x)));
                m_setupInfor.OnInitializing();
                m_param = m_setupInfor.ParamDetail;
                // The language file is Resources\<language>.xaml beside the executable.
                m_trans = new TranslateHelper(string.Format(@"{0}Resources\{1}.xaml", m_szBaseDir, m_setupInfor.Config.Language), m_param.AddinsProduct);
                Title = m_param.AddinsProduct;
                Translate(this);
            }
            catch (Exception ex)
            {
                iMessageBox.Show(ex.Message, "Error", ENUM_MSGBUTTON.Ok);
                Close();
                return;
            }
            // Checked only after the settings are read, because the CAD process name comes from
            // them. Giving up closes the installer.
            if (!IsCadClosed())
            {
                Close();
                return;
            }

            m_szAddinsKey = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\{0}\{1}", m_param.AddinsCompany, m_param.AddinsReg);
            DetectPlatforms();
            // The list follows the Components enumerable's order, and Install later filters that
            // enumerable by index against this list, so the two must stay aligned. Each item needs
            // both a Component entry and a Description entry.
            m_setupInfor.GetFixedEnumerable(m_szComponents).Items.ForEach(x => m_lstComponents.Add(new ComponentDetail
            {
                Name = x.Items.Find(y => y.Name == "Component").Text,
                Description = x.Items.Find(y => y.Name == "Description").Text,
                IsChecked = true
            }));

            // installed: uninst.xml beside Setup.exe with its MD5 in the registry, as iUninstall checks
            string szMD5;
            object objValue;
            // All three conditions must hold: uninst.xml can be hashed, the registry holds
            // InstInfo for the add-in, and the two values match. A uninst.xml changed after
            // install therefore counts as not installed.
            m_bInstalled = MD5Helper.CalcMD5(m_szBaseDir + "uninst.xml", out szMD5)
                && RegEditHelper.IsRegExists(m_szMD5RegPath + m_param.AddinsReg, ENUM_RegItemName.InstInfo.ToString(), out objValue)
                && objValue.ToString() == szMD5;
            if (m_bInstalled)
            {
                // the installed choice: Platform and the components' keys under the add-in's key
                m_installedXml = (InstalledXmlHelper)XmlHelper.Xml2Object(m_szBaseDir + "uninst.xml", typeof(InstalledXmlHelper));
                m_lstInstalledComs = RegEditHelper.GetAllItemsByPath(m_szAddinsKey);
                // Only objValue is used here; when it is null, every platform ends up unchecked.
                RegEditHelper.IsRegExists(m_szAddinsKey, ENUM_RegItemName.Platform.ToString(), out objValue);
                // Platform holds names each followed by a semicolon, the form Install writes. For
                // example, "A;B;" splits into A, B and an empty name, so platforms A and B are
                // checked.
                m_lstPlatforms.ForEach(x => x.IsChecked = objValue != null && objValue.ToString().Split(';').Contains(x.Reg));
                // A component counts as installed when a subkey with its name exists under the
                // add-in's key.
                m_lstComponents.ForEach(x => x.IsChecked = m_lstInstalledComs.Contains(x.Name));
            }
            else if (m_lstPlatforms.Count == 0)
            {
                // Only a fresh install needs a detected platform; an installed add-in can still
                // open MaintainMode and be uninstalled.
                ShowMessage(ENUM_Translate.UI_NoSupportedPlatforms);
                Close();
                return;
            }
            lst_platforms.ItemsSource = m_lstPlatforms;
            lst_components.ItemsSource = m_lstComponents;
            // The tab index is the ENUM_SetupTab value, so the enum's order must match the order
            // of the tabs.
            tab_container.SelectedIndex = (int)(m_bInstalled ? ENUM_SetupTab.MaintainMode : ENUM_SetupTab.Welcome);
            UpdateButtons();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Copying stops through Cancel only, so that it rolls back.
            e.Cancel = tab_container.SelectedIndex == (int)ENUM_SetupTab.Installing;
        }

        private void Tab_container_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lists inside the tabs raise this event too.
            if (e.OriginalSource == tab_container)
            {
                UpdateButtons();
            }
        }

        private void Rbtn_Click(object sender, RoutedEventArgs e)
        {
            // The radio buttons re-evaluate the buttons, so accepting on the Authorization tab
            // enables Next.
            UpdateButtons();
        }

        private void Btn_back_Click(object sender, RoutedEventArgs e)
        {
            // Modify starts at the components, so from there it goes back to MaintainMode.
            int iTab = tab_container.SelectedIndex;
            // Every other case goes to the previous index, including ChooseComponents on a fresh
            // install.
            tab_container.SelectedIndex = m_bInstalled && iTab == (int)ENUM_SetupTab.ChooseComponents ? (int)ENUM_SetupTab.MaintainMode : iTab - 1;
        }

        private void Btn_next_Click(object sender, RoutedEventArgs e)
        {
            ENUM_SetupTab eTab = (ENUM_SetupTab)tab_container.SelectedIndex;
            // On MaintainMode, Next runs the chosen maintenance action instead of moving to the
            // next tab.
            if (eTab == ENUM_SetupTab.MaintainMode)
            {
                Maintain();
                return;
            }
            // A platform and a component must be chosen to go on.
            if ((eTab == ENUM_SetupTab.ChoosePlatforms && !m_lstPlatforms.Exists(x => x.IsChecked))
                || (eTab == ENUM_SetupTab.ChooseComponents && !m_lstComponents.Exists(x => x.IsChecked)))
            {
                return;
            }
            if (eTab == ENUM_SetupTab.ChooseComponents)
            {
                // The summary is built from the current choices just as the Ready tab is entered.
                ShowReady();
            }
            // Moving forward by one relies on the tabs being in ENUM_SetupTab order.
            tab_container.SelectedIndex = (int)eTab + 1;
        }

        private void Btn_install_Click(object sender, RoutedEventArgs e)
        {
            // Used for both a fresh install and a Modify: every file of the chosen components is
            // copied.
            StartInstall(false);
        }

        private void Btn_finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Outside copying, Cancel only asks for confirmation and then closes the window.
            if (tab_container.SelectedIndex != (int)ENUM_SetupTab.Installing)
            {
                if (ShowMessage(ENUM_Translate.UI_Exit, ENUM_MSGBUTTON.YESNO, ENUM_ICONTYPE.ATTENTION) == true)
                {
                    Close();
                }
                return;
            }
            // CopyFiles rolls back once the last recorded file's CanGo is cleared.
            if (ShowMessage(ENUM_Translate.UI_CancelInstall, ENUM_MSGBUTTON.YESNO, ENUM_ICONTYPE.ATTENTION) == true
                && m_cpyInfo.DoneFileInfoList.Count != 0)
            {
                // When no file has been recorded yet there is nothing to mark, and the request has
                // no effect.
                txt_installing.Text = m_trans.L(ENUM_Translate.Installing_PrepareRollBack);
                m_cpyInfo.DoneFileInfoList.Last().CanGo = false;
            }
        }

        private void UpdateButtons()
        {
            ENUM_SetupTab eTab = (ENUM_SetupTab)tab_container.SelectedIndex;
            // Finish and Interrupt are the end tabs: on them only Finish is shown, and Cancel is
            // shown on every other tab.
            bool bEnd = eTab == ENUM_SetupTab.Finish || eTab == ENUM_SetupTab.Interrupt;
            btn_back.Visibility = ToVisibility(eTab > ENUM_SetupTab.Welcome && eTab < ENUM_SetupTab.Installing);
            btn_next.Visibility = ToVisibility(eTab < ENUM_SetupTab.Ready || eTab == ENUM_SetupTab.MaintainMode);
            // Next is disabled only on Authorization while the accept button is not checked;
            // IsChecked is a bool?, so null also disables it.
            btn_next.IsEnabled = eTab != ENUM_SetupTab.Authorization || rbtn_accept.IsChecked == true;
            btn_install.Visibility = ToVisibility(eTab == ENUM_SetupTab.Ready);
            btn_finish.Visibility = ToVisibility(bEnd);
            btn_cancel.Visibility = ToVisibility(!bEnd);
        }

        private static Visibility ToVisibility(bool bVisible)
        {
            return bVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the caption of every control whose Tag names an ENUM_Translate member.
        /// </summary>
        private void Translate(DependencyObject oParent)
        {
            foreach (object oChild in LogicalTreeHelper.GetChildren(oParent))
            {
                // Children that are not framework elements, such as plain string content, are
                // skipped together with anything under them.
                FrameworkElement oElement = oChild as FrameworkElement;
                if (oElement == null)
                {
                    continue;
                }
                if (oElement.Tag is string szTag)
                {
                    // A string Tag must exactly name an ENUM_Translate member, or Enum.Parse
                    // throws. Since this runs inside Window_Loaded's try, such a throw closes the
                    // window with the message.
                    string szText = m_trans.L((ENUM_Translate)Enum.Parse(typeof(ENUM_Translate), szTag));
                    // HeaderedContentControl is tested before the ContentControl fallback because
                    // it derives from ContentControl and would otherwise get Content instead of
                    // Header. Any other tagged element must be a ContentControl for the cast to
                    // succeed.
                    if (oElement is TextBlock)
                        ((TextBlock)oElement).Text = szText;
                    else if (oElement is HeaderedContentControl)
                        ((HeaderedContentControl)oElement).Header = szText;
                    else
                        ((ContentControl)oElement).Content = szText;
                }
                // Recurses into every framework element, tagged or not, so captions nested inside
                // panels and tabs are reached.
                Translate(oElement);
            }
        }

        private bool? ShowMessage(ENUM_Translate eMsg, ENUM_MSGBUTTON eButtonType = ENUM_MSGBUTTON.OK, ENUM_ICONTYPE eIconType = ENUM_ICONTYPE.ERROR)
        {
            // The icon only picks the title: iMessageBox's icon tab holds no buttons, so a box shown with
            // an icon could be neither answered nor closed.
            string szTitle = eIconType == ENUM_ICONTYPE.ERROR ? m_trans.L(ENUM_Translate.UI_Error) : Title;
            return iMessageBox.Show(this, m_trans, m_trans.L(eMsg), szTitle, eButtonType);
        }

        private SetupInfor ReadSetupXml(string szXmlName)
        {
            // The path is relative to the executable's folder; a null result from Xml2Object
            // becomes the corrupted-package error.
            SetupInfor infor = (SetupInfor)XmlHelper.Xml2Object(m_szBaseDir + szXmlName, typeof(SetupInfor));
            if (infor == null)
            {
                throw new Exception(m_szError + szXmlName);
            }
            return infor;
        }

        /// <summary>
        /// Asks until the CAD process is closed; false when the user gives up.
        /// </summary>
        private bool IsCadClosed()
        {
            // GetProcessesByName expects the name without its extension, so "x.exe" becomes "x".
            // The loop checks again after each OK, so pressing OK while CAD still runs asks again.
            while (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(m_param.CadProcess)).Length != 0)
            {
                if (ShowMessage(ENUM_Translate.UI_CadProcessIsRunning, ENUM_MSGBUTTON.OKCANCEL, ENUM_ICONTYPE.ATTENTION) != true)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A platform is found where its key (the Platform's name) holds a Location with the CAD
        /// process in it; the Platform's Local items give its other details by their names.
        /// </summary>
        private void DetectPlatforms()
        {
            foreach (Key oPlatform in m_setupInfor.Platforms)
            {
                object objLocation;
                if (!RegEditHelper.IsRegExists(oPlatform.Name, ENUM_RegItemName.Location.ToString(), out objLocation, m_param.CadProcess))
                {
                    continue;
                }
                // Each platform found starts checked; when the add-in is installed, Window_Loaded
                // then resets this from the registry.
                PlatformDetail oDetail = new PlatformDetail
                {
                    Reg = oPlatform.Name,
                    Location = objLocation.ToString(),
                    BuildPlatform = RegEditHelper.DetectProgramsPlatform(objLocation + "\\" + m_param.CadProcess),
                    IsChecked = true
                };
                // Each Local item's Name must be a string property of PlatformDetail, because
                // GetProperty returns null for an unknown name and SetValue then throws.
                oPlatform.Items.FindAll(x => x.Behavior == ItemBehavior.Local).ForEach(x => typeof(PlatformDetail).GetProperty(x.Name).SetValue(oDetail, x.Text, null));
                m_lstPlatforms.Add(oDetail);
                // These two name and value pairs later fill the Platforms template for this
                // platform in Install.
                m_lstPlatformData.Add(new PlatformData
                {
                    mapEnumItems = new Dictionary<string, string>
                    {
                        { ENUM_RegItemName.Platform.ToString(), oDetail.Reg },
                        { ENUM_RegItemName.Location.ToString(), oDetail.Location }
                    }
                });
            }
        }

        private void ShowReady()
        {
            List<PlatformDetail> lstPlatforms = m_lstPlatforms.FindAll(x => x.IsChecked);
            // Builds three blocks, each a heading followed by indented lines such as "    <name>
            // (<build>)", "    <location>\<add-in folder>" and "    <component>", with blank lines
            // between the blocks.
            txt_ready.Text = string.Format("{0}\n{1}\n\n{2}\n{3}\n\n{4}\n{5}",
                m_trans.L(ENUM_Translate.Ready_IncludePlatforms), string.Join("\n", lstPlatforms.Select(x => string.Format("    {0} ({1})", x.Name, x.BuildPlatform))),
                m_trans.L(ENUM_Translate.Ready_IncludeFolders), string.Join("\n", lstPlatforms.Select(x => string.Format(@"    {0}\{1}", x.Location, m_param.AddinsFolder))),
                m_trans.L(ENUM_Translate.Ready_IncludeComponent), string.Join("\n", m_lstComponents.FindAll(x => x.IsChecked).Select(x => "    " + x.Name)));
        }

        /// <summary>
        /// Modify goes back to the components; Repair and Uninstall start at once.
        /// </summary>
        private void Maintain()
        {
            if (rbtn_modify.IsChecked != true && rbtn_repair.IsChecked != true)
            {
                // Uninstall hands over to iUninstall as a dialog while this window is hidden, then
                // closes the installer.
                Hide();
                new iUninstall().ShowDialog();
                Close();
                return;
            }
            // Modify and Repair work on the platforms that Platform names in the registry.
            if (!m_lstPlatforms.Exists(x => x.IsChecked))
            {
                ShowMessage(ENUM_Translate.Maintain_Repair_LostRegInfo);
                return;
            }
            if (rbtn_modify.IsChecked == true)
            {
                tab_container.SelectedIndex = (int)ENUM_SetupTab.ChooseComponents;
            }
            else
            {
                // Repair reinstalls the chosen components on the registered platforms, copying
                // only files that differ.
                StartInstall(true);
            }
        }

        private void ShowState(ENUM_Translate eState)
        {
            // Invoke runs the update on the UI thread, because Install and RemoveComponent call
            // this method from the worker thread.
            Dispatcher.Invoke(new Action(() => txt_installing.Text = m_trans.L(eState)));
        }
        #endregion

        #region Install
        /// <summary>
        /// Collects the package's data\ files: the add-in's own beside the components' folders, and
        /// those of each chosen component; maps them into each chosen platform's add-in folder and
        /// copies them on a worker thread. A repair copies only the files whose installed copy
        /// differs from md5.xml.
        /// </summary>
        private void StartInstall(bool bRepair)
        {
            // CAD may have been started since the window loaded, so it is checked again before any
            // file is touched.
            if (!IsCadClosed())
            {
                return;
            }
            string szDataPath = m_szBaseDir + "data";
            List<FileInfo> lstFiles = new List<FileInfo>();
            List<DirectoryInfo> lstDirs = new List<DirectoryInfo>();
            List<Dictionary<string, string>> lstDicSrcPath2DestPath;
            if (!FileProcessHelper.GetAllDirectoriesAndFilesFromPath(szDataPath, ref lstFiles, ref lstDirs, true, m_lstComponents.Select(x => x.Name).ToList()))
            {
                ShowMessage(ENUM_Translate.UI_GetAddinsFilesFailed);
                return;
            }
            foreach (ComponentDetail oCom in m_lstComponents.FindAll(x => x.IsChecked))
            {
                string szComPath = szDataPath + "\\" + oCom.Name;
                // The component's folder itself is added to the directory list so that it is
                // mapped along with its contents.
                lstDirs.Add(new DirectoryInfo(szComPath));
                if (!FileProcessHelper.GetAllDirectoriesAndFilesFromPath(szComPath, ref lstFiles, ref lstDirs, true))
                {
                    ShowMessage(ENUM_Translate.UI_GetComponentsFilesFailed);
                    return;
                }
            }
            // The destinations are <platform location>\<add-in folder> for each checked platform.
            // Creating the folders can fail at this step, which is what the message reports.
            if (!FileProcessHelper.GetCopyFileInfo(lstFiles, lstDirs, m_lstPlatforms.FindAll(x => x.IsChecked).Select(x => x.Location + "\\" + m_param.AddinsFolder).ToList(), out lstDicSrcPath2DestPath))
            {
                ShowMessage(ENUM_Translate.UI_CreateDirectoryFailed);
                return;
            }
            if (bRepair)
            {
                // If md5.xml yields null, no pair is removed and every file is copied.
                FilesMD5 oPackageMD5 = (FilesMD5)XmlHelper.Xml2Object(m_szBaseDir + "md5.xml", typeof(FilesMD5));
                foreach (Dictionary<string, string> dic in lstDicSrcPath2DestPath)
                {
                    // The keys are copied into a list so that entries can be removed from the
                    // dictionary during the loop.
                    foreach (string szSrcPath in dic.Keys.ToList())
                    {
                        // the installed copy under the name md5.xml gives the package's file
                        string szMD5;
                        // Hashes the installed destination file, dic[szSrcPath], not the package
                        // file.
                        MD5Helper.CalcMD5(dic[szSrcPath], out szMD5);
                        // Names in md5.xml start at "data\": a source path ...\data\Comp\a.dll is
                        // looked up as data\Comp\a.dll.
                        List<FileMD5Info> lstInstalled = new List<FileMD5Info> { new FileMD5Info { FileName = szSrcPath.Substring(szSrcPath.IndexOf("data\\")), MD5 = szMD5 } };
                        if (oPackageMD5 != null && lstInstalled.SameMD5(oPackageMD5.FileMD5List.FindAll(x => x.FileName == lstInstalled[0].FileName)))
                        {
                            // A file that matches is dropped from the copy map, so the repair
                            // leaves the installed copy untouched.
                            dic.Remove(szSrcPath);
                        }
                    }
                }
            }

            m_lstFiles = lstFiles;
            m_cpyInfo = new FileBaseInfor
            {
                TxtCopied = m_trans.L(ENUM_Translate.Installing_Copied),
                TxtDeleted = m_trans.L(ENUM_Translate.Installing_Deleted),
                TxtUnmodified = m_trans.L(ENUM_Translate.Installing_Unmodified),
                TxtStartRollBack = m_trans.L(ENUM_Translate.Installing_StartRollBack),
                TxtShowInfo = txt_info,
                ScrollInfo = scv_info,
                IProgressBar = ipb_progress,
                TabContainer = tab_container,
                LstDicSrcPath2DestPath = lstDicSrcPath2DestPath,
                DoneFileInfoList = new List<DoneFileInfo>()
            };
            // The progress maximum is the total number of source bytes across all maps; for
            // example, two platforms sharing 5 MB of files give 10 MB.
            ipb_progress.SetMaximumValue(lstDicSrcPath2DestPath.Sum(dic => dic.Keys.Sum(x => new FileInfo(x).Length)));
            // Once Installing is shown, Window_Closing refuses to close the window and Back is
            // hidden.
            tab_container.SelectedIndex = (int)ENUM_SetupTab.Installing;
            // As a background thread it does not keep the process alive once the window has
            // closed.
            new Thread(Install) { IsBackground = true }.Start();
        }

        /// <summary>
        /// On the worker thread: takes away the components a modify dropped, copies the files, then
        /// writes the entries, uninst.xml with its MD5, the add-in's key and the uninstall entry.
        /// </summary>
        private void Install()
        {
            // Removes only installed components that are now unchecked; on a fresh install
            // m_lstInstalledComs is empty, so nothing is removed.
            foreach (ComponentDetail oCom in m_lstComponents.FindAll(x => !x.IsChecked && m_lstInstalledComs.Contains(x.Name)))
            {
                RemoveComponent(oCom.Name);
            }
            ShowState(ENUM_Translate.Installing_Copying);
            FileProcessHelper.CopyFiles(m_cpyInfo);
            // A cleared CanGo made CopyFiles roll back and show the Interrupt tab.
            if (m_cpyInfo.DoneFileInfoList.Count != 0 && !m_cpyInfo.DoneFileInfoList.Last().CanGo)
            {
                return;
            }

            ShowState(ENUM_Translate.Installing_AddingStartInfo);
            // Holds the configuration, the parameters and one empty registry list per chosen
            // component; the install hooks below receive it by ref.
            InstalledXmlHelper installedXml = new InstalledXmlHelper { Config = m_setupInfor.Config, ParamDetails = m_param };
            List<ComponentDetail> lstComs = m_lstComponents.FindAll(x => x.IsChecked);
            lstComs.ForEach(x => installedXml.ComponentsReg.Add(new CommonReg { Name = x.Name, ComReg = new List<RegDetails>() }));
            // The entries expand over the chosen platforms and components.
            SetupHelper.Enumerable enumPlatforms = new SetupHelper.Enumerable();
            // The i-th platform's data sits at the same index in m_lstPlatformData, so each
            // checked platform expands the Platforms template with its own Platform and Location
            // values.
            for (int i = 0; i < m_lstPlatforms.Count; i++)
            {
                if (m_lstPlatforms[i].IsChecked)
                {
                    enumPlatforms.CreateFrom(m_setupInfor.GetTemplateEnumerable(m_szPlatforms), m_lstPlatformData[i].mapEnumItems);
                }
            }
            // The expanded enumerable is assigned to the setup's enumerables under the Platforms
            // name before the install hooks run.
            enumPlatforms.AssignTo(m_setupInfor.Enumerables, m_szPlatforms);
            SetupHelper.Enumerable enumComponents = m_setupInfor.GetFixedEnumerable(m_szComponents);
            // Filters by index against m_lstComponents, which is valid because Window_Loaded built
            // that list from this same enumerable in the same order.
            enumComponents.Items = enumComponents.Items.Where((x, i) => m_lstComponents[i].IsChecked).ToList();
            // The feature hooks run before the add-in's own hook.
            m_setupInfor.OnFeatureInstalled(ref installedXml);
            m_setupInfor.OnAddinsInstalled(ref installedXml);

            ShowState(ENUM_Translate.Installing_CreatingInstallInfo);
            string szMD5;
            // uninst.xml must be written before it is hashed so that InstInfo matches the file
            // Window_Loaded hashes later; a uninst.xml changed afterwards would make the add-in
            // look not installed.
            XmlHelper.Object2Xml(m_szBaseDir + "uninst.xml", installedXml);
            // md5.xml lists every package file, even after a repair that copied only some of them,
            // so the next repair compares against the full package.
            XmlHelper.Object2Xml(m_szBaseDir + "md5.xml", MD5Helper.GetMD5Info(m_lstFiles));
            MD5Helper.CalcMD5(m_szBaseDir + "uninst.xml", out szMD5);
            // Each chosen component gets a subkey under the add-in's key, and Window_Loaded reads
            // these subkeys back as the installed components.
            List<RegDetails> lstReg = lstComs.Select(x => new RegDetails { Path = m_szAddinsKey + "\\" + x.Name, Name = "" }).ToList();
            // Joins the chosen platforms' names, each followed by a semicolon, such as "A;B;",
            // which is the form Window_Loaded splits.
            lstReg.Add(new RegDetails { Path = m_szAddinsKey, Name = ENUM_RegItemName.Platform.ToString(), Text = string.Concat(m_lstPlatforms.FindAll(x => x.IsChecked).Select(x => x.Reg + ";")) });
            lstReg.Add(new RegDetails { Path = m_szMD5RegPath + m_param.AddinsReg, Name = ENUM_RegItemName.InstInfo.ToString(), Text = szMD5 });
            lstReg.Add(new RegDetails { Path = m_param.UninstRegPath, Name = "DisplayName", Text = m_param.AddinsProduct });
            lstReg.Add(new RegDetails { Path = m_param.UninstRegPath, Name = "Publisher", Text = m_param.AddinsPublisher });
            // UninstallString points to this running executable, which finds uninst.xml beside it
            // and opens in MaintainMode.
            lstReg.Add(new RegDetails { Path = m_param.UninstRegPath, Name = "UninstallString", Text = Assembly.GetEntryAssembly().Location });
            RegEditHelper.ProcessRegItem(lstReg);
            // Finish is selected through the dispatcher because this code runs on the worker
            // thread.
            Dispatcher.Invoke(new Action(() => tab_container.SelectedIndex = (int)ENUM_SetupTab.Finish));
        }

        /// <summary>
        /// Modify: deletes a dropped component's files from each platform, the entries uninst.xml
        /// records for it and its key under the add-in's key.
        /// </summary>
        private void RemoveComponent(string szCom)
        {
            List<FileInfo> lstFiles = new List<FileInfo>();
            List<DirectoryInfo> lstDirs = new List<DirectoryInfo>();
            // Gathers the component's folder under each chosen platform's add-in folder, so its
            // files are deleted from every platform.
            foreach (PlatformDetail oPlatform in m_lstPlatforms.FindAll(x => x.IsChecked))
            {
                FileProcessHelper.GetAllDirectoriesAndFilesFromPath(string.Format(@"{0}\{1}\{2}", oPlatform.Location, m_param.AddinsFolder, szCom), ref lstFiles, ref lstDirs, true);
            }
            ShowState(ENUM_Translate.Installing_Deleteing);
            // TxtDeleted comes from m_cpyInfo, which StartInstall sets before it starts the worker
            // thread.
            FileProcessHelper.DeleteFiles(new DeleteFileInfo
            {
                TxtDeleted = m_cpyInfo.TxtDeleted,
                TxtShowInfo = txt_info,
                ScrollInfo = scv_info,
                IProgressBar = ipb_progress,
                DelFilesList = lstFiles,
                DelDirList = new List<string>(),
                FileType = FileProcessHelper.ENUM_FileType.ComponentsFiles,
                IsModify = true
            });
            // m_installedXml is set here, because only installed components reach this method, and
            // those exist only when uninst.xml was read at load.
            m_installedXml.ComponentsReg.FindAll(x => x.Name == szCom).ForEach(x => RegEditHelper.DeleteReg(x.ComReg));
            // Deleting the component's subkey, with the same Path and empty Name that Install
            // writes, stops the next load from listing the component as installed.
            RegEditHelper.DeleteReg(new List<RegDetails> { new RegDetails { Path = m_szAddinsKey + "\\" + szCom, Name = "", Behavior = RegBehavior.Create } });
        }
        #endregion
    }
}
