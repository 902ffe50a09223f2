/*
 * Enum helpers that map enum members to the text in their DescriptionAttribute and back.
 * ToDeclarationType reuses GetDescription to find a PR3DeclarationType member by that text.
 */
using System;
using System.ComponentModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    public static class EnumEx
    {
        public static string GetDescription(this Enum element)
        {
            Type type = element.GetType();
            // A value with no single named member (for example a combination of flags) finds no
            // member, so its ToString text is returned.
            var memInfo = type.GetMember(element.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute),false);
                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }
            return element.ToString();
        }

        public static PR3DeclarationType? ToDeclarationType(this string str)
        {
            foreach (Enum value in Enum.GetValues(typeof(PR3DeclarationType)))
            {
                // The match ignores case using invariant rules, and members without a description
                // match on their name; the first match wins, and no match returns null.
                if (String.Equals(value.GetDescription(), str, StringComparison.InvariantCultureIgnoreCase))
                    return (PR3DeclarationType)value;
            }
            return null;
        }
    }
}
