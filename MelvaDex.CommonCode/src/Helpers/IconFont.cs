/*
 * Holds one-character string constants, each named for an action or symbol, so callers refer to a
 * character by name instead of writing the literal. No two constants share a character.
 */
namespace MelvaDex.CommonCode.Helpers
{
    public static class IconFont
    {
        /// <summary>
        /// The value is a single space, so trimming it would leave an empty string.
        /// </summary>
        public const string Space = " ";
        /// <summary>
        /// The escaped quote is one double-quote character, one character long like every other
        /// value here.
        /// </summary>
        public const string Backward = "\"";
        public const string Call = ",";
        public const string Convert = "-";
        public const string Currency = "$";
        public const string Delete = "/";
        public const string Forward = "'";
        public const string Hide_password = ":";
        public const string Info = "&";
        public const string Left = "(";
        public const string Refresh = "#";
        public const string Right = ")";
        public const string Settings = ".";
        public const string Share = "+";
        public const string Show_password = ";";
        public const string Star = "*";
        public const string Weather = "%";
        public const string Expand = "[";
    }
}
