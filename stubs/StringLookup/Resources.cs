// Stand-in for the program's hidden string table. The strings are not decoded here:
// every number gives an empty string.
namespace StringLookup
{
    public static class Resources
    {
        public static string WWITmHXTEk(int index) => string.Empty;
    }
}
