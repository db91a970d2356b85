// Stand-in for Resources.StringTable, the table in which the product hides its own strings from a
// reader. Nothing is decoded: each id gives back a token that names the id and nothing more, so an
// event name stays one name and a path separator stays one separator.
namespace Resources
{
    public static class StringTable
    {
        public static string GetString(int id)
        {
            return "<" + id + ">";
        }
    }
}
