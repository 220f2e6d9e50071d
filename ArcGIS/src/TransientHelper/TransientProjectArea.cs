namespace ArcGIS.TransientHelper
{
    using CADFramework.Common;

    /// <summary>
    /// The drawing's project area; ArcGISCommand.SetProjectArea draws it through RxUtils before
    /// keeping it here.
    /// </summary>
    public class TransientProjectArea
    {
        public TransientProjectArea(BoundingBox bBox)
        {
            this.Bounding = bBox;
        }

        public BoundingBox Bounding { get; private set; }
    }
}
