namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;

    /// <summary>
    /// Parser for PJL firmware.
    /// </summary>
    internal static class PJLFirmwareParser
    {
        #region parsing methods

        /// <summary>
        /// Tries to parse the rfu image to grab pertinent PJL Header information.
        /// </summary>
        /// <param name="imageStream">The image file stream.</param>
        /// <param name="imageInfo">The resulting rfu firmware image info object.</param>
        /// <returns>Whether or not the rfu image was parsed succesfully.</returns>
        internal static bool TryParseImage(FileStream imageStream, out FirmwareImageInfo imageInfo)
        {
            // imageInfo stays null unless both a version and a date code are found, so the return
            // value mirrors it.
            imageInfo = null;

            // Only the file name, without its directory, goes into the image info. The size is the
            // file length in bytes, formatted with the current culture.
            string filename = Path.GetFileName(imageStream.Name);
            FileInfo fileInfo = new FileInfo(imageStream.Name);
            List<string> languages;
            string version;
            DateTime dateCode;
            string compatibility;

            if (ParseHeaderData(imageStream, out languages, out version, out dateCode, out compatibility))
            {
                imageInfo = new PJLFirmwareImageInfo(filename, version, dateCode, languages, fileInfo.Length.ToString(CultureInfo.CurrentCulture));
                imageInfo.Compatibility = compatibility;
            }

            return imageInfo != null;
        }

        /// <summary>
        /// Parses the header data.
        /// </summary>
        /// <param name="imageStream">The rfu image file stream.</param>
        /// <param name="languages">The languages contained in the image.</param>
        /// <param name="version">The firmware version.</param>
        /// <param name="dateCode">The date code.</param>
        /// <param name="compatibility">The compatibility.</param>
        /// <returns>Whether or not the header data was parsed succesfully.</returns>
        private static bool ParseHeaderData(Stream imageStream, out List<string> languages, out string version, out DateTime dateCode, out string compatibility)
        {
            // DateTime.MinValue marks a date code that has not been found yet. Both the first-wins
            // rule below and the final check rely on it.
            languages = new List<string>();
            version = string.Empty;
            dateCode = DateTime.MinValue;
            compatibility = string.Empty;

            if (imageStream != null)
            {
                // The reader is not disposed, because that would also close the FileStream owned
                // by the caller's using block.
                StreamReader sr = new StreamReader(imageStream);
                // Seeking to the start makes parsing independent of the stream's current position.
                sr.BaseStream.Seek(0, SeekOrigin.Begin);

                string line = sr.ReadLine();
                // Only the leading run of lines containing @PJL is read. The first line without it
                // ends the header, and so does the end of the stream, where ReadLine returns null.
                while (IsPJLComment(line))
                {
                    int pos;
                    // The first date code and the first version found are kept, and later ones are
                    // ignored. Languages accumulate, and the last compatibility line wins.
                    if (IsDateCodeComment(line, out pos) && dateCode == DateTime.MinValue)
                    {
                        ParseDateCode(line, pos, out dateCode);
                    }
                    else if (IsLanguageComment(line, out pos))
                    {
                        AddLanguages(languages, ParseLanguage(line, pos));
                    }
                    else if (IsVersionComment(line, out pos) && string.IsNullOrEmpty(version))
                    {
                        ParseVersion(line, pos, out version);
                    }
                    else if (IsCompatibilityComment(line, out pos))
                    {
                        ParseCompatibility(line, pos, out compatibility);
                    }

                    line = sr.ReadLine();
                }
            }

            return HasAllRequiredHeaderData(version, dateCode);
        }

        /// <summary>
        /// Returns whether or not the given line is a PJL line (i.e. contains "@PJL").
        /// </summary>
        /// <param name="line">The string containing the line.</param>
        /// <returns>
        /// Whether or not the given line is a PJL line.
        /// </returns>
        private static bool IsPJLComment(string line)
        {
            // Matching is case-insensitive and can occur anywhere in the line, so text before @PJL
            // on the same line is allowed.
            return line != null && line.IndexOf("@PJL", StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns whether or not the given comment line contains date code information.
        /// </summary>
        /// <param name="line">The line containing the comment.</param>
        /// <param name="pos">The position in the comment line where date code information begins.</param>
        /// <returns>
        /// Whether or not the comment contains date code information.
        /// </returns>
        private static bool IsDateCodeComment(string line, out int pos)
        {
            pos = line.IndexOf("@PJL COMMENT DATECODE", StringComparison.CurrentCultureIgnoreCase);
            return pos >= 0;
        }

        /// <summary>
        /// Returns whether or not the given comment line contains language information.
        /// </summary>
        /// <param name="line">The line containing the comment.</param>
        /// <param name="pos">The position in the comment line where language information begins.</param>
        /// <returns>
        /// Whether or not the comment contains language information.
        /// </returns>
        private static bool IsLanguageComment(string line, out int pos)
        {
            pos = line.IndexOf("@PJL COMMENT LANGUAGEGROUP", StringComparison.CurrentCultureIgnoreCase);
            return pos >= 0;
        }

        /// <summary>
        /// Returns whether or not the given comment line contains version information.
        /// </summary>
        /// <param name="line">The line containing the comment.</param>
        /// <param name="pos">The position in the comment line where version information begins.</param>
        /// <returns>Whether or not the comment contains version information.</returns>
        private static bool IsVersionComment(string line, out int pos)
        {
            pos = line.IndexOf("@PJL COMMENT VERSION", StringComparison.CurrentCultureIgnoreCase);
            return pos >= 0;
        }

        /// <summary>
        /// Returns whether or not the given comment line contains a compatibility threshold statement.
        /// </summary>
        /// <param name="line">The line containing the comment.</param>
        /// <param name="pos">The position in the comment line where compatibility informaiton begins.</param>
        /// <returns>
        /// Whether or not the given comment line contains a compatibility threshold statement.
        /// </returns>
        private static bool IsCompatibilityComment(string line, out int pos)
        {
            // Both spellings of the keyword are accepted, and the COMPATABILITY form is checked
            // first.
            pos = line.IndexOf("@PJL COMMENT COMPATABILITY_THRESHOLD", StringComparison.CurrentCultureIgnoreCase);
            if (pos == -1)
            {
                pos = line.IndexOf("@PJL COMMENT COMPATIBILITY_THRESHOLD", StringComparison.CurrentCultureIgnoreCase);
            }

            return pos >= 0;
        }

        /// <summary>
        /// Extracts a language from the given line.
        /// </summary>
        /// <param name="line">The line to parse.</param>
        /// <param name="startPos">The start pos.</param>
        /// <returns>
        /// The language parsed from the given line.
        /// </returns>
        private static string ParseLanguage(string line, int startPos)
        {
            string language = string.Empty;

            // The value is everything after the first '=' that follows the keyword, trimmed. With
            // no '=', the result is empty. For example, "@PJL COMMENT LANGUAGEGROUP = PCL,PS"
            // gives "PCL,PS".
            int pos = line.IndexOf("=", startPos);
            if (pos >= 0)
            {
                language = line.Substring(pos + 1).Trim();
            }

            return language;
        }

        /// <summary>
        /// Adds the given language to the given language list.
        /// </summary>
        /// <param name="languages">The list containing created imaging languages.</param>
        /// <param name="language">The language to add.</param>
        private static void AddLanguages(List<string> languages, string language)
        {
            // The value is trimmed and then split on commas, so "PCL,PS" adds "PCL" and "PS". An
            // identical unsplit value already in the list is skipped.
            if (languages != null && !string.IsNullOrEmpty(language) && !languages.Contains(language))
            {
                languages.AddRange(language.Trim().Split(','));
            }
        }

        /// <summary>
        /// Parses and sets the version number from the given line.
        /// </summary>
        /// <param name="line">The line to parse.</param>
        /// <param name="startPos">The position of the comment line where version information begins.</param>
        /// <param name="version">The resulting version.</param>
        private static void ParseVersion(string line, int startPos, out string version)
        {
            version = string.Empty;

            // This follows the same '=' rule as languages. With no '=', version stays empty.
            int pos = line.IndexOf("=", startPos);
            if (pos >= 0)
            {
                version = line.Substring(pos + 1).Trim();
            }
        }

        /// <summary>
        /// Parses and sets the date code from the given line.
        /// </summary>
        /// <param name="line">The line to parse.</param>
        /// <param name="startPos">The position of the line where date code information begins.</param>
        /// <param name="dateCode">The resulting date code.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a null argument is passed
        /// </exception>
        private static void ParseDateCode(string line, int startPos, out DateTime dateCode)
        {
            dateCode = DateTime.MinValue;

            int pos = line.IndexOf("=", startPos);
            if (pos >= 0)
            {
                string str = line.Substring(pos + 1).Trim();
                try
                {
                    // The exact form is eight digits, year then month then day, parsed with a
                    // fixed en-US culture. Anything else goes to a free-form parse.
                    dateCode = DateTime.ParseExact(str, "yyyyMMdd", new CultureInfo("en-US", false));
                }
                catch (FormatException)
                {
                    dateCode = TryFreeFormParse(dateCode, str);
                }
            }
        }

        /// <summary>
        /// Tries to freeform parse a string into a date time
        /// </summary>
        /// <param name="dateCode">The current date code</param>
        /// <param name="dateStr">The full date string</param>
        /// <returns>A date time or the current date code</returns>
        private static DateTime TryFreeFormParse(DateTime dateCode, string dateStr)
        {
            try
            {
                // TryParse uses the current culture and sets dateCode to DateTime.MinValue when it
                // fails, so an unreadable date counts as missing.
                DateTime.TryParse(dateStr, out dateCode);
            }
            catch (ArgumentException) { }
            catch (NotSupportedException) { }

            return dateCode;
        }

        /// <summary>
        /// Parses the compatibility threshold from the given comment line.
        /// </summary>
        /// <param name="line">The line to parse.</param>
        /// <param name="startPos">The position in the given line where the compatibility threshold metric begins.</param>
        /// <param name="compatibility">The resulting compatibility metric.</param>
        private static void ParseCompatibility(string line, int startPos, out string compatibility)
        {
            compatibility = string.Empty;

            int pos = line.IndexOf("=", startPos);
            if (pos >= 0)
            {
                compatibility = line.Substring(pos + 1).Trim();
            }
        }

        /// <summary>
        /// Returns whether or not all of the required firmware image header data has been parsed.
        /// </summary>
        /// <param name="version">The firmware version.</param>
        /// <param name="dateCode">The firmware date code.</param>
        /// <returns>
        /// Whether or not all of the required firmware image header data has been parsed.
        /// </returns>
        private static bool HasAllRequiredHeaderData(string version, DateTime dateCode)
        {
            return HasVersion(version) && HasDateCode(dateCode);
        }

        /// <summary>
        /// Returns whether or not a firmware image version has been parsed yet.
        /// </summary>
        /// <param name="version">The firmware version.</param>
        /// <returns>
        /// Whether or not a firmware image version has been parsed yet.
        /// </returns>
        private static bool HasVersion(string version)
        {
            return version != null;
        }

        /// <summary>
        /// Returns whether or not a firmware image date code has been parsed yet.
        /// </summary>
        /// <param name="dateCode">The firmware date code.</param>
        /// <returns>
        /// Whether or not a firmware image date code has been parsed yet.
        /// </returns>
        private static bool HasDateCode(DateTime dateCode)
        {
            // DateTime.MinValue is the not-found marker, so a header date that parses to MinValue
            // is treated as missing.
            return dateCode != DateTime.MinValue;
        }
        #endregion
    }
}
