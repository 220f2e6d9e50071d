// Replacement for the CADFramework library's shortcuts to the CAD program's active document, console and
// system variables, and its string helpers.
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using System;
using System.Globalization;
using System.IO;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace CADFramework
{
    public class SystemVariables
    {
        public object this[string szName]
        {
            get => Application.GetSystemVariable(szName);
            set => Application.SetSystemVariable(szName, value);
        }
    }

    public static class Cad
    {
        private static Document Doc => Application.DocumentManager.MdiActiveDocument;

        public static Editor Editor => Doc.Editor;
        public static Database Database => Doc.Database;
        public static Transaction StartTransaction => Database.TransactionManager.StartTransaction();
        public static DocumentLock LockDocument => Doc.LockDocument();
        public static SystemVariables SysVar { get; } = new SystemVariables();

        /// <summary>
        /// ObjectId.Null where no object of the active drawing has the hex handle.
        /// </summary>
        public static ObjectId HandleToObjectId(string szHandle)
        {
            if (!long.TryParse(szHandle, NumberStyles.HexNumber, null, out long lHandle))
                return ObjectId.Null;
            Database.TryGetObjectId(new Handle(lHandle), out ObjectId id);
            return id;
        }
    }

    public static class CadDocument
    {
        /// <summary>
        /// The active drawing's full path, its Document.Name.
        /// </summary>
        public static string FullPath => Application.DocumentManager.MdiActiveDocument.Name;
        public static string Name => Path.GetFileName(FullPath);
        public static string DocumentPath => Path.GetDirectoryName(FullPath);
        public static string DocumentNameWithoutExtension => Path.GetFileNameWithoutExtension(FullPath);
    }

    public static class CadConsole
    {
        public static void WriteLine(string szMessage)
        {
            Cad.Editor.WriteMessage(szMessage.EndsWith("\n") ? szMessage : szMessage + "\n");
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Creates the folder, or with bIsFile the folder the file goes in.
        /// </summary>
        public static void EnsurePathExist(string szPath, bool bIsFile)
        {
            Directory.CreateDirectory(bIsFile ? Path.GetDirectoryName(Path.GetFullPath(szPath)) : szPath);
        }

        public static bool EqualNoCase(this string szValue, string szOther)
        {
            return string.Equals(szValue, szOther, StringComparison.OrdinalIgnoreCase);
        }

        public static int CompareNoCase(this string szValue, string szOther)
        {
            return string.Compare(szValue, szOther, StringComparison.OrdinalIgnoreCase);
        }
    }
}
