/*
 * Four ways a new selection combines with the current selection.
 */
namespace ArcGIS.Forms
{
    enum MergeMethod
    {
        CreateNewSelection,
        AddToCurrentSelection,
        RemoveFromcurrentSelection,
        SelectFromCurrentSelection,
    }
}
