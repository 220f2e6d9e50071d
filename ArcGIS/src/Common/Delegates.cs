/*
 * Delegate signatures for database object events and string-parameter document events.
 */
using Gssoft.Gscad.DatabaseServices;

namespace ArcGIS.Common
{
    public delegate void DataBaseEvent(object sender, ObjectEventArgs e);

    public delegate void DocumentEvent(string szParameter);
}
