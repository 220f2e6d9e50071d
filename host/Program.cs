// The example host: does the CAD program's part, and no more, on the CAD program's stand-in (stubs/Gscad).
// It opens a drawing, starts the plug-in as the CAD program does and runs the commands named on its command
// line, SAVE among them; the points a command asks for follow its name, e.g.
//   Host.exe ESRI_Content ESRI_SelectCoordinateSystem ESRI_SetProjectAreaFromArea 0,0 1000,800 SAVE
// What the plug-in writes on the CAD console is printed on this program's console. While the palette's window
// is open, the message loop runs; closing the window ends the run.
using ArcGIS;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.Runtime;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var doc = Application.DocumentManager.Open("Drawing1.dwg");
            var cmd = new ArcGISCommand();
            cmd.Initialize();
            for (int i = 0; i < args.Length; i++)
            {
                string szName = args[i];
                // The points after the command's name answer its prompts, in their order.
                while (i + 1 < args.Length && TryParsePoint(args[i + 1], out Point3d pt))
                {
                    doc.Editor.Input.Enqueue(pt);
                    i++;
                }
                var method = typeof(ArcGISCommand).GetMethods().FirstOrDefault(m =>
                    m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName.Equals(szName, StringComparison.OrdinalIgnoreCase) == true);
                string szGlobalName = method?.GetCustomAttribute<CommandMethodAttribute>().GlobalName;
                Action command = () => method.Invoke(cmd, null);
                // SAVE is the CAD program's own command: it saves the open drawing under its name.
                if (szName.Equals("SAVE", StringComparison.OrdinalIgnoreCase))
                {
                    szGlobalName = "SAVE";
                    command = () => doc.Database.SaveAs(doc.Name, DwgVersion.Newest);
                }
                if (szGlobalName == null)
                {
                    doc.Editor.WriteMessage($"Unknown command: {szName}\n");
                    continue;
                }
                doc.Editor.WriteMessage($"Command: {szName}\n");
                doc.ExecuteCommand(szGlobalName, command);
                // Points the command did not ask for are not handed to the next one.
                doc.Editor.Input.Clear();
            }
            // As in the CAD program, the message loop carries the map downloads' continuations, the redraw
            // timer and the modeless windows; here it runs while the palette's window is open.
            if (ArcGISCommand.ContentPalette?.Visible == true)
            {
                System.Windows.Forms.Application.Idle += (sender, e) =>
                {
                    if (!ArcGISCommand.ContentPalette.Visible)
                        System.Windows.Forms.Application.ExitThread();
                };
                System.Windows.Forms.Application.Run();
            }
            doc.CloseAndDiscard();
            cmd.Terminate();
        }

        /// <summary>
        /// "x,y" or "x,y,z", with '.' as the decimal point.
        /// </summary>
        private static bool TryParsePoint(string szArg, out Point3d pt)
        {
            pt = new Point3d();
            var coords = szArg.Split(',');
            var values = new double[3];
            if (coords.Length < 2 || coords.Length > 3)
                return false;
            for (int i = 0; i < coords.Length; i++)
            {
                if (!double.TryParse(coords[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return false;
            }
            pt = new Point3d(values[0], values[1], values[2]);
            return true;
        }
    }
}
