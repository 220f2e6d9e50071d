using ArcGIS.Common;
using ArcGIS.TransientHelper;
using CADFramework.Common;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;
using RxManaged;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

// The CAD stand-in keeps one set of open documents for the whole process, as the CAD program does, so
// tests that open drawings must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcGIS.Tests
{
    /// <summary>
    /// The parts the plug-in's commands rest on, each against a new drawing open in the CAD stand-in.
    /// </summary>
    public class CadTests : IDisposable
    {
        private readonly Document m_Doc = Application.DocumentManager.Open(NewDrawingPath());

        private static string NewDrawingPath()
        {
            // A Guid name keeps each test's drawing, and any saved copy, from colliding with
            // another test's file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg");
        }

        public void Dispose()
        {
            // The drawing is discarded so the process-wide set of documents doesn't carry it into
            // the next test.
            m_Doc.CloseAndDiscard();
        }

        [Fact]
        public void RectangleJigSpansTheTwoPickedCorners()
        {
            // Both corners are queued up front because each Drag takes the next Point3d from
            // Input, in order.
            m_Doc.Editor.Input.Enqueue(new Point3d(10, 20, 0));
            m_Doc.Editor.Input.Enqueue(new Point3d(4, 5, 0));
            var rectJig = new JigHelper.RectangleJig();

            // As the commands drag it: the first corner, then the opposite one.
            Assert.Equal(PromptStatus.OK, m_Doc.Editor.Drag(rectJig).Status);
            rectJig.SetCount(1);
            Assert.Equal(PromptStatus.OK, m_Doc.Editor.Drag(rectJig).Status);
            var rect = (Polyline)rectJig.Entity;
            // Vertices run from the first corner (10, 20), to (10, 5) with its X and the second
            // corner's Y, to the second corner (4, 5), and then to (4, 20).
            Assert.Equal(new[] { new Point2d(10, 20), new Point2d(10, 5), new Point2d(4, 5), new Point2d(4, 20) },
                Enumerable.Range(0, 4).Select(rect.GetPoint2dAt));
            Assert.True(rect.Closed);
            // No point given: the prompt is cancelled.
            Assert.Equal(PromptStatus.Cancel, m_Doc.Editor.Drag(rectJig).Status);
        }

        [Fact]
        public void ZoomToViewKeepsTheRatioAndAddsTenPercentToTheLimitingSide()
        {
            // The new drawing's view is 1200 by 800, a ratio of 1.5.
            CadHelper.ZoomToView(new BoundingBox(0, 0, 600, 600));
            // The square box is narrower than the ratio 1.5, so its height limits: 600 × 1.1 =
            // 660, and the width follows as 660 × 1.5 = 990, centred on the box's middle (300,
            // 300).
            var view = m_Doc.Editor.GetCurrentView();
            Assert.Equal(new Point2d(300, 300), view.CenterPoint);
            // The last argument compares to 6 decimal places, since the 1.1 factor isn't exact in
            // floating point.
            Assert.Equal(990, view.Width, 6);
            Assert.Equal(660, view.Height, 6);

            // A box wider than the ratio is limited by its width.
            CadHelper.ZoomToView(new BoundingBox(0, 0, 3000, 600));
            view = m_Doc.Editor.GetCurrentView();
            // The previous view is still 1.5 to 1, so the width of 3000 limits: 3000 × 1.1 = 3300
            // wide and 3300 / 1.5 = 2200 high.
            Assert.Equal(3300, view.Width, 6);
            Assert.Equal(2200, view.Height, 6);
        }

        [Fact]
        public void DocReactorRelaysDocumentSaveAndCommandEvents()
        {
            var events = new List<string>();
            var reactor = new DocReactor();
            reactor.OnDocumentCreated += szName => events.Add("created " + szName);
            reactor.OnDocumentActivated += szName => events.Add("activated " + szName);
            reactor.OnDocumentDestroyed += szName => events.Add("destroyed " + szName);
            reactor.OnDocumentBeginSave += szName => events.Add("save " + szName);
            reactor.OnCommandEnded += szName => events.Add("command " + szName);
            reactor.OnViewChanged += szName => events.Add("view " + szName);
            string szPath = NewDrawingPath();
            string szSavedPath = NewDrawingPath();

            var doc = Application.DocumentManager.Open(szPath);
            doc.ExecuteCommand("ESRI_Content", () => { });
            // Setting the view to itself still raises a view change, which the reactor reports
            // with the document's path.
            doc.Editor.SetCurrentView(doc.Editor.GetCurrentView());
            // SaveAs hands BeginSave the new name and then sets Filename to it, so the later
            // destroyed event names the saved path rather than szPath.
            doc.Database.SaveAs(szSavedPath, DwgVersion.Newest);
            File.Delete(szSavedPath);
            doc.CloseAndDiscard();

            // After the closed drawing, the fixture's own drawing is reported as activated again.
            Assert.Equal(new[]
            {
                "created " + szPath, "activated " + szPath, "command ESRI_Content", "view " + szPath,
                "save " + szSavedPath, "destroyed " + szSavedPath, "activated " + m_Doc.Name
            }, events);
        }

        [Fact]
        public void DocReactorStillRelaysTheActiveDrawingAfterABackgroundOneIsClosed()
        {
            var events = new List<string>();
            var reactor = new DocReactor();
            reactor.OnDocumentCreated += szName => { };
            reactor.OnDocumentActivated += szName => { };
            reactor.OnDocumentDestroyed += szName => { };
            reactor.OnCommandEnded += szName => { };
            reactor.OnDocumentBeginSave += szName => events.Add("save " + szName);
            reactor.OnViewChanged += szName => events.Add("view " + szName);
            string szActivePath = m_Doc.Name;
            string szSavedPath = NewDrawingPath();

            var background = Application.DocumentManager.Open(NewDrawingPath());
            // This is the case checked: the fixture's drawing is made active before the background
            // drawing closes, and its view and save events must still be relayed afterwards.
            Application.DocumentManager.MdiActiveDocument = m_Doc;
            background.CloseAndDiscard();
            m_Doc.Editor.SetCurrentView(m_Doc.Editor.GetCurrentView());
            m_Doc.Database.SaveAs(szSavedPath, DwgVersion.Newest);
            File.Delete(szSavedPath);

            Assert.Equal(new[] { "view " + szActivePath, "save " + szSavedPath }, events);
        }

        [Fact]
        public void TransientImageAreaDrawsAndErasesThroughRxUtils()
        {
            var area = new TransientImageArea();

            // The box from (10, 20) to (110, 70) gives a lower left of (10, 20, 0) and a size of
            // 100 by 50. The 2 comes back as the viewport number and 178 as the alpha.
            area.UpdateImage("G1", "tile.png", 2, 178, new BoundingBox(10, 20, 110, 70), true);
            var image = Assert.IsType<TransientImage>(m_Doc.Transients["G1"]);
            Assert.Equal(new Point3d(10, 20, 0), image.LowerLeft);
            Assert.Equal(new object[] { "tile.png", 100.0, 50.0, 178, 2 },
                new object[] { image.ImagePath, image.Width, image.Height, image.Alpha, image.ViewportNumber });
            area.EraseImage("G1");
            // Erasing by the same key removes the entry from the document's transients.
            Assert.False(m_Doc.Transients.ContainsKey("G1"));
        }
    }
}
