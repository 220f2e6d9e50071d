/*
 * Computes MD5 hashes for a set of files and packs them as FilesMD5, whose XML holds one MD5
 * element per file with a file attribute and the hash as text. GetMD5Info calls CalcMD5 for each
 * file and shortens each name to a path starting at its data or Resources folder, so lists built
 * in different locations can be compared with SameMD5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace Setup
{
    public class MD5Helper
    {
        public static FilesMD5 GetMD5Info(List<FileInfo> lstFileInfo)
        {
            FilesMD5 oFilesMD5 = new FilesMD5();
            oFilesMD5.FileMD5List = new List<FileMD5Info>();
            foreach (FileInfo oFileInfo in lstFileInfo)
            {
                string szMD5 = "";
                string szFileName = oFileInfo.FullName;
                // The hash file itself is left out, its name compared case-insensitively.
                if (oFileInfo.Name.ToLower()== "md5.xml")
                {
                    continue;
                }
                // One unreadable file makes the whole result null, not a partial list.
                if (!CalcMD5(oFileInfo.FullName, out szMD5))
                {
                    return null;
                }
                // Names keep the prefix from the first data\ segment: D:\pkg\data\Addins\a.dll
                // becomes data\Addins\a.dll; without data or Resources only the bare file name
                // remains.
                if (szFileName.Contains("data\\"))
                {
                    szFileName = szFileName.Substring(szFileName.IndexOf("data\\"));
                }
                else if (szFileName.Contains("Resources\\"))
                {
                    szFileName = szFileName.Substring(szFileName.IndexOf("Resources\\"));
                }
                else
                {
                    szFileName = szFileName.Substring(szFileName.LastIndexOf("\\") + 1);
                }
                FileMD5Info fileMD5Info = new FileMD5Info
                {
                    FileName = szFileName,
                    MD5 = szMD5
                };
                oFilesMD5.FileMD5List.Add(fileMD5Info);
            }
            return oFilesMD5;
        }

        /// <summary>
        /// Returns false with an empty hash when the file cannot be opened or read; FileShare.Read
        /// lets other readers keep the file open meanwhile.
        /// </summary>
        public static bool CalcMD5(string szFilePath, out string szMd5)
        {
            szMd5 = "";
            FileStream fs = null;
            try
            {
                fs = new FileStream(szFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                System.Security.Cryptography.MD5CryptoServiceProvider oMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] arrByte = oMD5.ComputeHash(fs);
                fs.Close();
                StringBuilder sbMD5 = new StringBuilder();
                for (int i = 0; i < arrByte.Length; i++)
                {
                    // Two uppercase hex digits per byte give a 32-character string; SameMD5
                    // compares case-sensitively, so hashes formatted another way would not match.
                    sbMD5.Append(arrByte[i].ToString("X2"));
                }
                szMd5 = sbMD5.ToString();
                return true;
            }
            catch(Exception)
            {
                fs?.Close();
                return false;
            }
        }
    }



    [XmlRoot("FilesMD5")]
    public class FilesMD5
    {
        [XmlElement("MD5")]
        public List<FileMD5Info> FileMD5List;
    }

    public class FileMD5Info
    {
        [XmlAttribute("file")]
        public string FileName { get; set; }

        [XmlText]
        public string MD5 { get; set; }
    }
}
