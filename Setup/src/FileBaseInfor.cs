/*
 * State handed to the copy, delete and rollback routines of FileProcessHelper, carrying both the
 * WPF controls they update through the dispatcher and the progress they record. FileBaseInfor
 * serves copying, DeleteFileInfo adds the lists and sizes deletion needs, and DoneFileInfo is one
 * entry of the log that RollBack replays.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace Setup
{
    public class FileBaseInfor
    {
        public string TxtCopied { get; set; }//显示复制文件时的那个文本
        public string TxtDeleted { get; set; }//显示删除文件时的那个文本
        public string TxtUnmodified { get; set; }//显示恢复至未修改文件时的那个文本
        public string TxtStartRollBack { get; set; }//回头复制文本
        public TextBox TxtShowInfo { get; set; }//显示拷贝文件（删除文件或者恢复文件）时的宣传框
        public ScrollViewer ScrollInfo { get; set; }//用于控制显示宣传框滚动
        public iProgressBar IProgressBar { get; set; }//用于显示进度条
        public TabControl TabContainer { get; set; }//各个显示界面，用于全部复制（删除）完成之后跳转至恢复界面
        /// <summary>
        /// Running byte total: CopyFiles starts from it and writes it back after each chunk, so a
        /// later run continues the bar.
        /// </summary>
        public long DoneSize { get; set; }//已经复制或者删除过的文件大小
        public List<Dictionary<string ,string>> LstDicSrcPath2DestPath { get; set; }//源文件名对应的目标文件名集合
        /// <summary>
        /// Undo log in processing order; CopyFiles checks the CanGo flag of its last entry before
        /// each file to decide whether to roll back.
        /// </summary>
        public List<DoneFileInfo> DoneFileInfoList { get; set; }//已经拷贝或者删除完成的文件列表
    }

    public class DeleteFileInfo:FileBaseInfor
    {
        public List<FileInfo> DelFilesList { get; set; }//需要删除的文件列表
        public List<string> DelDirList { get; set; }//需要删除的文件夹列表
        /// <summary>
        /// DeleteFiles adds this to DoneSize once per listed file, whether or not that file still
        /// exists.
        /// </summary>
        public long AddUnit { get; set; }//每删除一项文件增加的值
        public long FullSize { get; set; }//总共需要删除文件的大小
        public FileProcessHelper.ENUM_FileType FileType { get; set; }//需要删除的文件类型（用于判断是否需要多模块）
        public bool IsModify { get; set; }//是否镜像修改（不可用于恢复过程中的删除）
    }

    public class DoneFileInfo
    {
        public string FilePath { get; set; }//已经拷贝或者删除完成的文件路径
        public FileProcessHelper.ENUM_FileState FileState { get; set; }//正在操作文件的类型，替换或者创建
        /// <summary>
        /// Null when FileState is Create.
        /// </summary>
        public byte[] OldContent { get; set; }//被替换文件原来的内容，用于回滚时恢复
        public bool IsDone { get; set; }//文件是否已经拷贝或者删除
        public bool CanGo { get; set; }//是否中途关闭程序
    }
}
