/*
 * Loads a XAML ResourceDictionary of translated strings from a file and looks strings up either by
 * an ENUM_Translate member, whose name serves as the key, or by a raw key. The dictionary is read
 * once in the constructor, and both lookups need it to have loaded.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
namespace Setup
{
    public class TranslateHelper
    {
        public enum ENUM_Translate
        {
            BTN_Back,
            BTN_Next,
            BTN_Install,
            BTN_Finish,
            BTN_Ok,
            BTN_Cancel,
            BTN_Yes,
            BTN_No,

            UI_Exit,
            UI_Error,
            UI_CadProcessIsRunning,
            UI_NoSupportedPlatforms,
            UI_GetAddinsFilesFailed,
            UI_GetComponentsFilesFailed,
            UI_CreateDirectoryFailed,
            UI_CancelInstall,
            UI_NetFrameworkNotSupported,

            Welcome_Title,
            Welcome_Subtitle,
            Welcome_SubContent,

            Authorize_Subtitle,
            Authorize_SubContent,
            RBTN_Accept,
            RBTN_NotAccept,

            Platform_Subtitle,
            Platform_SubContent,
            GPB_TargetFolder,

            Component_Subtitle,
            Component_SubContent,
            GPB_ComponentDescription,

            Ready_Subtitle,
            Ready_SubContent,
            Ready_TipText,
            Ready_CurrentOption,
            Ready_IncludePlatforms,
            Ready_IncludeFolders,
            Ready_IncludeComponent,

            Installing_Subtitle,
            Installing_Copying,
            Installing_Copied,
            Installing_Deleteing,
            Installing_Deleted,
            Installing_Unmodified,
            Installing_PrepareRollBack,
            Installing_StartRollBack,
            Installing_AddingStartInfo,
            Installing_CreatingInstallInfo,

            Finish_Subtitle,
            Finish_FinishTitle,
            Finish_FinishContent,
            Finish_TipText,

            Interrupt_Subtitle,
            Interrupt_InterruptTitle,
            Interrupt_InterruptContent,
            Interrupt_TipText,
            
            Maintain_Subtitle,
            Maintain_SubContent,
            Maintain_Modify,
            Maintain_ModifyText,
            Maintain_Repair,
            Maintain_RepairText,
            Maintain_Uninstall,
            Maintain_UninstallText,
            Maintain_Repair_LostRegInfo,

            Uninstall_Title,
            Uninstall_LostInstalledInfor,
            Uninstall_ConfirmInfor,
            Uninstall_Uninstalling,
            Uninstall_Finish
        }

        /// <summary>
        /// Loads the table at once; when loading fails, TransTable is left null.
        /// </summary>
        public TranslateHelper(string szLanResPath, string szAddinsProduct)
        {
            m_szAddinsProduct = szAddinsProduct;
            TransTable = GetLanguageResource(szLanResPath);
        }

        ResourceDictionary TransTable { get; set; }

        /// <summary>
        /// Returns null for a missing file, for a result that is not a dictionary or has no
        /// entries, and on any exception, in which case the message is also shown in an error box.
        /// With XmlResolver set to null, external resources referenced by the file are not fetched.
        /// </summary>
        ResourceDictionary GetLanguageResource(string resourcePath)
        {
            if( !File.Exists(resourcePath) )
                return null;

            try
            {
                XmlTextReader readerXaml = new XmlTextReader(resourcePath);
                readerXaml.XmlResolver = null;
                XmlReaderSettings set = new XmlReaderSettings();

                ResourceDictionary dicRes = XamlReader.Load(XmlReader.Create(readerXaml, set)) as ResourceDictionary;
                readerXaml.Close();
                if(dicRes != null && dicRes.Count > 0)
                    return dicRes;
                return null;
            }
            catch (Exception e)
            {
                iMessageBox.Show(e.Message, "Error", iMessageBox.ENUM_MSGBUTTON.Ok);
                return null;
            }
        }


        readonly string m_szAddinsProduct;
        /// <summary>
        /// Uses the enum member's name as the key, then turns every # into a line break and every *
        /// into the product name; e.g. Install *#now with product Foo gives Install Foo, with now
        /// on the next line. The key must be present in a loaded table, since ToString is called on
        /// the lookup result.
        /// </summary>
        public string L(ENUM_Translate eTrans)
        {
            return TransTable[Enum.GetName(typeof(ENUM_Translate), eTrans)].ToString().Replace('#', '\n').Replace("*", m_szAddinsProduct);   
        }


        //returns an empty string when the key is not found
        public string L(string szKey)
        {
            // Unlike the enum overload, this returns the value unchanged, with no # or *
            // replacement, and it also needs a loaded table.
            if( TransTable.Contains(szKey) )
            {
                return TransTable[szKey].ToString();
            }
            return "";        
        }

    }
}
