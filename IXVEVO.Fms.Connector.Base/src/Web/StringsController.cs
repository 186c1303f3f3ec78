namespace IXVEVO.Fms.Connector.Base.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http.Formatting;
    using System.Reflection;
    using System.Web.Http;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.WebUI;
    using Newtonsoft.Json;

    /// <summary>
    /// This controller hosts a special rest call which gives the Web UI a list of strings that are localized based 
    /// on the Accept-Language header of the Http Request
    /// </summary>
    [RoutePrefix("api/strings")]
    public class StringsController : BaseInternalController
    {
        /// <summary>
        /// Fms Tracer
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(StringsController));

        /// <summary>
        /// prefix (without path or extension) for all embedded resource files containing our strings.
        /// </summary>
        private const string filePrefix = "IXVEVO.Fms.Connector.WebUI";

        /// <summary>
        /// Initializes a new instance of the StringsController class.
        /// </summary>
        public StringsController()
        {
            // no work to do here
        }

        /// <summary>
        /// Return a key/value pair for strings from the app.strings file based on the Accepted
        /// languages from the current request.
        /// </summary>
        /// <returns>a list of strings which have been localized and are ready for consumption by the Web UI</returns>
        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        [Route("")]
        [AllowAnonymousAccess]
        public IDictionary<string, string> Get()
        {
            Dictionary<string, string> stringTable = new Dictionary<string, string>();

            // Without headers the response is an empty table, not the English strings.
            if (this.Request.Headers == null)
            {
                return stringTable;
            }

            // Read the first requested language only.  This doesn't consider perception of quality.
            var acceptLanguages = this.Request.Headers.AcceptLanguage.ToArray();
            // Only the first Accept-Language entry is used, whatever its quality, and with no
            // entry "en" is used. Quality is kept in the text: "zh-TW;q=0.9" misses the exact
            // "zh-TW" match and falls to base "zh", giving "zh-Hans".
            string bestMatch = GetBestLanguageMatch(acceptLanguages.Length > 0 ? acceptLanguages[0].ToString() : "en");

            // Get the strings table
            Assembly webUIAssembly = Assembly.GetAssembly(typeof(IXVEVO.Fms.Connector.WebUI.FileSystem));
            if (webUIAssembly == null)
            {
                return stringTable;
            }

            try
            {
                // First read in the "en" strings, which is the default language for us and read these in
                // as the base for lookups.
                String jsonString;
                // English is loaded first as the base. For example, the resource name is
                // "IXVEVO.Fms.Connector.WebUI.app.strings.en.json". If the resource is absent, the
                // null stream makes the StreamReader constructor throw ArgumentNullException,
                // which is not caught here.
                using (StreamReader reader = new StreamReader(webUIAssembly.GetManifestResourceStream(filePrefix + ".app.strings.en" + ".json")))
                {
                    jsonString = reader.ReadToEnd();
                }

                stringTable = JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonString);

                // Now read in the translated strings and use these as overrides in the stringTable.
                if (bestMatch != "en")
                {
                    // Every value GetBestLanguageMatch can return needs a matching embedded
                    // resource. For example, "zh-Hant" needs
                    // "IXVEVO.Fms.Connector.WebUI.app.strings.zh-Hant.json".
                    using (StreamReader reader = new StreamReader(webUIAssembly.GetManifestResourceStream(filePrefix + ".app.strings." + bestMatch + ".json")))
                    {
                        jsonString = reader.ReadToEnd();
                    }

                    Dictionary<String, String> translatedStrings = new Dictionary<String, String>(JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonString));

                    // The result is the union of both tables, with translated values replacing
                    // English ones and keys found only in the translation being added.
                    foreach (String key in translatedStrings.Keys)
                    {
                        if (stringTable.ContainsKey(key))
                        {
                            stringTable[key] = translatedStrings[key];
                        }
                        else
                        {
                            stringTable.Add(key, translatedStrings[key]);                           
                        }
                    }
                }
            }
            catch (OutOfMemoryException ex)
            {
                // Only OutOfMemoryException is caught. The table returned then holds whatever was
                // loaded before the failure. Parse errors and missing resources still propagate.
                Tracer.CriticalMsg("Out of memory exception encountered in StringsController: " + ex.Message);
                return stringTable;
            }

            return stringTable;
        }

        /// <summary>
        /// Come up with the best language match for the requested language.
        /// Any language based on set of supported languages which are returned by this service.  We
        /// don't support all requests
        /// Anything without a proper translation should return the english string.
        /// </summary>
        /// <param name="requestedLang">The language preferred for a translation.  Just need the base part of this string such as "en"</param>
        /// <returns>the best language available for our product</returns>
        private static String GetBestLanguageMatch(String requestedLang)
        {
            string ret = "en";
            string baseRequestedLang = "";

            // Input shorter than two characters leaves the base empty, so it reaches the default
            // branch and yields "en".
            if (requestedLang.Length >= 2)
            {
                baseRequestedLang = requestedLang.Substring(0, 2);
            }
           
            // The exact regional matches are case sensitive and are checked before the base. Any
            // other "zh" variant gets "zh-Hans".
            if (requestedLang == "zh-TW")
            {
                ret = "zh-Hant";
            }
            else
            if (requestedLang == "zh-CN")
            {
                ret = "zh-Hans";
            }
            else
            {
                // Matching is case sensitive. For example, "DE" falls to the default branch and
                // yields "en".
                switch(baseRequestedLang)
                {
                    case "de":
                    {
                        ret = "de"; break;
                    }
                    case "en":
                    {
                        ret = "en"; break;
                    }
                    case "es":
                    {
                        ret = "es"; break;
                    }
                    case "fr":
                    {
                        ret = "fr"; break;
                    }
                    case "it":
                    {
                        ret = "it"; break;
                    }
                    case "ja":
                    {
                        ret = "ja"; break;
                    }
                    case "ko":
                    {
                        ret = "ko"; break;
                    }
                    case "pt":
                    {
                        ret = "pt"; break;
                    }
                    case "ru":
                    {
                        ret = "ru"; break;
                    }
                    case "zh":
                    {
                        ret = "zh-Hans"; break;
                    }
                    default:
                    {
                        ret = "en";
                        // The full requested value is traced, including any region or quality
                        // suffix.
                        Tracer.ErrorMsg("Could not load translated strings for unsupported language code: " + requestedLang);
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
