/*
 * Returns an enum value's Description attribute text when its member declares one, otherwise the
 * value's ToString name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace ScanSystemBuilder
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum genericEnum)
        {
            var type = genericEnum.GetType();
            var memberInfo = type.GetMember(genericEnum.ToString());

            // Combined flag values or undefined numbers name no member, so they fall through to
            // ToString.
            if (memberInfo is { Length: > 0 })
            {
                var attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Any())
                {
                    return ((DescriptionAttribute)attributes.ElementAt(0)).Description;
                }
            }

            return genericEnum.ToString();
        }
    }
}
