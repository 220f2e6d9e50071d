/*
 * Relays drawing application events to its own events as plain names: document created, destroyed
 * and activated, save start, view change and command end, plus object modification with its
 * original arguments. The constructor subscribes to the document manager and to every document
 * already open. After that, each new document gets the per-document handlers, and each document
 * about to be destroyed has them removed. Consumers subscribe to the public events after
 * construction and receive a document name, file name or command name instead of the event
 * arguments.
 */
using System;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.Runtime;
using Gssoft.Gscad.DatabaseServices;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace ArcGIS.Common
{
    public class DocReactor
    {
        public event DocumentEvent OnDocumentCreated;
        public event DocumentEvent OnDocumentDestroyed;
        public event DocumentEvent OnDocumentActivated;
        public event DocumentEvent OnDocumentBeginSave;
        public event DocumentEvent OnViewChanged;
        public event DocumentEvent OnCommandEnded;
        public event DataBaseEvent OnDBObjectModified;
        public DocReactor()
        {
            Application.DocumentManager.DocumentCreated +=
                new DocumentCollectionEventHandler(Reactor_DocumentCreated);

            Application.DocumentManager.DocumentToBeDestroyed +=
                new DocumentCollectionEventHandler(Reactor_DocumentToBeDestroyed);

            Application.DocumentManager.DocumentActivated +=
                 new DocumentCollectionEventHandler(Reactor_DocumentActivated);

            //对于已经打开的CAD文件，加入监听事件
            foreach (Document doc in Application.DocumentManager)
            {
                if (doc == null)
                {
                    continue;
                }
                doc.Database.BeginSave += new DatabaseIOEventHandler(Reactor_DatabaseBeginSave);
                doc.Database.ObjectModified += new ObjectEventHandler(Reactor_ObjectModified);
                doc.ViewChanged += new EventHandler(Reactor_ViewChanged);
                doc.CommandEnded += new CommandEventHandler(Reactor_CommandEnded);
            }
        }

        private void Reactor_CommandEnded(object sender, CommandEventArgs e)
        {
            OnCommandEnded(e.GlobalCommandName);
        }

        private void Reactor_ViewChanged(object sender, EventArgs e)
        {
            // The sender of ViewChanged is the document itself, so its Name identifies which
            // drawing changed.
            OnViewChanged((sender as Document).Name);
        }

        private void Reactor_DocumentCreated(object sender, Gssoft.Gscad.ApplicationServices.DocumentCollectionEventArgs e)
        {
            OnDocumentCreated(e.Document.Name);

            // Per-document handlers are attached to the created document, and detached from the
            // destroyed one.
            e.Document.Database.BeginSave +=
                new DatabaseIOEventHandler(Reactor_DatabaseBeginSave);

            e.Document.ViewChanged +=
                new EventHandler(Reactor_ViewChanged);

            e.Document.CommandEnded +=
                new CommandEventHandler(Reactor_CommandEnded);

            e.Document.Database.ObjectModified +=
                new ObjectEventHandler(Reactor_ObjectModified);
        }

        private void Reactor_DocumentToBeDestroyed(object sender, Gssoft.Gscad.ApplicationServices.DocumentCollectionEventArgs e)
        {
            OnDocumentDestroyed(e.Document.Name);

            // Removal works with fresh delegate instances because delegates compare equal when
            // they wrap the same method on the same object. This undoes exactly the subscriptions
            // made on creation or in the constructor.
            e.Document.Database.BeginSave -=
               new DatabaseIOEventHandler(Reactor_DatabaseBeginSave);

            e.Document.ViewChanged -=
                new EventHandler(Reactor_ViewChanged);

            e.Document.CommandEnded -=
                new CommandEventHandler(Reactor_CommandEnded);

            e.Document.Database.ObjectModified -=
                new ObjectEventHandler(Reactor_ObjectModified);
        }

        private void Reactor_DocumentActivated(object sender, Gssoft.Gscad.ApplicationServices.DocumentCollectionEventArgs e)
        {
            // Activation can report no document; in that case nothing is raised.
            if (e.Document == null)
            {
                return;
            }
            OnDocumentActivated(e.Document.Name);

        }

        private void Reactor_DatabaseBeginSave(object sender, Gssoft.Gscad.DatabaseServices.DatabaseIOEventArgs e)
        {
            // Passes the file name from the save arguments, not the document's name.
            OnDocumentBeginSave(e.FileName);
        }

        private void Reactor_ObjectModified(object sender, ObjectEventArgs e)
        {
            // Without a subscriber the modification is ignored; otherwise the sender and arguments
            // are passed on unchanged.
            if (OnDBObjectModified == null)
            {
                return;
            }
            OnDBObjectModified(sender, e);
        }
    }
}
