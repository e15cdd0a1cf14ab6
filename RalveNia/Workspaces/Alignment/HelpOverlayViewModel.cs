/*
 * Caliburn screen with no state behind the alignment help overlay view.
 */
using Caliburn.Micro;

namespace RalveNia.Workspaces.Alignment;

public class HelpOverlayViewModel : Screen
{
    public HelpOverlayViewModel()
    {
    }
}
