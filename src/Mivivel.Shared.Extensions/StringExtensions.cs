namespace Mivivel.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null input also returns an empty string, never null.
        /// </summary>
        public static string UppercaseFirst(string s)
        {
            // Check for empty string.  
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            // Return char and concat substring.  
            return char.ToUpper(s[0]) + s.Substring(1);
        }
    }
}
