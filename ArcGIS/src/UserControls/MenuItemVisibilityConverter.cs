/*
 * Specializes BaseItemVisibilityConverter for menu items by overriding HiddenItems with a fixed
 * set of fourteen command IDs. A new list is built on every call, so a caller that changes the
 * result does not affect later calls.
 */
using System.Collections.Generic;

namespace ArcGIS.UserControls
{
    public class MenuItemVisibilityConverter : BaseItemVisibilityConverter
    {
        public override List<string> HiddenItems()
        {
            return new List<string>()
            {
                "IDM_GIS_DiscardAllEdits",
                "IDM_GIS_SynchronizeAll",
                "IDM_GIS_GenerateLabel",
                "IDM_GIS_SetAllReadOnly",
                "IDM_GIS_DemoteAll",
                "IDM_GIS_CreateFeature",
                "IDM_GIS_PickLabel",
                "IDM_GIS_ElevateToField",
                "IDM_GIS_DiscardEdits",
                "IDM_GIS_SynChronize",
                "IDM_GIS_ViewAttachments",
                "IDM_GIS_ReadOnly",
                "IDM_GIS_SetAsCurrentLayer",
                "IDM_GIS_DemoteFeature",
            };
        }
    }
}
