/*
 * Guid checks where Guid.Empty counts as null, for both plain and nullable Guids.
 */
namespace Dralaza.Pos.Framework.Extensions;
public static class GuidExtensions
{   
    public static bool IsNullOrEmpty(this Guid value)
        => value == Guid.Empty;
    /// <summary>
    /// A null Guid? or one holding Guid.Empty both give true.
    /// </summary>
    public static bool IsNullOrEmpty(this Guid? value)
        => value == null || value == Guid.Empty;
    public static bool IsNotNull(this Guid value) => !IsNullOrEmpty(value);
    public static bool IsNotNull(this Guid? value) => !IsNullOrEmpty(value);
}
