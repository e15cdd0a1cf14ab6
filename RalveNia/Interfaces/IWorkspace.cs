/*
 * A workspace exposes an id and the toolbar position it requests.
 */
namespace RalveNia.Interfaces
{
    public interface IWorkspace
    {
        string Id { get; }
        int RequestedToolbarIndex { get; }
    }
}
