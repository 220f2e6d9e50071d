// Stand-in for the CAD program's API (Gssoft.Gscad.EditorInput): the document's view and its tiled
// viewports, and the user's part answered from Input, which the caller fills. No screen: what the user
// would see is not drawn, and messages go to the console.
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace Gssoft.Gscad.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel,
        Error
    }

    public enum SamplerStatus
    {
        OK,
        NoChange,
        Cancel
    }

    [Flags]
    public enum UserInputControls
    {
        NoZeroResponseAccepted = 2,
        NoNegativeResponseAccepted = 4,
        Accept3dCoordinates = 128
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status)
        {
            Value = value;
        }

        public SelectionSet Value { get; }
    }

    public class PromptSelectionOptions
    {
    }

    public class JigPromptPointOptions
    {
        public UserInputControls UserInputControls { get; set; }
        public bool UseBasePoint { get; set; }
        public string Message { get; set; }
    }

    public class SelectionFilter
    {
        public SelectionFilter(TypedValue[] values)
        {
            Values = values;
        }

        public TypedValue[] Values { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] m_Ids;

        private SelectionSet(ObjectId[] ids)
        {
            m_Ids = ids.ToArray();
        }

        public int Count => m_Ids.Length;

        public static SelectionSet FromObjectIds(ObjectId[] ids)
        {
            return new SelectionSet(ids);
        }

        public ObjectId[] GetObjectIds()
        {
            return m_Ids.ToArray();
        }
    }

    public class JigPrompts
    {
        private readonly Editor m_Editor;

        internal JigPrompts(Editor editor)
        {
            m_Editor = editor;
        }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            return m_Editor.Next() is Point3d pt ? new PromptPointResult(PromptStatus.OK, pt) : new PromptPointResult(PromptStatus.Cancel, new Point3d());
        }
    }

    public abstract class EntityJig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity;
        }

        protected Entity Entity { get; }

        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        protected abstract bool Update();

        internal PromptResult Drag(Editor editor)
        {
            // This samples once and ignores what Update returns; the CAD program samples again on
            // each mouse move until a point is picked or the prompt is cancelled.
            if (Sampler(new JigPrompts(editor)) != SamplerStatus.OK)
                return new PromptResult(PromptStatus.Cancel);
            Update();
            return new PromptResult(PromptStatus.OK);
        }
    }

    public class Editor
    {
        /// <summary>
        /// Pixels the screen gives a viewport's height.
        /// </summary>
        private const double ScreenHeight = 800;

        private readonly Document m_Document;
        private ObjectId[] m_Implied = new ObjectId[0];

        internal Editor(Document doc)
        {
            m_Document = doc;
        }

        /// <summary>
        /// The user's answers, in the order the prompts ask: a Point3d for each point, an
        /// ObjectId[] for each selection. A prompt with nothing queued, or with another kind of
        /// answer next, is cancelled. The implied selection is what SetImpliedSelection set last.
        /// </summary>
        public Queue<object> Input { get; } = new Queue<object>();

        internal object Next()
        {
            return Input.Count == 0 ? null : Input.Dequeue();
        }

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        public ViewTableRecord GetCurrentView()
        {
            var vp = Viewport(Convert.ToInt32(Application.GetSystemVariable("CVPORT")));
            return new ViewTableRecord { CenterPoint = vp.CenterPoint, Width = vp.Width, Height = vp.Height };
        }

        public void SetCurrentView(ViewTableRecord view)
        {
            var vp = Viewport(Convert.ToInt32(Application.GetSystemVariable("CVPORT")));
            vp.CenterPoint = view.CenterPoint;
            vp.Width = view.Width;
            vp.Height = view.Height;
            m_Document.OnViewChanged();
        }

        public ObjectId ViewportIdFromNumber(int number)
        {
            return Viewport(number)?.ObjectId ?? ObjectId.Null;
        }

        /// <summary>
        /// Pixels from the viewport's upper left corner.
        /// </summary>
        public Point2d PointToScreen(Point3d pt, int viewportNumber)
        {
            var vp = Viewport(viewportNumber);
            double dScale = ScreenHeight / vp.Height;
            return new Point2d((pt.X - vp.CenterPoint.X + vp.Width / 2) * dScale, (vp.CenterPoint.Y + vp.Height / 2 - pt.Y) * dScale);
        }

        public void UpdateScreen()
        {
        }

        /// <summary>
        /// This is empty here because SetCurrentView already writes the view into the viewport's
        /// table record. The CAD program's SetCurrentView changes only the screen, and this call
        /// copies the tiled viewports' views into the database.
        /// </summary>
        public void UpdateTiledViewportsInDatabase()
        {
        }

        public PromptResult Drag(EntityJig jig)
        {
            return jig.Drag(this);
        }

        public PromptSelectionResult SelectImplied()
        {
            // An empty implied selection gives Cancel here, where the CAD program reports Error.
            return Selected(m_Implied.Length == 0 ? null : m_Implied, null);
        }

        public void SetImpliedSelection(ObjectId[] ids)
        {
            m_Implied = ids.ToArray();
        }

        public PromptSelectionResult GetSelection()
        {
            return Selected(Next() as ObjectId[], null);
        }

        public PromptSelectionResult GetSelection(SelectionFilter filter)
        {
            return Selected(Next() as ObjectId[], filter);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            return Selected(Next() as ObjectId[], null);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            return Selected(Next() as ObjectId[], filter);
        }

        /// <summary>
        /// Keeps the entities on the layers the filter names, where it names any.
        /// </summary>
        private PromptSelectionResult Selected(ObjectId[] ids, SelectionFilter filter)
        {
            if (ids == null)
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            // Only layer-name entries are honoured here and every other filter code is ignored;
            // the CAD program applies each code in the filter.
            var layers = (filter?.Values ?? new TypedValue[0]).Where(tv => tv.TypeCode == (int)DxfCode.LayerName)
                .Select(tv => tv.Value.ToString()).ToList();
            if (layers.Count > 0)
                ids = ids.Where(id => m_Document.Database.Get(id) is Entity ent &&
                    layers.Contains(ent.Layer, StringComparer.OrdinalIgnoreCase)).ToArray();
            return new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids));
        }

        private ViewportTableRecord Viewport(int number)
        {
            var db = m_Document.Database;
            return ((ViewportTable)db.Get(db.ViewportTableId)).Select(id => (ViewportTableRecord)db.Get(id))
                .FirstOrDefault(vp => vp.Number == number);
        }
    }
}
