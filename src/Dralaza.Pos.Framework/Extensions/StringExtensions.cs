/*
 * String helpers in which text that is only whitespace counts as empty.
 */
namespace Dralaza.Pos.Framework.Extensions;
public static class StringExtensions
{
    private static readonly Random Random = new Random();

    public static bool IsNullOrEmpty(this string value)
        => string.IsNullOrWhiteSpace(value);

    /// <summary>
    /// Null or whitespace-only text gives false; for example, "abcd" with length 3 gives true.
    /// </summary>
    public static bool IsLongerThan(this string value, int length)
        => value.IsNullOrEmpty() ? false : value?.Length > length;
}
