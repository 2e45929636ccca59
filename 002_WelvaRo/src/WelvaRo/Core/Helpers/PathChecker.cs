/*
 * Decides whether a string is an absolute file path with a file name and extension. It rejects
 * blank input, invalid path characters, a missing name or extension, and any input that
 * Path.GetFullPath would change. Relative input such as data.txt therefore returns false.
 */
namespace WelvaRo.Core.Helpers
{
    public static class PathChecker
    {
        public static bool IsFilePath(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            char[] invalidPathChars = Path.GetInvalidPathChars();
            if (input.IndexOfAny(invalidPathChars) >= 0)
                return false;

            try
            {
                string normalizedPath = Path.GetFullPath(input);
                if (string.IsNullOrEmpty(Path.GetFileName(input)))
                    return false;

                if (string.IsNullOrEmpty(Path.GetExtension(input)))
                    return false;

                // Trimmed and case-insensitive, so C:\Data\A.TXT matches its normalized form,
                // while C:\Data\..\A.txt fails because normalization removes the "..".
                return normalizedPath.Trim().Equals(input.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any exception thrown while resolving the path counts as "not a file path".
                return false;
            }
        }
    }
}
