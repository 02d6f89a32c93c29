/*
 * Adds IsAnyOf: true when the string equals an element of the given array.
 */
namespace CommonUtilsCore;

public static class Extentions
{
    public static bool IsAnyOf(this string str, string[] list)
    {
        return list.Contains(str);
    }
}
