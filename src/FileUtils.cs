/*
 * Converts a config string to a value of the given type. Enums are matched by name, ignoring case.
 * Other types go through Convert with the invariant culture. Any failure returns null.
 */
using System;
using System.Globalization;

public class FileUtils
{
    /// <summary>
    /// 把文本转成指定类型的值，转换失败返回null
    /// </summary>
    public static object GetValue(string text, Type type)
    {
        try
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
