/*
 * Produces short validation codes with a colon-separated parameter where one applies; for example,
 * LongerThan(5) gives "longerThan:5".
 */
namespace Dralaza.Pos.Framework.Validation
{
    public static class ValidationMessage
    {
        public static string Required()
        {
            return "required";
        }

        public static string LongerThan(int length)
        {
            return $"longerThan:{length}";
        }
        public static string LessThan(int value)
        {
            return $"lessThan:{value}";
        }
    }
}
