/*
 * Wraps a scan head for grouping by head: DisplayName and Id come from Head.Id, and two helpers
 * are equal when their heads share an Id, even when they wrap different objects.
 */
using ScanSystemBuilder.Dto;

namespace ScanSystemBuilder
{
    public class GridGroupHelper
    {
        public ScanHeadDto Head { get; }
        public string DisplayName => $"{Head.Id}";
        public uint Id => Head.Id;

        public GridGroupHelper(ScanHeadDto head)
        {
            Head = head;
        }

        public override bool Equals(object? obj)
        {
            return obj is GridGroupHelper c && Head.Id.Equals(c.Head.Id);
        }
    }
}
