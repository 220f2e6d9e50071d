/*
 * Reads, writes and undoes registry changes for an installer, using full paths that begin with a
 * hive name. Each path is split at its first backslash: the hive part picks a base key, using the
 * 32-bit view when the path contains WOW6432Node, and the rest is opened below that key. ModifyReg
 * walks a tree of Key and Item definitions, creating keys and merging semicolon-separated values
 * through ProcessRegItem, and it passes each change to AddInstalledRegInfor, which records it in
 * an InstalledXmlHelper. DeleteReg uses those records to remove only what was added, and the
 * RegDetails overloads write records back. DetectProgramsPlatform reads an executable to tell
 * whether it is 64-bit or 32-bit.
 */
using Microsoft.Win32;
using static Setup.SetupHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Setup
{
    /// <summary>
    /// Static helpers only; no state is kept between calls, so every method reopens its keys from
    /// the path it is given.
    /// </summary>
    public class RegEditHelper
    {
        /// <summary>
        /// Returns true when the key and the named value both exist, and hands back the raw value.
        /// The path must contain HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER, or there is no root key
        /// to open from.
        /// </summary>
        public static bool IsRegExists(string szRegPath, string szItemName, out object objValue, string szCadProcess = "")
        {
            objValue = null;
            RegistryKey regRootKeyEntry = null;
            if (szRegPath.Contains("HKEY_LOCAL_MACHINE"))
            {
                var regKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var regKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                regRootKeyEntry = szRegPath.Contains("WOW6432Node") ? regKey32 : regKey64;
            }
            else if (szRegPath.Contains("HKEY_CURRENT_USER"))
            {
                regRootKeyEntry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            }

            // For "HKEY_LOCAL_MACHINE\SOFTWARE\X" this gives "SOFTWARE\X", and any WOW6432Node
            // segment stays in it.
            string szSubPath = szRegPath.Substring(szRegPath.IndexOf("\\") + 1);
            RegistryKey regValue = regRootKeyEntry.OpenSubKey(szSubPath, false);
            if (regValue == null)
            {
                return false;
            }

            // Values are read unexpanded, so a stored "%ProgramFiles%\App" comes back as written,
            // not as the resolved folder.
            objValue = regValue.GetValue(szItemName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            regValue.Close();
            if (objValue == null)
            {
                return false;
            }
            else
            {
                // A non-empty szCadProcess treats the value as a folder: a value of "C:\App" with
                // "a.exe" checks whether "C:\App\a.exe" exists.
                if (szCadProcess != "")
                {
                    return File.Exists(objValue.ToString() + "\\" + szCadProcess);
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Checks that a key exists, and creates it when bIsCreate is set. The chosen base key is
        /// returned through the out parameter, so callers can open the sub path relative to it. If
        /// the path names neither known hive, the current-user hive is used.
        /// </summary>
        public static bool IsRegExists(string szRegPath, bool bIsCreate, out RegistryKey regRootKeyEntry)
        {
            regRootKeyEntry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);

            string szRootKey = szRegPath.Substring(0, szRegPath.IndexOf("\\"));
            
            if (szRegPath.Contains("HKEY_LOCAL_MACHINE"))
            {
                var regKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var regKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                regRootKeyEntry = szRegPath.Contains("WOW6432Node") ? regKey32 : regKey64;
            }
            else if(szRegPath.Contains("HKEY_CURRENT_USER"))
            {
                regRootKeyEntry = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            }

            string szSubPath = szRegPath.Substring(szRegPath.IndexOf("\\") + 1);
            // The existence check opens the key for writing, so a key that can only be read is
            // handled as missing.
            RegistryKey regSubKey = regRootKeyEntry.OpenSubKey(szSubPath, true);
            if (regSubKey != null)
            {
                regSubKey.Close();
                return true;
            }

            if (!bIsCreate)
            {
                return false;
            }
            else
            {
                try
                {
                    // Creation makes every missing level of the path at once, and any exception
                    // from the registry is returned as false.
                    regSubKey = regRootKeyEntry.CreateSubKey(szSubPath,RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (regSubKey == null)
                    {
                        return false;
                    }
                    regSubKey.Close();
                }
                catch(Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Recursively applies a Key tree under szRootKey, which is a full path including the hive.
        /// A key whose Behavior is null leaves exist false, so its items and child keys are
        /// skipped. The root key passed in is overwritten by each existence check. The method
        /// returns true even when individual steps fail.
        /// </summary>
        public static bool ModifyReg(RegistryKey regRootKeyEntry, string szRootKey, List<Key> lstKeys, ref InstalledXmlHelper installedXml)
        {
            // ProcessRegItem opens paths relative to the base key, so it gets this hive-less form,
            // while the recursion keeps the full path.
            string szSubKey = szRootKey.Substring(szRootKey.IndexOf("\\") + 1);
            foreach (Key key in lstKeys)
            {
                var szPath = szRootKey + "\\" + key.Name;
                var exist = false;
                if (key.Behavior != null)
                {
                    switch (key.Behavior.GetValueOrDefault())
                    {
                        case KeyBehavior.Find:
                            {
                                exist = IsRegExists(szPath, false, out regRootKeyEntry);
                                break;
                            }
                        case KeyBehavior.Create:
                        case KeyBehavior.CreatePermanently:
                            {
                                bool bIsNew = !IsRegExists(szPath, false, out regRootKeyEntry);
                                // A key that is there is not opened again; a missing one is created.
                                exist = !bIsNew || IsRegExists(szPath, true, out regRootKeyEntry);
                                if (exist == true && bIsNew)
                                {
                                    // Only a key created here is recorded, with an empty name, which
                                    // DeleteReg later takes to mean the whole key tree.
                                    AddInstalledRegInfor(new RegDetails() { Text = "", Name = "", Path = szPath, BehaviorString = key.Behavior.ToString() }, ref installedXml);
                                }
                                break;
                            }
                    }
                }

                if (exist)
                {
                    if (key.Items.Count!=0)
                    {
                        ProcessRegItem(regRootKeyEntry,szSubKey + "\\" + key.Name, key.Items, ref installedXml);
                    }

                    if (key.Keys.Count > 0)
                    {
                        ModifyReg(regRootKeyEntry, szRootKey + "\\" + key.Name, key.Keys, ref installedXml);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes each Item's value under szSubKey and records what was inserted. Read and Local
        /// items are skipped. Create overwrites the value. Add only merges into a value that
        /// already exists, and AddOrCreate first seeds an empty value of the item's kind. A failure
        /// returns false at once, and the remaining items are not processed.
        /// </summary>
        public static bool ProcessRegItem(RegistryKey regRootKeyEntry, string szSubKey, List<Item> lstItems, ref InstalledXmlHelper installedXml)
        {
            foreach (Item itemSubString in lstItems)
            {
                string szInsertValue = "";
                string szLastValue = "";
                if (itemSubString.Type == ItemType.STRINGLIST)
                {
                    itemSubString.SubString.ForEach(delegate (Item x)
                    {
                        // Each list entry ends with ';' unless it already ends with one, e.g.
                        // "a","b;c" gives "a;b;c;".
                        szInsertValue += x.Text.EndsWith(";") ? x.Text : x.Text + ";";
                    });
                }
                else
                {
                    szInsertValue = itemSubString.Text;
                }

                // For Create, what is inserted is also the final value; the merge below replaces
                // it for the other behaviors.
                szLastValue = szInsertValue;
           
                if (itemSubString.Behavior != null)
                {
                    switch (itemSubString.Behavior.GetValueOrDefault())
                    {
                        case ItemBehavior.Read:
                            continue;
                        case ItemBehavior.Create:
                        case ItemBehavior.Add:
                        case ItemBehavior.AddOrCreate:
                            {
                                // open key
                                var regKey = regRootKeyEntry.OpenSubKey(szSubKey, true);
                                if (regKey == null)
                                {
                                    return false;
                                }
                                var regValue = regKey.GetValue(itemSubString.Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                                if ((regValue == null) && (itemSubString.Behavior != ItemBehavior.Create))
                                {
                                    // Add never creates a value, so a missing one ends processing
                                    // of the whole list with false.
                                    if (itemSubString.Behavior == ItemBehavior.Add)
                                    {
                                        regKey.Close();
                                        return false;
                                    }
                                    regKey.SetValue(itemSubString.Name, "", ConvertItemType2RegValueKind(itemSubString.Type));
                                    regValue = regKey.GetValue(itemSubString.Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                                }

                                if (itemSubString.Behavior != ItemBehavior.Create)
                                {
                                    // The stored value is first made to end with ';', and then
                                    // only the pieces that are not already present are appended.
                                    // For example, "a;b" with an insert of "b;c;" becomes
                                    // "a;b;c;". An empty value stays "", because LastIndexOf
                                    // returns -1 and Length - 1 is also -1.
                                    string originValue = regValue.ToString();
                                    originValue = regValue.ToString().LastIndexOf(';') == originValue.Length - 1 ? originValue : originValue + ";";
                                    var listOriginValue = originValue.Split(';').ToList();
                                    var listInsertValue = szInsertValue.Split(';').ToList();
                                    szLastValue = "";
                                    listInsertValue.ForEach(delegate (string x)
                                    {
                                        // The empty piece after the final ';' is in both lists, so
                                        // it is never appended twice.
                                        if (!listOriginValue.Contains(x))
                                        {
                                            szLastValue += x + ";";
                                        }
                                    });
                                    szLastValue = originValue + szLastValue;
                                }

                                // set value
                                regKey.SetValue(itemSubString.Name, szLastValue, ConvertItemType2RegValueKind(itemSubString.Type));

                                // save to installedXml
                                AddInstalledRegInfor(new RegDetails() { Text = szInsertValue, Name = itemSubString.Name, Path = regKey.Name, BehaviorString = itemSubString.Behavior.Value.ToString() }, ref installedXml);
                                regKey.Close();
                                break;
                            }
                        case ItemBehavior.Local:
                            {
                                continue;
                            }
                    }
                }
            }

            return true;
        }       
        /// <summary>
        /// Platform's name is compared with value names in AddInstalledRegInfor, and values named
        /// that way under the add-ins path are not recorded.
        /// </summary>
        public enum ENUM_RegItemName
        {
            Platform,
            Location,
            InstInfo
        }

        /// <summary>
        /// Writes recorded entries back: each key is created if it is missing, and a named entry is
        /// written as a plain string. An entry with an empty name only ensures that its key exists.
        /// The first key that cannot be created stops the loop with false.
        /// </summary>
        public static bool ProcessRegItem(List<RegDetails> regList)
        {
            foreach (RegDetails regDetail in regList)
            {
                RegistryKey regRootKey;
                if (!(IsRegExists(regDetail.Path, true, out regRootKey)))
                {
                    return false;
                }

                string regItemPath = regDetail.Path.Substring(regDetail.Path.IndexOf('\\') + 1);

                if(regDetail.Name!=null&&regDetail.Name!="")
                using (RegistryKey regItemKey = regRootKey.OpenSubKey(regItemPath, true))
                    regItemKey.SetValue(regDetail.Name, regDetail.Text, RegistryValueKind.String);
            }

            return true;
        }

        /// <summary>
        /// Like the list overload, for one entry, but it writes the value as an expandable string
        /// so that environment references resolve when read.
        /// </summary>
        public static bool CreateRegItem(RegDetails regDetail)
        {
            RegistryKey regRootKey = null;
            string regItemPath = regDetail.Path.Substring(regDetail.Path.IndexOf('\\') + 1);
            if (!IsRegExists(regDetail.Path, true, out regRootKey))
            {
                return false;
            }
           
            using (RegistryKey regItemKey = regRootKey.OpenSubKey(regItemPath, true))
                regItemKey.SetValue(regDetail.Name, regDetail.Text, RegistryValueKind.ExpandString);
        
            return true;
        }

        /// <summary>
        /// Undoes recorded changes using each record's behavior. CreatePermanently entries stay in
        /// place. Add and AddOrCreate take out only the recorded pieces. Create removes the value,
        /// or the whole key tree when the record has an empty name, which is how ModifyReg records
        /// keys it created. Keys that are no longer present are skipped.
        /// </summary>
        public static void DeleteReg(List<RegDetails> lstReg)
        {
            foreach (RegDetails regDetail in lstReg)
            {
                RegistryKey regRootKey;
                object oValueBuff = null;
                string szSubKey = regDetail.Path.Substring(regDetail.Path.IndexOf("\\") + 1);
                if (IsRegExists(regDetail.Path, false, out regRootKey))
                {
                    var regSubKey = regRootKey.OpenSubKey(szSubKey, true);
                    if (regSubKey != null)
                    {
                        switch (regDetail.Behavior)
                        {
                            case RegBehavior.CreatePermanently:
                                {
                                    // do nothing
                                    break;
                                }
                            case RegBehavior.Add:
                            case RegBehavior.AddOrCreate:
                                {
                                    if (regDetail.Name == "")
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        if (!IsRegExists(regDetail.Path, regDetail.Name, out oValueBuff))
                                        {
                                            break;
                                        }

                                        // Each recorded piece is removed once from the current
                                        // value. For example, "a;b;c;" with a recorded "b;c;"
                                        // loses "b", "c" and one empty piece, and is rewritten as
                                        // "a;".
                                        var lstValueBuff = oValueBuff.ToString().Split(';').ToList();
                                        var lstInsertValue = regDetail.Text.Split(';').ToList();

                                        lstInsertValue.ForEach(delegate (string x)
                                        {
                                            if (lstValueBuff.Contains(x))
                                                lstValueBuff.Remove(x);
                                        });

                                        // The empty pieces that remain are dropped so the rebuilt
                                        // value never has ";;" in it.
                                        string szNewValue = "";
                                        lstValueBuff.ForEach(delegate (string x)
                                        {
                                            if (x != "")
                                            {
                                                szNewValue += x + ";";
                                            }
                                        });

                                        // Written with the value's own kind, so an expandable
                                        // string stays expandable.
                                        regSubKey.SetValue(regDetail.Name, szNewValue, regSubKey.GetValueKind(regDetail.Name));
                                        break;
                                    }
                                }
                            case RegBehavior.Create:
                                {
                                    //delete all                               
                                    if (regDetail.Name != "")
                                    {
                                        regSubKey.DeleteValue(regDetail.Name, false);
                                    }
                                    else
                                    {
                                        regRootKey.DeleteSubKeyTree(szSubKey, false);
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the names of the direct subkeys under a path, or an empty list when the key cannot
        /// be found; values and deeper levels are not included.
        /// </summary>
        public static List<string> GetAllItemsByPath(string szRegPath)
        {
            RegistryKey regRootKey;
            if (!IsRegExists(szRegPath, false, out regRootKey))
            {
                return new List<string>();
            }

            string szSubKey = szRegPath.Substring(szRegPath.IndexOf('\\') + 1);
            RegistryKey regInstallPathKey = regRootKey.OpenSubKey(szSubKey);
            if (regInstallPathKey == null)
            {
                return new List<string>();
            }

            return regInstallPathKey.GetSubKeyNames().ToList();
        }

        /// <summary>
        /// Decides which list of installedXml a change belongs in. Paths under
        /// ParamDetails.AddinsReg go to ProductRegList. Otherwise, text that names no component
        /// goes to AddinsReg, and text that mentions a component is split so each entry is recorded
        /// against its component.
        /// </summary>
        public static void AddInstalledRegInfor(RegDetails regInfor, ref InstalledXmlHelper installedXml)
        {
            bool bIsAddinsReg = true;
            InstalledXmlHelper insInfoTemp = installedXml;
            if (regInfor.Path.Contains(insInfoTemp.ParamDetails.AddinsReg))
            {
                // Deep paths are skipped. For example, "HKEY_CURRENT_USER\A\B\C\D" splits into
                // five parts and is not recorded.
                if (regInfor.Name == ENUM_RegItemName.Platform.ToString() || regInfor.Path.Split('\\').ToList().Count > 4)
                {
                    return;
                }

                insInfoTemp.ProductRegList.Add(regInfor);
            }
            else
            {
                insInfoTemp.ComponentsReg.ForEach(delegate (CommonReg comReg)
                {
                    if (regInfor.Text.Contains(comReg.Name))
                    {
                        bIsAddinsReg = false;
                    }
                });

                // A created key is recorded with empty text, so it lands here unless some
                // component name is itself empty.
                if (bIsAddinsReg)
                {
                    insInfoTemp.AddinsReg.Add(regInfor);
                    installedXml = insInfoTemp;
                    return;
                }

                //CAD
                var lstValue = regInfor.Text.Split(';').ToList();
                lstValue.Remove("");
                lstValue.ForEach(delegate (string value)
                {
                    // The component is taken from the text after the last backslash, so
                    // "C:\Tools\CompA" is recorded as "CompA" with the text "C:\Tools\CompA;".
                    string szComReg = value.Substring(value.LastIndexOf('\\') + 1);
                    RegDetails regDetails = new RegDetails() { Text = value + ";", Name = regInfor.Name, Path = regInfor.Path, BehaviorString = regInfor.BehaviorString };
                    Ext.AddComRegByName(insInfoTemp, szComReg, regDetails);
                });

                installedXml = insInfoTemp;
            }
        }

        /// <summary>
        /// Scans the file line by line for a PE signature. After control characters are rewritten,
        /// the signature's two zero bytes become "~~", and the next character is the low byte of
        /// the PE machine field: 'd' is reported as x64 and 'L' as win32. A file that cannot be
        /// read returns "UNKNOW", and so does a file where neither pattern is found.
        /// </summary>
        public static string DetectProgramsPlatform(string szExePath)
        {
            string szPlatform = "UNKNOW";

            try
            {
                using (FileStream fin = new FileStream(szExePath, FileMode.Open, FileAccess.Read))
                {
                    StreamReader sr = new StreamReader(fin, Encoding.UTF8);
                    while (sr.Peek() >= 0)
                    {
                        string szString = RebuildString(sr.ReadLine());
                        if (szString.Contains("PE~~d"))
                        {
                            szPlatform = "x64";
                            break;
                        }
                        else if(szString.Contains("PE~~L"))
                        {
                            szPlatform = "win32";
                            break;
                        }
                    }
                    sr.Close();
                    sr.Dispose();
                }
            }
            catch
            {
                return "UNKNOW";
            }

            return szPlatform;
        }

        /// <summary>
        /// Replaces control characters with '~' so that header bytes can be matched as text. Each
        /// character is compared with the table entries before the last one; a match adds '~', and
        /// reaching the last index adds the character itself. For example, a tab (9) becomes '~'
        /// and 'P' is kept.
        /// </summary>
        private static string RebuildString(string str)
        {
            StringBuilder sb = new StringBuilder();
            char[] chs = str.ToCharArray();
            char[] szFlags = new char[] { (char)0, (char)1, (char)2, (char)3, (char)4
            , (char)5, (char)6, (char)7, (char)8, (char)9, (char)10, (char)11, (char)12, (char)13
            , (char)14, (char)15, (char)16, (char)17, (char)18, (char)19, (char)20, (char)21, (char)22, (char)23
                , (char)24, (char)25, (char)26, (char)27, (char)28, (char)29, (char)30, (char)31, (char)127 };
            List<char> lstChOut = new List<char>();
            for (int i = 0; i < chs.Length; i++)
            {
                char chOut = chs[i];
                for (int j = 0; j < szFlags.Length; j++)
                {
                    if (j + 1 == szFlags.Length)
                    {
                        lstChOut.Add(chOut);
                    }
                    else
                    {
                        if (chOut == szFlags[j])
                        {
                            lstChOut.Add('~');
                            break;
                        }
                    }
                }
            }
            for (int i = 0; i < lstChOut.Count; i++)
            {
                sb.Append(lstChOut[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps an item type to the kind it is stored as. String lists become expandable strings,
        /// so environment references stay unexpanded, which matches how values are read here. Null
        /// or an unlisted type gives None.
        /// </summary>
        public static RegistryValueKind ConvertItemType2RegValueKind(ItemType? iType)
        {
            switch (iType)
            {
                case ItemType.DWORD:
                    return RegistryValueKind.DWord;
                case ItemType.BINARY:
                    return RegistryValueKind.Binary;
                case ItemType.STRING:
                    return RegistryValueKind.String;
                case ItemType.STRINGLIST:
                    return RegistryValueKind.ExpandString;
                default:
                    return RegistryValueKind.None;
            }
        }
    }
}
