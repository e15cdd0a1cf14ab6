/*
 * Privilege tiers with implicit values: None is 0, Vendor 1, last 2.
 */
namespace RalveNia.Enums
{
    public enum ApplicationPrivilegeLevel
    {
        None,
        Vendor,
        JoeScan
    }
}
