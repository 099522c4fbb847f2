namespace com.bratanix
{
    public static class iFunc
    {
        public static bool IsNullOrWhiteSpace(string s) => string.IsNullOrWhiteSpace(s);
    }
}
