/*
 * Reads an enum value from its name, as the server sends it; a name the enum does not define
 * gives false.
 */
using System;

public static class EnumExtensions
{
    public static bool TryParse<TEnum>(string lName, out TEnum lValue) where TEnum : struct
    {
        if (!string.IsNullOrEmpty(lName) && Enum.IsDefined(typeof(TEnum), lName))
        {
            lValue = (TEnum)Enum.Parse(typeof(TEnum), lName);
            return true;
        }
        lValue = default(TEnum);
        return false;
    }
}
