// The example host: does the CAD program's part, and no more, on the CAD program's stand-in (stubs/Gscad).
// It opens a drawing, starts the plug-in as the CAD program does and runs the commands named on its command
// line; the points a command asks for follow its name, e.g.
//   Host.exe ESRI_Content ESRI_SelectCoordinateSystem ESRI_SetProjectAreaFromArea 0,0 1000,800
// What the plug-in writes on the CAD console is printed on this program's console.
using ArcGIS;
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
                if (method == null)
                {
                    doc.Editor.WriteMessage($"Unknown command: {szName}\n");
                    continue;
                }
                doc.Editor.WriteMessage($"Command: {szName}\n");
                doc.ExecuteCommand(method.GetCustomAttribute<CommandMethodAttribute>().GlobalName, () => method.Invoke(cmd, null));
                // Points the command did not ask for are not handed to the next one.
                doc.Editor.Input.Clear();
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
