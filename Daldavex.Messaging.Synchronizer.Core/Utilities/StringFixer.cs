/*
 * Extension method that trims a string, then cuts it to a maximum length; null stays null.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    public static class StringFixer
    {
        public static string FixToLength(this string input, int maxLength)
        {
            if (input == null)
            {
                return null;
            }

            input = input.Trim();

            // The length is measured after trimming: "  abc  " with a maximum of 2 becomes "abc",
            // then "ab".
            if (input.Length > maxLength)
            {
                return input.Substring(0, maxLength);
            }

            return input;
        }
    }
}
