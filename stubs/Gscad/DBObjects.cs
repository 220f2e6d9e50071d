// Stand-in for the CAD program's API (Gssoft.Gscad.DatabaseServices): the objects a drawing stores. They
// keep and give back what was set; nothing is drawn.
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Gssoft.Gscad.DatabaseServices
{
    public enum DxfCode
    {
        Operator = -4,
        Text = 1,
        LayerName = 8,
        XCoordinate = 10,
        Real = 40,
        Int32 = 90,
        Bool = 290,
        SoftPointerId = 330
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByLayer = -1
    }

    [Serializable]
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = typeCode;
            Value = value;
        }

        public int TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IDisposable
    {
        private readonly List<TypedValue> m_Values;

        public ResultBuffer(params TypedValue[] values)
        {
            m_Values = new List<TypedValue>(values);
        }

        public void Add(TypedValue value)
        {
            m_Values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return m_Values.ToArray();
        }

        /// <summary>
        /// Frees nothing here. The CAD program's result buffer holds native memory that Dispose
        /// releases.
        /// </summary>
        public void Dispose()
        {
        }
    }

    [Serializable]
    public abstract class DBObject : IDisposable
    {
        [NonSerialized]
        internal Database m_Database;

        public ObjectId ObjectId { get; internal set; }
        public Handle Handle => ObjectId.Handle;
        public ObjectId ExtensionDictionary { get; private set; }
        public bool IsNull { get; private set; }

        internal Database Db => m_Database ?? throw new InvalidOperationException("eNoDatabase");

        public RXClass GetRXClass()
        {
            return RXObject.GetClass(GetType());
        }

        /// <summary>
        /// Does nothing here, so property writes go through however the object was opened. In the
        /// CAD program's API, UpgradeOpen switches an object opened for read to write, and writing
        /// without it throws.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void Erase()
        {
            Db.Erase(this);
        }

        public void CreateExtensionDictionary()
        {
            if (ExtensionDictionary.IsNull)
                ExtensionDictionary = Db.Add(new DBDictionary());
        }

        public void Dispose()
        {
            IsNull = true;
        }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public ObjectId Value { get; }
    }

    [Serializable]
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private readonly Dictionary<string, ObjectId> m_Entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool TreatElementsAsHard { get; set; }

        public ObjectId this[string key] => GetAt(key);

        public bool Contains(string key)
        {
            return m_Entries.ContainsKey(key);
        }

        public ObjectId GetAt(string key)
        {
            if (!m_Entries.TryGetValue(key, out ObjectId id))
                throw new KeyNotFoundException(key);
            return id;
        }

        /// <summary>
        /// Stores the object in the drawing if it is new there, and replaces any entry under the key.
        /// </summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            return m_Entries[key] = Db.Add(value);
        }

        public void Remove(ObjectId id)
        {
            foreach (var key in m_Entries.Where(entry => entry.Value == id).Select(entry => entry.Key).ToList())
                m_Entries.Remove(key);
        }

        /// <summary>
        /// Enumerates a copy, so entries may be removed meanwhile.
        /// </summary>
        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            return m_Entries.Select(entry => new DBDictionaryEntry(entry.Key, entry.Value)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [Serializable]
    public class Xrecord : DBObject
    {
        private TypedValue[] m_Data;

        /// <summary>
        /// Keeps a copy of the values, so the buffer set may be disposed.
        /// </summary>
        public ResultBuffer Data
        {
            get => m_Data == null ? null : new ResultBuffer(m_Data);
            set => m_Data = value?.AsArray();
        }
    }

    [Serializable]
    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Records by name, which is matched without regard to case.
    /// </summary>
    [Serializable]
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> m_Records = new List<ObjectId>();

        /// <summary>
        /// ObjectId.Null where no record has the name.
        /// </summary>
        public ObjectId this[string name] =>
            m_Records.FirstOrDefault(id => string.Equals(((SymbolTableRecord)Db.Get(id)).Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string name)
        {
            // Here Has relies on the indexer giving ObjectId.Null. In the CAD program's API the
            // indexer itself throws for a name no record has, which is why Has is checked first
            // there.
            return !this[name].IsNull;
        }

        public bool Has(ObjectId id)
        {
            return m_Records.Contains(id);
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            m_Records.Add(Db.Add(record));
            return record.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => m_Records.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [Serializable]
    public class LayerTable : SymbolTable
    {
    }

    [Serializable]
    public class BlockTable : SymbolTable
    {
    }

    [Serializable]
    public class ViewportTable : SymbolTable
    {
    }

    [Serializable]
    public class LayerTableRecord : SymbolTableRecord
    {
        public Colors.Color Color { get; set; }
        public LineWeight LineWeight { get; set; }
        public bool IsLocked { get; set; }
    }

    [Serializable]
    public class BlockTableRecord : SymbolTableRecord
    {
        public static readonly string ModelSpace = "*Model_Space";

        private readonly List<ObjectId> m_Entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            m_Entities.Add(Db.Add(entity));
            return entity.ObjectId;
        }
    }

    [Serializable]
    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    [Serializable]
    public class ViewTableRecord : AbstractViewTableRecord
    {
    }

    /// <summary>
    /// A tiled viewport; Number is its CVPORT value.
    /// </summary>
    [Serializable]
    public class ViewportTableRecord : AbstractViewTableRecord
    {
        public int Number { get; set; }
    }

    /// <summary>
    /// A box; one made with no points holds the origin as both corners, and AddExtents widens it
    /// to take the other box in.
    /// </summary>
    [Serializable]
    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddExtents(Extents3d other)
        {
            this = new Extents3d(
                new Point3d(Math.Min(MinPoint.X, other.MinPoint.X), Math.Min(MinPoint.Y, other.MinPoint.Y), Math.Min(MinPoint.Z, other.MinPoint.Z)),
                new Point3d(Math.Max(MaxPoint.X, other.MaxPoint.X), Math.Max(MaxPoint.Y, other.MaxPoint.Y), Math.Max(MaxPoint.Z, other.MaxPoint.Z)));
        }
    }

    [Serializable]
    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }
        public int ColorIndex { get; set; } = 256;
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;

        /// <summary>
        /// The name of the layer LayerId names, "0" where none is set.
        /// </summary>
        public string Layer => LayerId.IsNull ? "0" : ((LayerTableRecord)Db.Get(LayerId)).Name;

        public abstract Extents3d GeometricExtents { get; }
    }

    [Serializable]
    public class Polyline : Entity
    {
        private readonly List<Point2d> m_Vertices = new List<Point2d>();

        public bool Closed { get; set; }

        /// <summary>
        /// Only the point is kept here; bulge and widths are ignored, so extents come from the
        /// vertices alone. The CAD program keeps both.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            m_Vertices.Insert(index, pt);
        }

        public void SetPointAt(int index, Point2d pt)
        {
            m_Vertices[index] = pt;
        }

        public Point2d GetPoint2dAt(int index)
        {
            return m_Vertices[index];
        }

        public override Extents3d GeometricExtents => new Extents3d(
            new Point3d(m_Vertices.Min(pt => pt.X), m_Vertices.Min(pt => pt.Y), 0),
            new Point3d(m_Vertices.Max(pt => pt.X), m_Vertices.Max(pt => pt.Y), 0));
    }

    public class ObjectIdCollection : List<ObjectId>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    [Serializable]
    public class Group : DBObject
    {
        private readonly List<ObjectId> m_Entities = new List<ObjectId>();

        public void Append(ObjectIdCollection ids)
        {
            m_Entities.AddRange(ids);
        }

        public ObjectId[] GetAllEntityIds()
        {
            return m_Entities.ToArray();
        }
    }

    [Serializable]
    public class RasterImageDef : DBObject
    {
        private const string ImageDictionaryName = "ACAD_IMAGE_DICT";

        public string SourceFileName { get; set; }

        public static ObjectId GetImageDictionary(Database db)
        {
            var nod = (DBDictionary)db.Get(db.NamedObjectsDictionaryId);
            return nod.Contains(ImageDictionaryName) ? nod.GetAt(ImageDictionaryName) : ObjectId.Null;
        }

        public static ObjectId CreateImageDictionary(Database db)
        {
            return ((DBDictionary)db.Get(db.NamedObjectsDictionaryId)).SetAt(ImageDictionaryName, new DBDictionary());
        }

        /// <summary>
        /// The file's name without extension, numbered where the dictionary holds it already.
        /// </summary>
        public static string SuggestName(DBDictionary dictionary, string filePath)
        {
            string szName = Path.GetFileNameWithoutExtension(filePath);
            string szSuggest = szName;
            for (int i = 1; dictionary.Contains(szSuggest); i++)
                szSuggest = $"{szName}_{i}";
            return szSuggest;
        }

        public void Load()
        {
            // Only checks that the file exists. The CAD program's Load reads the image itself, so
            // a file that exists but holds no image passes here.
            if (!File.Exists(SourceFileName))
                throw new FileNotFoundException("eFileNotFound", SourceFileName);
        }
    }

    [Serializable]
    public class RasterImage : Entity
    {
        public ObjectId ImageDefId { get; set; }
        public CoordinateSystem3d Orientation { get; set; }

        /// <summary>
        /// Does nothing here. In the CAD program it switches on or off the reactors that tie images
        /// to their definitions.
        /// </summary>
        public static void EnableReactors(bool bEnable)
        {
        }

        public void AssociateRasterDef(RasterImageDef imageDef)
        {
            ImageDefId = imageDef.ObjectId;
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                var o = Orientation;
                var far = new Point3d(o.Origin.X + o.Xaxis.X + o.Yaxis.X, o.Origin.Y + o.Xaxis.Y + o.Yaxis.Y, o.Origin.Z);
                var ext = new Extents3d(o.Origin, o.Origin);
                ext.AddExtents(new Extents3d(far, far));
                return ext;
            }
        }
    }
}
