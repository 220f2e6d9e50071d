/*
 * Lets the user drag out an axis-aligned rectangle as a closed four-vertex polyline, in two
 * phases. In the first-corner phase, Sampler stores the picked point as both corners. SetCount
 * moves the jig to the opposite-corner phase, after which Sampler only replaces the end corner.
 * Update rebuilds all four vertices from the two stored corners on every sample. The public Entity
 * property hands the polyline back to the caller.
 */
using CADFramework;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;

namespace ArcGIS.Common
{
    public class JigHelper
    {
        public class RectangleJig : EntityJig
        {
            private Point3d m_pt3dStart;
            private Point3d m_pt3dEnd;
            private int count;
            /// <summary>
            /// All four vertices start at the origin so Update can move them with SetPointAt, which
            /// only edits vertices that already exist.
            /// </summary>
            public RectangleJig()
                : base(new Polyline())
            {
                (Entity as Polyline).AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                (Entity as Polyline).AddVertexAt(1, new Point2d(0, 0), 0, 0, 0);
                (Entity as Polyline).AddVertexAt(2, new Point2d(0, 0), 0, 0, 0);
                (Entity as Polyline).AddVertexAt(3, new Point2d(0, 0), 0, 0, 0);
                (Entity as Polyline).Closed = true;
                count = 0;
            }
            protected override SamplerStatus Sampler(JigPrompts prompts)
            {
                JigPromptPointOptions promptPointOptions = new JigPromptPointOptions();
                // Zero and negative responses are rejected and 3D input is accepted, but only X
                // and Y of the picked points reach the polyline.
                promptPointOptions.UserInputControls =
                    UserInputControls.NoZeroResponseAccepted |
                    UserInputControls.Accept3dCoordinates |
                    UserInputControls.NoNegativeResponseAccepted;
                promptPointOptions.UseBasePoint = false;
                {
                    // A failed first pick falls past the second check, which does not match while
                    // count is 0, and ends in Cancel.
                    if (count == 0)
                    {
                        promptPointOptions.Message = $"\n{RxEntryPoint<ArcGISLocalSetting>.L("First corner")}";
                        PromptPointResult result = prompts.AcquirePoint(promptPointOptions);
                        if (result.Status == PromptStatus.OK)
                        {
                            m_pt3dStart = result.Value;
                            m_pt3dEnd = result.Value;
                            return SamplerStatus.OK;
                        }
                    }
                    if (count == 1)
                    {
                        promptPointOptions.Message = $"\n{RxEntryPoint<ArcGISLocalSetting>.L("Opposite corner")}";
                        PromptPointResult result = prompts.AcquirePoint(promptPointOptions);
                        if (result.Status == PromptStatus.OK)
                        {
                            m_pt3dEnd = result.Value;
                            return SamplerStatus.OK;
                        }
                        return SamplerStatus.Cancel;
                    }
                    return SamplerStatus.Cancel;
                }
            }
            /// <summary>
            /// Vertex order runs start, (start X, end Y), end, (end X, start Y). For example, start
            /// (0,0) and end (4,3) give (0,0), (0,3), (4,3), (4,0), and Z is dropped.
            /// </summary>
            protected override bool Update()
            {
                Point2d np1 = new Point2d(m_pt3dStart.X, m_pt3dStart.Y);
                Point2d np2 = new Point2d(m_pt3dStart.X, m_pt3dEnd.Y);
                Point2d np3 = new Point2d(m_pt3dEnd.X, m_pt3dEnd.Y);
                Point2d np4 = new Point2d(m_pt3dEnd.X, m_pt3dStart.Y);

                (Entity as Polyline).SetPointAt(0, np1);
                (Entity as Polyline).SetPointAt(1, np2);
                (Entity as Polyline).SetPointAt(2, np3);
                (Entity as Polyline).SetPointAt(3, np4);
                return true;
            }
            /// <summary>
            /// Until this is called the jig keeps prompting for the first corner, because nothing
            /// else changes count.
            /// </summary>
            public void SetCount(int i)
            {
                count = 1;
            }
            public new Entity Entity => base.Entity;
        }
    }
}
