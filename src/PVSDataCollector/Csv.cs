namespace PVSDataCollector
{
    /// <summary>
    /// Quoting for the fields of the CSV reports.
    /// </summary>
    static class Csv
    {
        /// <summary>
        /// A value holding a comma, a double quote or a line break is put in double quotes, with its
        /// double quotes doubled, so it stays one field. Example: Lab, "B" becomes "Lab, ""B""".
        /// Any other value is returned as it is, and null as an empty field.
        /// </summary>
        public static string Field(string value)
        {
            if (value == null || value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value ?? "";
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
