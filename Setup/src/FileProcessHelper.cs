/*
 * Copies, deletes and rolls back installation files while reporting to WPF controls only through
 * their dispatchers. GetAllDirectoriesAndFilesFromPath gathers a source tree, GetCopyFileInfo maps
 * each file under its data folder to a path under every platform folder, and CopyFiles writes
 * those files, logging each in DoneFileInfoList with its prior content. When the last logged entry
 * has CanGo false, CopyFiles calls RollBack, which replays that log, deletes or restores files,
 * removes emptied folders and shows the interrupt tab. DeleteFiles removes listed files and, for
 * add-ins, whole folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Setup
{
    public class FileProcessHelper
    {
        /// <summary>
        /// Create entries are deleted on rollback; Replace entries get OldContent written back.
        /// </summary>
        public enum ENUM_FileState
        {
            Create,
            Replace,
        }

        /// <summary>
        /// Only AddinsFiles makes DeleteFiles remove the listed folders as well.
        /// </summary>
        public enum ENUM_FileType
        {
           AddinsFiles,
           ComponentsFiles,
        }

        /// <summary>
        /// Results are appended to the ref lists, and recursion passes the same lists down, so the
        /// caller supplies empty lists to get one tree. Returns false only when szDirPath does not
        /// exist. With bIsContainSubFolder false only the top folder's files are added and lstDirs
        /// stays unchanged.
        /// </summary>
        public static bool GetAllDirectoriesAndFilesFromPath(string szDirPath,ref  List<FileInfo> lstFiles, ref List<DirectoryInfo> lstDirs, bool bIsContainSubFolder, List<string> lstNotIncludeFolders = null)
        {
            if (!Directory.Exists(szDirPath))
            {
                return false;
            }
            DirectoryInfo oDirInfo = new DirectoryInfo(szDirPath);
            lstFiles.AddRange(oDirInfo.GetFiles().ToList());
            if (!bIsContainSubFolder)
            {
                return true;
            }
            List<DirectoryInfo> lstPathNeed2Search = new List<DirectoryInfo>();
            // A subfolder is dropped when its full path contains any excluded string as a
            // substring, and a dropped folder is neither listed nor searched.
            if (lstNotIncludeFolders != null)
            {
                List<DirectoryInfo> vDirInfo = oDirInfo.GetDirectories().ToList();
                for (int i = 0; i < vDirInfo.Count; i++)
                {
                    lstNotIncludeFolders.ForEach(x =>
                    {
                        if (i < 0)
                        {
                            return;
                        }
                        if (vDirInfo[i].FullName.Contains(x))
                        {
                            // After removal the next folder moves into slot i, so i is decremented
                            // and the for loop's increment revisits that slot; the i<0 guard keeps
                            // later patterns from indexing -1 when the first folder was removed.
                            vDirInfo.Remove(vDirInfo[i]);
                            i--;
                        }
                    });
                }
                lstPathNeed2Search = vDirInfo;
            }
            else
            {
                lstPathNeed2Search = oDirInfo.GetDirectories().ToList();
            }
            // Subfolders are added before recursing into them, so each parent comes before its
            // descendants in lstDirs.
            lstDirs.AddRange(lstPathNeed2Search);
            foreach (DirectoryInfo subDir in lstPathNeed2Search)
            {
                GetAllDirectoriesAndFilesFromPath(subDir.FullName, ref lstFiles, ref lstDirs, bIsContainSubFolder, lstNotIncludeFolders);
            }
            return true;
        }

        /// <summary>
        /// Builds one source-to-destination dictionary per platform path, in the order of
        /// lstPlatformsPath, creating each destination folder on the way. Returns false at the
        /// first folder that cannot be created, leaving the out list with only the platforms
        /// finished so far.
        /// </summary>
        public static bool GetCopyFileInfo(List<FileInfo> lstFiles, List<DirectoryInfo> lstDirs, List<string> lstPlatformsPath, out List<Dictionary<string,string>> lstDicSrcPath2DestPath)
        {
            lstDicSrcPath2DestPath = new List<Dictionary<string, string>>();
            foreach (string platformPath in lstPlatformsPath)
            {
                Dictionary<string, string> dicSrcPath2DestPath = new Dictionary<string, string>();
                foreach (DirectoryInfo oneDir in lstDirs)
                {
                    // The relative part is whatever follows the last data\ in the path:
                    // D:\pkg\data\Addins\x with platform C:\P gives C:\P\Addins\x.
                    string szRelativeDir = oneDir.FullName.Substring(oneDir.FullName.LastIndexOf("data\\") + "data\\".Length);
                    string szDestDirPath = platformPath + "\\" + szRelativeDir;
                    if (!Directory.Exists(szDestDirPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(szDestDirPath);
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                }
                foreach (FileInfo oneFile in lstFiles)
                {
                    string szRelativeFilePath = oneFile.FullName.Substring(oneFile.FullName.LastIndexOf("data\\") + "data\\".Length);
                    string szDestFilePath = platformPath + "\\" + szRelativeFilePath;
                    // Keys are source full names; Add throws if the same source file appears twice
                    // in lstFiles.
                    dicSrcPath2DestPath.Add(oneFile.FullName, szDestFilePath);
                }
                lstDicSrcPath2DestPath.Add(dicSrcPath2DestPath);
            }
            return true;
        }

        /// <summary>
        /// Takes the FileBaseInfor typed as object; DoneFileInfoList must be non-null and
        /// LstDicSrcPath2DestPath filled, as GetCopyFileInfo does. Progress continues from
        /// DoneSize, so bytes counted by an earlier run stay on the bar.
        /// </summary>
        public static void CopyFiles(object objFileBaseInfo)
        {
            bool bFound = false;
            FileBaseInfor cpyInfo = objFileBaseInfo as FileBaseInfor;
            long dCurrentValue = cpyInfo.DoneSize;
            foreach (Dictionary<string, string> dic in cpyInfo.LstDicSrcPath2DestPath)
            {
                foreach (string srcPath in dic.Keys.ToList())
                {
                    // bFound records that RollBack already ran, so the check after the loops does
                    // not run it a second time.
                    if (cpyInfo.DoneFileInfoList.Count != 0 && !cpyInfo.DoneFileInfoList[cpyInfo.DoneFileInfoList.Count - 1].CanGo)
                    {
                        bFound = true;
                        RollBack(objFileBaseInfo);
                        break;
                    }
                    FileInfo fi = new FileInfo(srcPath);
                    FileStream fiSrc = fi.OpenRead();
                    // Existence and old bytes are read before the destination is opened for
                    // writing; OldContent holds the whole file in memory.
                    bool bExist = File.Exists(dic[srcPath]);
                    DoneFileInfo doneFile = new DoneFileInfo()
                    {
                        FilePath = dic[srcPath],
                        FileState = (bExist ? ENUM_FileState.Replace : ENUM_FileState.Create),
                        OldContent = (bExist ? File.ReadAllBytes(dic[srcPath]) : null),
                        IsDone = false,
                        CanGo = true,
                    };
                    // The entry is logged with IsDone false before writing starts, so a copy cut
                    // off midway is still undone by RollBack.
                    cpyInfo.DoneFileInfoList.Add(doneFile);
                    // File.Create truncates an existing file, which is why Replace is decided
                    // and the old content kept before this call.
                    FileStream fiDest = File.Create(dic[srcPath]);
                    int r = 0;
                    // 1 MB chunks: a 2.5 MB file takes three reads with data and a fourth that
                    // returns 0.
                    byte[] buffer = new byte[1024 * 1024];
                    while (true)
                    {
                        r = fiSrc.Read(buffer, 0, buffer.Length);
                        // A zero-byte read marks end of file: the copied message is posted and the
                        // log entry marked done.
                        if (0 == r)
                        {
                            cpyInfo.TxtShowInfo.Dispatcher.BeginInvoke(new Action(() => 
                            {
                                cpyInfo.TxtShowInfo.AppendText(string.Format("{0}{1}\n", cpyInfo.TxtCopied, dic[srcPath]));
                                cpyInfo.ScrollInfo.ScrollToEnd();
                            }));
                            cpyInfo.DoneFileInfoList[cpyInfo.DoneFileInfoList.Count - 1].IsDone = true;
                            break;
                        }
                        dCurrentValue += r;
                        cpyInfo.DoneSize = dCurrentValue;
                        // BeginInvoke posts without waiting, and the lambda reads dCurrentValue
                        // when it runs, so it may show a later total.
                        cpyInfo.IProgressBar.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            cpyInfo.IProgressBar.SetCurrentValue(dCurrentValue);
                        }));
                        fiDest.Write(buffer, 0, r);
                        fiDest.Flush();
                    }
                    fiSrc.Close();
                    fiSrc.Dispose();
                    fiDest.Close();
                    fiDest.Dispose();
                }
                if (bFound)
                {
                    break;
                }
            }
            // Catches a stop flag set while the final file was being copied, since the in-loop
            // check runs only before each file.
            if (cpyInfo.DoneFileInfoList.Count != 0 && !cpyInfo.DoneFileInfoList[cpyInfo.DoneFileInfoList.Count - 1].CanGo && !bFound)
            {
                RollBack(objFileBaseInfo);
            }
        }

        /// <summary>
        /// Takes a DeleteFileInfo typed as object. Each listed file moves the bar by AddUnit; a
        /// file that fails to delete is logged and the loop goes on.
        /// </summary>
        public static void DeleteFiles(object objDelInfo)
        {
            
            DeleteFileInfo delInfo = objDelInfo as DeleteFileInfo;
            foreach (FileInfo file in delInfo.DelFilesList)
            {
                if (File.Exists(file.FullName))
                {
                    try
                    {
                        // Per-file messages are shown only when IsModify is set; the deletion
                        // itself happens either way.
                        if (delInfo.IsModify)
                        {
                            delInfo.TxtShowInfo.Dispatcher.BeginInvoke(new Action(() => 
                            {
                                delInfo.TxtShowInfo.AppendText(string.Format("{0}{1}\n", delInfo.TxtDeleted, file.FullName));
                                delInfo.ScrollInfo.ScrollToEnd();
                            }));
                        }
                        File.Delete(file.FullName);
                    }
                    catch (Exception e)
                    {
                        // Errors are appended to error.log in the temp folder: OpenOrCreate plus
                        // moving Position to Length writes after any earlier text.
                        FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), "error.log"), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        byte[] bArr = Encoding.UTF8.GetBytes(string.Format("{0}:{1}{2}{3}{4}", DateTime.Now.ToString(),e.Message,Environment.NewLine,e.StackTrace,Environment.NewLine));
                        fs.Position = fs.Length;
                        fs.Write(bArr, 0, bArr.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }
                delInfo.DoneSize += delInfo.AddUnit;
                // Invoke waits for the UI thread, so the bar shows each step before the next file
                // is handled.
                delInfo.IProgressBar.Dispatcher.Invoke(new Action(() => 
                {
                    delInfo.IProgressBar.SetCurrentValue(delInfo.DoneSize);
                }));
            }
            // Component deletions stop here; only add-in deletions go on to remove folders.
            if (delInfo.FileType != ENUM_FileType.AddinsFiles)
            {
                return;
            }
            foreach (string szDirPath in delInfo.DelDirList)
            {
                if (Directory.Exists(szDirPath))
                {
                    DirectoryInfo oDirInfo = new DirectoryInfo(szDirPath);
                    List<DirectoryInfo> lstDirInfo = oDirInfo.GetDirectories().ToList();
                    // Subfolders are removed one by one, each failure skipped, then the folder
                    // itself is removed recursively; a failure there moves on to the next folder.
                    foreach (DirectoryInfo x in lstDirInfo)
                    {
                        try
                        {
                            Directory.Delete(x.FullName, true);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    try
                    {
                        Directory.Delete(szDirPath, true);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            // The bar ends at FullSize whatever the AddUnit steps summed to; DoneSize is set
            // inside this posted action, so it changes only once the UI thread runs it.
            delInfo.IProgressBar.Dispatcher.BeginInvoke(new Action(()=> 
            {
                    delInfo.IProgressBar.SetCurrentValue(delInfo.FullSize);
                    delInfo.DoneSize = delInfo.FullSize;
            }));
        }

        /// <summary>
        /// Created files are deleted; replaced files get their old content back. Each step moves the
        /// bar back by an equal share.
        /// </summary>
        public static void RollBack(object objCpyInfo)
        {
            long dCurrentValue = 0;
            FileBaseInfor cpyInfo = objCpyInfo as FileBaseInfor;
            List<string> lstDirPath = new List<string>();
            // The bar value is read synchronously so the share per entry is known before any file
            // is touched.
            cpyInfo.IProgressBar.Dispatcher.Invoke(new Action(() => 
            {
                    dCurrentValue = cpyInfo.IProgressBar.GetCurrentValue();
            }));
            // Equal share per log entry: a bar at 5000 with 4 entries gives 1250 per step,
            // remainder dropped. Both calls from CopyFiles happen only when the list is non-empty,
            // which keeps this division defined.
            long lUnit = dCurrentValue / cpyInfo.DoneFileInfoList.Count;
            cpyInfo.TxtShowInfo.Dispatcher.BeginInvoke(new Action(()=> 
            {
                    cpyInfo.TxtShowInfo.AppendText(cpyInfo.TxtStartRollBack + "\n");
            }));
            foreach (DoneFileInfo fileInfo in cpyInfo.DoneFileInfoList)
            {
                if (fileInfo.FileState == ENUM_FileState.Create)
                {
                    // A created file already gone is skipped, with no bar step and no folder
                    // recorded.
                    if (!File.Exists(fileInfo.FilePath))
                    {
                        continue;
                    }
                    File.Delete(fileInfo.FilePath);
                }
                else
                {
                    // Replace entries are rewritten from OldContent even when IsDone is false,
                    // since File.Create had already truncated them.
                    File.WriteAllBytes(fileInfo.FilePath, fileInfo.OldContent);
                }
                // The parent folder, the text before the last backslash, is remembered once for
                // the empty-folder cleanup below.
                string szDirPath = fileInfo.FilePath.Remove(fileInfo.FilePath.LastIndexOf("\\"));
                if (!lstDirPath.Contains(szDirPath))
                {
                    lstDirPath.Add(szDirPath);
                }
                // The foreach variable is captured per iteration, so each posted message names its
                // own file.
                cpyInfo.IProgressBar.Dispatcher.BeginInvoke(new Action(() =>
                {
                    cpyInfo.IProgressBar.SetCurrentValue(cpyInfo.IProgressBar.GetCurrentValue() - lUnit);
                    
                        cpyInfo.TxtShowInfo.AppendText(string.Format("{0}{1}\n", fileInfo.FileState == ENUM_FileState.Create ? cpyInfo.TxtDeleted : cpyInfo.TxtUnmodified, fileInfo.FilePath));
                        cpyInfo.ScrollInfo.ScrollToEnd();
                }),new object[0]);
                // A 100 ms pause per entry paces the messages: 20 entries take about two seconds.
                System.Threading.Thread.Sleep(100);
            }
            // Only direct parents of logged files are checked; folders higher up stay even when
            // they end up empty.
            foreach (string szDirPath in lstDirPath)
            {
                DirectoryInfo oDirInfo = new DirectoryInfo(szDirPath);
                // Only folders with no files and no subfolders are removed, as Directory.Delete
                // without recursion throws if subfolders remain.
                if (oDirInfo.GetFileSystemInfos().ToList().Count == 0)
                {
                    Directory.Delete(oDirInfo.FullName);
                }
            }
            // Resets the bar to 0, covering skipped entries and the division remainder, and shows
            // the interrupt tab.
            cpyInfo.IProgressBar.Dispatcher.BeginInvoke(new Action(() => 
            {
                cpyInfo.IProgressBar.SetCurrentValue(0);
                cpyInfo.TabContainer.SelectedIndex = (int)SetupHelper.ENUM_SetupTab.Interrupt;
            }));
            System.Threading.Thread.Sleep(1000);
        }
    }
}
