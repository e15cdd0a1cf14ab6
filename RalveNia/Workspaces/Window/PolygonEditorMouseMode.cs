/*
 * Sets whether the polygon editor only views, creates or edits polygons.
 */
namespace RalveNia.Workspaces.Window;

public enum PolygonEditorMouseMode
{
    ViewPolygonMode,
    CreatePolygonMode,
    EditPolygonMode
}
