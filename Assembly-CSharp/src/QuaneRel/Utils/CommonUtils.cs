/*
 * Fetches localized tutorial strings and turns written line-break markers into real newlines.
 */
namespace QuaneRel.Utils
{
    public static class CommonUtils
    {
        public static string GetTutorialTipTextByKey(string key)
        {
            // Tips come from the "Tutorial" section; a literal backslash-n in the text becomes a
            // newline.
            var result = global::Language.Get(key, "Tutorial");
            return result.Replace("\\n", "\n");
        }

        public static string GetTutorialEventTextByKey(string key)
        {
            // Event texts come from the "localization" section and may also mark breaks with the
            // token NEWLINE.
            var result = global::Language.Get(key, "localization");
            return result.Replace("\\n", "\n").Replace("NEWLINE", "\n");
        }
    }
}
