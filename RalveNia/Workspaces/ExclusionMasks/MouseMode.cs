/*
 * Mouse modes for the exclusion mask workspace: None, Select or Rect.
 */
namespace RalveNia.Workspaces.ExclusionMasks
{
	public enum MouseMode
	{
		None,
		Select,
		Rect
	}
}
