/*
 * Specializes BaseItemVisibilityConverter for toolbar buttons by overriding HiddenItems with four
 * fixed button IDs, returned as a new list on every call.
 */
using System.Collections.Generic;
using System.Windows;

namespace ArcGIS.UserControls
{
    public class ToolbarButtonVisibilityConverter : BaseItemVisibilityConverter
    {
        public override List<string> HiddenItems()
        {
            return new List<string>()
            {
                "IDC_GIS_BUTTON_CreateFeature",
                "IDC_GIS_BUTTON_Synchronize",
                "IDC_GIS_BUTTON_DemoteWebFeatureLayer",
                "IDC_GIS_BUTTON_SetReadOnly",
            };
        }
    }
}
