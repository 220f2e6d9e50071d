// Stand-in for the CAD program's API (Gssoft.Gscad.DatabaseServices): a drawing's objects by handle, its
// transactions and its events. SaveAs writes the objects in the stand-in's own form (no DWG format), and
// ReadDwgFile reads them back; any other existing file opens as a new drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Gssoft.Gscad.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DwgVersion
    {
        Newest
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare
    }

    [Serializable]
    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    [Serializable]
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(long handle)
        {
            Handle = new Handle(handle);
        }

        public static ObjectId Null => new ObjectId();
        public bool IsNull => Handle.Value == 0;
        public Handle Handle { get; }

        public bool Equals(ObjectId other) => Handle.Value == other.Handle.Value;
        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);
        public override int GetHashCode() => Handle.Value.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => $"({Handle})";
    }

    public class DatabaseIOEventArgs : EventArgs
    {
        public DatabaseIOEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject)
        {
            DBObject = dbObject;
        }

        public DBObject DBObject { get; }
    }

    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public class Database : IDisposable
    {
        private Dictionary<long, DBObject> m_Objects = new Dictionary<long, DBObject>();
        private long m_NextHandle = 1;

        /// <summary>
        /// A default drawing holds the named objects dictionary (with ACAD_GROUP), the layer table
        /// with layer "0", the block table with model space and one tiled viewport, number 2.
        /// Without it the database stays empty until ReadDwgFile.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (buildDefaultDrawing)
                BuildDefaultDrawing();
        }

        public string Filename { get; internal set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId ViewportTableId { get; private set; }
        public TransactionManager TransactionManager => new TransactionManager(this);

        public event DatabaseIOEventHandler BeginSave;
        public event ObjectEventHandler ObjectModified;

        /// <summary>
        /// This does nothing here; the CAD program stops recording undo for the database while it
        /// is disabled.
        /// </summary>
        public void DisableUndoRecording(bool bDisable)
        {
        }

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = m_Objects.ContainsKey(handle.Value) ? new ObjectId(handle.Value) : ObjectId.Null;
            return !id.IsNull;
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            BeginSave?.Invoke(this, new DatabaseIOEventArgs(fileName));
            using (var fs = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(fs, new object[] { m_Objects, m_NextHandle, NamedObjectsDictionaryId,
                    LayerTableId, BlockTableId, ViewportTableId });
            }
            Filename = fileName;
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("eFileNotFound", fileName);
            try
            {
                object[] stored;
                using (var fs = File.OpenRead(fileName))
                {
                    stored = (object[])new BinaryFormatter().Deserialize(fs);
                }
                m_Objects = (Dictionary<long, DBObject>)stored[0];
                m_NextHandle = (long)stored[1];
                NamedObjectsDictionaryId = (ObjectId)stored[2];
                LayerTableId = (ObjectId)stored[3];
                BlockTableId = (ObjectId)stored[4];
                ViewportTableId = (ObjectId)stored[5];
                foreach (var obj in m_Objects.Values)
                    obj.m_Database = this;
            }
            catch (Exception e) when (!(e is IOException))
            {
                m_Objects.Clear();
                BuildDefaultDrawing();
            }
            Filename = fileName;
        }

        /// <summary>
        /// This is empty here; the CAD program's Database frees its drawing on Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        internal ObjectId Add(DBObject obj)
        {
            if (obj.ObjectId.IsNull)
            {
                obj.ObjectId = new ObjectId(m_NextHandle++);
                obj.m_Database = this;
                m_Objects[obj.ObjectId.Handle.Value] = obj;
            }
            return obj.ObjectId;
        }

        internal DBObject Get(ObjectId id)
        {
            if (!m_Objects.TryGetValue(id.Handle.Value, out DBObject obj))
                throw new InvalidOperationException(id.IsNull ? "eNullObjectId" : "eWasErased");
            return obj;
        }

        internal void Erase(DBObject obj)
        {
            // The object is removed outright, so Get then throws and TryGetObjectId fails for its
            // id; the CAD program keeps an erased object in the database and marks it as erased.
            m_Objects.Remove(obj.ObjectId.Handle.Value);
        }

        internal void OnModified(DBObject obj)
        {
            ObjectModified?.Invoke(this, new ObjectEventArgs(obj));
        }

        private void BuildDefaultDrawing()
        {
            var nod = new DBDictionary();
            NamedObjectsDictionaryId = Add(nod);
            nod.SetAt("ACAD_GROUP", new DBDictionary());
            var layers = new LayerTable();
            LayerTableId = Add(layers);
            layers.Add(new LayerTableRecord { Name = "0" });
            var blocks = new BlockTable();
            BlockTableId = Add(blocks);
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            var viewports = new ViewportTable();
            ViewportTableId = Add(viewports);
            viewports.Add(new ViewportTableRecord
            {
                Name = "*Active",
                Number = 2,
                CenterPoint = new Geometry.Point2d(600, 400),
                Width = 1200,
                Height = 800
            });
        }
    }

    public class TransactionManager
    {
        private readonly Database m_Database;

        internal TransactionManager(Database db)
        {
            m_Database = db;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(m_Database);
        }
    }

    /// <summary>
    /// Gives the stored objects themselves: changes stand at once, and Commit tells ObjectModified
    /// of each object opened for write.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Database m_Database;
        private readonly List<DBObject> m_Written = new List<DBObject>();

        internal Transaction(Database db)
        {
            m_Database = db;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            var obj = m_Database.Get(id);
            if (mode == OpenMode.ForWrite && !m_Written.Contains(obj))
                m_Written.Add(obj);
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add)
                m_Database.Add(obj);
        }

        public void Commit()
        {
            m_Written.ForEach(obj => m_Database.OnModified(obj));
            m_Written.Clear();
        }

        /// <summary>
        /// This is empty here, so changes left without Commit stay and raise no ObjectModified; the
        /// CAD program's transaction aborts on Dispose without Commit and undoes them.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
