/*
 * Extension methods that compare two MD5 lists and merge registry entries into an
 * InstalledXmlHelper. SameMD5 decides whether two file-hash lists hold the same name and hash
 * pairs. The AddComRegByName overloads add RegDetails to the ComponentsReg groups of a given name,
 * and AddAddinsReg adds them to the flat AddinsReg list; the list-taking forms skip entries whose
 * Path and Text are already present. All of them change the helper's lists in place and return
 * nothing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace Setup
{
    public static class Ext
    {
        /// <summary>
        /// Order does not matter: the lists match when the counts are equal and every origin entry
        /// has exactly one target entry with the same FileName and MD5, compared case-sensitively.
        /// </summary>
        public static bool SameMD5<T>(this List<T> lstOrigin, List<T> lstTarget) where T : FileMD5Info
        {
            if(lstOrigin==null || lstTarget==null)
            {
                return false;
            }
            if(lstOrigin.Count!=lstTarget.Count)
            {
                return false;
            }
            foreach(T md5 in lstOrigin)
            {
                // A count other than one fails, so a target holding the same pair twice gives
                // false: with origin [a,b] and target [a,a] the count for a is 2.
                if(lstTarget.Where(x=>x.FileName==md5.FileName&&x.MD5==md5.MD5).ToList().Count!=1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the entry to each group named szComName with no duplicate check; if no group has
        /// that name, nothing is added.
        /// </summary>
        public static void AddComRegByName(this InstalledXmlHelper insXml,string szComName,RegDetails regDetail)
        {
            if (insXml.ComponentsReg == null || insXml.ComponentsReg.Count == 0)
            {
                return ;
            }
            insXml.ComponentsReg.ForEach(comGroup =>
                {
                    if (comGroup.Name == szComName)
                    {   
                        comGroup.ComReg.Add(regDetail);    
                    }
                });
        }

        public static void AddComRegByName(this InstalledXmlHelper insXml,string szComName ,List<RegDetails> regDetailList)
        {
            List<RegDetails> regNeed2Add = new List<RegDetails>();
            // An absent or empty ComponentsReg is not filled: the method returns without creating
            // a group, even for a new name.
            if (insXml.ComponentsReg == null || insXml.ComponentsReg.Count == 0)
            {
                return;
            }
            List<string> comList = new List<string>();
            insXml.ComponentsReg.ForEach(comGroup =>
            {
                comList.Add(comGroup.Name);
            });
            // A group for a new name is created empty so the loop below finds it and fills it.
            if(!comList.Contains(szComName))
            {
                insXml.ComponentsReg.Add(new CommonReg
                {
                    Name= szComName,
                    ComReg=new List<RegDetails>()
                });
            }
            insXml.ComponentsReg.ForEach(comGroup =>
                {
                    if (comGroup.Name == szComName)
                    {
                        foreach (RegDetails ComReg in regDetailList)
                        {
                            // An entry is added unless one with the same path and text is there:
                            // a new path is added, and a known path gets a new text.
                            if (comGroup.ComReg.Where(x => x.Path == ComReg.Path && x.Text == ComReg.Text).ToList().Count == 0)
                            {
                                regNeed2Add.Add(ComReg);
                            }
                        }
                        // Checking is only against the group's existing entries, so two equal
                        // entries inside regDetailList are both added.
                        comGroup.ComReg.AddRange(regNeed2Add);
                    }
                });
        }
        
        /// <summary>
        /// Same Path-and-Text check as above, applied to AddinsReg; an empty AddinsReg still
        /// receives entries, and only null stops the method.
        /// </summary>
        public static void AddAddinsReg(this InstalledXmlHelper insXml, List<RegDetails> addinsRegList)
        {
            List<RegDetails> regNeed2Add = new List<RegDetails>();
            if (insXml.AddinsReg == null)
            {
                return;
            }
            foreach (RegDetails addinsReg in addinsRegList)
            {
                if (insXml.AddinsReg.Where(x => x.Path == addinsReg.Path&&x.Text==addinsReg.Text).ToList().Count == 0)
                {
                    regNeed2Add.Add(addinsReg);
                }
            }
            insXml.AddinsReg.AddRange(regNeed2Add);
        }
    }
}
