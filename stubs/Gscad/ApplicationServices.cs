// Stand-in for the CAD program's API (Gssoft.Gscad.ApplicationServices): the documents the host has open,
// their events and the system variables. No window is shown.
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Gssoft.Gscad.ApplicationServices
{
    public class HostWindow
    {
        public IntPtr Handle => IntPtr.Zero;
    }

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Document
    {
        internal Document(Database db)
        {
            Database = db;
            Editor = new Editor(this);
        }

        /// <summary>
        /// The drawing's full path.
        /// </summary>
        public string Name => Database.Filename;
        public Database Database { get; }
        public Editor Editor { get; }
        public HostWindow Window { get; } = new HostWindow();

        /// <summary>
        /// What is drawn over the view and not stored in the drawing, by key. Nothing renders it.
        /// </summary>
        public Dictionary<string, object> Transients { get; } = new Dictionary<string, object>();

        public event EventHandler ViewChanged;
        public event CommandEventHandler CommandEnded;

        /// <summary>
        /// Takes no lock here. In the CAD program's API, by contrast, the document stays locked
        /// until the returned lock is disposed.
        /// </summary>
        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }

        /// <summary>
        /// Runs a command as the host does: CMDNAMES names it meanwhile, and CommandEnded follows.
        /// </summary>
        public void ExecuteCommand(string globalName, Action command)
        {
            Core.Application.SetSystemVariable("CMDNAMES", globalName);
            try
            {
                command();
            }
            finally
            {
                Core.Application.SetSystemVariable("CMDNAMES", "");
            }
            CommandEnded?.Invoke(this, new CommandEventArgs(globalName));
        }

        public void CloseAndDiscard()
        {
            Core.Application.DocumentManager.Close(this);
        }

        internal void OnViewChanged()
        {
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> m_Documents = new List<Document>();
        private Document m_Active;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentCollectionEventHandler DocumentActivated;

        public Document CurrentDocument => m_Active;

        public Document MdiActiveDocument
        {
            get => m_Active;
            set
            {
                m_Active = value;
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>
        /// Opens the drawing at fileName, or a new drawing to be saved there where no file exists,
        /// and makes it the active document.
        /// </summary>
        public Document Open(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            bool bExists = File.Exists(fileName);
            var db = new Database(!bExists, false) { Filename = fileName };
            if (bExists)
                db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, false, null);
            var doc = new Document(db);
            m_Documents.Add(doc);
            m_Active = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            m_Documents.Remove(doc);
            if (m_Active == doc)
                MdiActiveDocument = m_Documents.LastOrDefault();
        }

        public IEnumerator<Document> GetEnumerator() => m_Documents.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Gssoft.Gscad.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Values by name, kept as the type they start with (CVPORT and PICKSTYLE as short).
        /// DWGTITLED is 1 where the active drawing's file exists.
        /// </summary>
        private static readonly Dictionary<string, object> m_SysVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["CVPORT"] = (short)2,
            ["COLORTHEME"] = (short)0,
            ["PICKSTYLE"] = (short)1,
            ["CMDNAMES"] = "",
            ["ROAMABLEROOTPREFIX"] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static HostWindow MainWindow { get; } = new HostWindow();

        public static event EventHandler<SystemVariableChangedEventArgs> SystemVariableChanged;

        public static object GetSystemVariable(string name)
        {
            if (name.Equals("DWGTITLED", StringComparison.OrdinalIgnoreCase))
                return (short)(File.Exists(DocumentManager.MdiActiveDocument?.Name) ? 1 : 0);
            // A name not in the table gives null here, whereas the CAD program's API throws for a
            // system variable it does not know.
            return m_SysVars.TryGetValue(name, out object value) ? value : null;
        }

        public static void SetSystemVariable(string name, object value)
        {
            var old = GetSystemVariable(name);
            // Any name is stored here, and a new one keeps its value's own type. The CAD program's
            // API throws for a name it does not know.
            m_SysVars[name] = old == null ? value : Convert.ChangeType(value, old.GetType());
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name));
        }
    }
}
