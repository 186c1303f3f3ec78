/*
 * Reads and writes device settings through the device's own web pages. Reads fetch a page over
 * HTTP or HTTPS, parse it into an HTML document and pull a field's value out of it. Writes are not
 * sent at once: SetSettingValue checks the value and stages the setting in a per-host client
 * cache. WriteBackCache later commits the staged settings by writing each value into the fetched
 * page, then posting the form that holds it as URL-encoded or multipart data. Fetched pages are
 * kept in a device cache that is cleared after posting. A session cookie taken from the first
 * response is sent again on later requests.
 */
using EapNetworkLib.Html;
using EapNetworkLib.Html.HtmlAgilityPackAdaptor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace EapNetworkLib
{
    /// <summary>
    /// One instance keeps both caches and the cookie. Settings staged with SetSettingValue can only
    /// be committed by WriteBackCache on the same instance.
    /// </summary>
    public class WebManager
        : Manager
    {
        /// <summary>
        /// Fetched responses, keyed first by host address and then by GetDeviceCacheKey. Pages
        /// fetched with different credentials are therefore stored separately. ClearCache,
        /// WriteBackCache and every form post in PostSettings empty it.
        /// </summary>
        private Cache2<string, string, WebHttpResponse> deviceCache;

        /// <summary>
        /// Staged settings waiting for write-back, keyed by host address and setting Id.
        /// GetSettingValue returns a staged value here before it asks the device.
        /// </summary>
        private Cache2<string, string, WebSetting> clientCache;

        /// <summary>
        /// Turns response bodies into IHtmlDocument objects, both for GET responses (through
        /// WebHttpResponse) and for POST responses.
        /// </summary>
        private IHtmlDocumentBuilder itsHtmlDocumentBuilder;

        /// <summary>
        /// The default builder is the HtmlAgilityPack adaptor.
        /// </summary>
        public WebManager()
            : this(new AgilityHtmlDocumentBuilder())
        { }

        /// <summary>
        /// Starts empty so that the first response carrying Set-Cookie fills it. GET and
        /// URL-encoded POST store a cookie only while this is null or empty. The multipart POST
        /// overwrites it on every response, and sets it to null when the header is absent.
        /// </summary>
        private string cookieValue = string.Empty;

        public WebManager(IHtmlDocumentBuilder htmlDocumentBuilder)
        {
            this.deviceCache = new Cache2<string, string, WebHttpResponse>();
            this.clientCache = new Cache2<string, string, WebSetting>();
            this.itsHtmlDocumentBuilder = htmlDocumentBuilder;
        }

        public string CookieValue {
            get
            {
                return this.cookieValue;
            }
            set
            {
                this.cookieValue = value;
            }
        }

        public CookieContainer Container { get; set; }

        /// <summary>
        /// This method enables enhanced support for non-standard HTTP headers
        /// (such as the UPnP headers used on Xerox printers).  Without this method
        /// certain headers cannot be parsed and a WebException will be thrown.
        /// </summary>
        ///
        /// <returns>Returns true if the method succeeds, false if it fails</returns>
        public static bool SetAllowUnsafeHeaderParsing()
        {
            // Reaches the internal network settings of System.Net through reflection. It loads the
            // assembly that defines SettingsSection, finds the internal SettingsSectionInternal
            // type, reads its static non-public Section property, and sets the private instance
            // field useUnsafeHeaderParsing on the result. If any step finds nothing, the method
            // returns false instead of throwing.
            Assembly netAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (netAssembly != null)
            {
                Type settingsSectionType = netAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    // The property is static, so there is no target object, and an empty argument
                    // array is passed.
                    object settingsSection = settingsSectionType.InvokeMember("Section", BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { }, CultureInfo.InvariantCulture);
                    if (settingsSection != null)
                    {
                        FieldInfo useUnsafeHeaderParsingField = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (useUnsafeHeaderParsingField != null)
                        {
                            // Section is a single static object, so this change applies to every
                            // later request in the process, not only to this manager.
                            useUnsafeHeaderParsingField.SetValue(settingsSection, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private string GetHttpGetUrl(DeviceAddress device, WebSetting setting)
        {
            var hostAddress = device.HostAddress;
            if (device.AddressFamily == AddressFamily.InterNetworkV6)
            {
                hostAddress = String.Format("[{0}]", hostAddress);
            }
            return String.Format("{0}://{1}:{2}{3}", setting.Scheme, hostAddress, setting.Port, setting.Url);
        }

        private string GetHttpPostUrl(string url, string action)
        {
            var result = url;
            if (!String.IsNullOrEmpty(action))
            {
                if (action[0] == '/')
                {
                    var uri = new Uri(url);
                    // Uri.LocalPath gives the path part. Everything from where that text first
                    // appears is cut away, leaving scheme, host and port for the absolute action
                    // to follow.
                    result = String.Format("{0}{1}", result.Remove(result.IndexOf(uri.LocalPath, StringComparison.Ordinal)), action);
                }
                else
                {
                    result = String.Format("{0}/{1}", result.Remove(result.LastIndexOf('/')), action);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks a value before it is staged. It uses the cached page, so it may fill the device
        /// cache. Only select elements are checked: the value must equal, ordinally and
        /// case-sensitively, the value attribute of one of the options. Fields of any other kind
        /// pass without a check.
        /// </summary>
        private void VerifySet(DeviceAddress device, WebSetting setting)
        {
            bool cached;
            // A null response and a response without an HTML document both end the check quietly.
            var document = this.Get(device, setting, out cached)?.HtmlDocument;
            if (document is null)
            {
                return;
            }
            var element = document.GetElementById(setting.Field);
            if (element is null)
            {
                // The error names both the missing field id and the page URL, which helps when a
                // device's page layout differs.
                ThrowExceptionMessageWithLogging(new WebSettingException(String.Format("Element with id {0} not found at {1}", setting.Field, GetHttpGetUrl(device, setting))));
            }
            if (!element.TagName.Equals("select", System.StringComparison.OrdinalIgnoreCase))
            {
                /*
                 * It's not a select element, so we can't validate the settings value against it.
                 */
                return;
            }
            var select = element.AsSelectElement;
            if (select.Options is null)
            {
                ThrowExceptionMessageWithLogging(new WebSettingIllegalOptionValueException(String.Format("Option value ({0}) is not valid for field {1}", setting.Value, select.Name)));
            }
            string value = null;
            // The loop stops at the first matching option. An option with no value attribute
            // yields null and never matches.
            foreach (var option in select.Options)
            {
                value = (string)option.GetAttribute("value");
                if (String.Equals(value, setting.Value))
                {
                    Log.DebugFormat("Web.VerifySet: Found option {0} in select element option list for {1}", value, select.Name);
                    return;
                }
            }
            Log.ErrorFormat("Web.VerifySet: Option value ({0}) is not valid for field {1}", setting.Value, select.Name);
            // When no option matches, the error is both logged and passed to the exception helper.
            ThrowExceptionWithLogging(new WebSettingIllegalOptionValueException(String.Format("Option value ({0}) is not valid for field {1}", setting.Value, select.Name)));
        }

        /// <summary>
        /// Joins the page Url, admin user name and admin password with dots. For example, Url
        /// "/net.htm", user "admin" and password "pw" give "/net.htm.admin.pw".
        /// </summary>
        public string GetDeviceCacheKey(WebSetting setting)
        {
            return String.Format("{0}.{1}.{2}", setting.Url, setting.DeviceCredentials.AdminUserName, setting.DeviceCredentials.AdminPassword);
        }

        /// <summary>
        /// Always goes to the device, never the cache. A response without a parsed HTML document is
        /// passed to ThrowExceptionMessageWithLogging with the URL. The inner Get returns null
        /// after a handled WebException, and that case takes the same path.
        /// </summary>
        public WebHttpResponse Get(DeviceAddress device, WebSetting setting)
        {
            var url = GetHttpGetUrl(device, setting);
            var htmlDocument = Get(device, url, setting.DeviceCredentials, setting.GetDelay, setting.KeepAlive, setting.Cookie);
            if (htmlDocument?.HtmlDocument is null)
            {
                ThrowExceptionMessageWithLogging(new WebSettingException(String.Format("Failed to get valid document from {0}", url)));
            }
            Log.DebugFormat("Web.Get: Retreived document from {0} (device)", url);
            return htmlDocument;
        }

        /// <summary>
        /// Cache-aware variant. `cached` is true when the response came from deviceCache. On a
        /// miss, the page is fetched and stored under the host and the credential-qualified key.
        /// </summary>
        public WebHttpResponse Get(DeviceAddress device, WebSetting setting, out bool cached)
        {
            cached = true;
            var response = deviceCache.Find(device.HostAddress, GetDeviceCacheKey(setting));
            if (response is null)
            {
                response = Get(device, setting);
                deviceCache.Add(device.HostAddress, GetDeviceCacheKey(setting), response);
                cached = false;
            }
            return response;
        }

        /// <summary>
        /// Running a chain does more than read a page: PostSetting posts each group of the chain.
        /// The result is either an IHtmlDocument or, for binary responses, the raw byte array, so
        /// callers must handle both.
        /// </summary>
        public object Get(DeviceAddress device, WebSettingChain setting)
        {
            var url = GetHttpGetUrl(device, setting);
            var htmlDocument = PostSetting(device, setting);
            if (htmlDocument is null)
            {
                ThrowExceptionMessageWithLogging(new WebSettingException(String.Format("Failed to get valid document from {0}", url)));
            }
            return htmlDocument;
        }

        /// <summary>
        /// The main GET. It makes a client with the admin credentials, enables lenient header
        /// parsing, and sleeps through Manager.SleepHalftime. It then picks the cookie, downloads
        /// the body with the setting's TLS certificate requirement, and keeps any new cookie.
        /// Finally it wraps the body in a WebHttpResponse. A WebException goes to
        /// WebExceptionHandler.Handle; if that returns, the method returns null.
        /// </summary>
        public WebHttpResponse Get(DeviceAddress device, string url, NetLibDeviceCredentials credentials, int delay, bool keepAlive, object cookie = null)
        {
            var hostAddress = device.HostAddress;
            var commandStart = String.Format("Web.Get({0},{1},{2})", hostAddress, url, delay);
            Log.Debug(commandStart);

            var webClient = new EapWebClient(new NetworkCredential(credentials.AdminUserName, credentials.AdminPassword));
            WebHttpResponse webResponse = null;
            // The start time is set here for definite assignment. It is set again just before the
            // request, so the handler's timing leaves out the delay.
            var commandStartTime = DateTime.Now;

            try
            {
                webClient.KeepAlive = keepAlive;
                // A failure here is only logged. The request still goes out, and it may then fail
                // on non-standard headers.
                if (!SetAllowUnsafeHeaderParsing())
                {
                    Log.Error("Web.Get: Failed to enable unsafe header parsing");
                }
                Manager.SleepHalftime(delay);
                Log.DebugFormat("Web.Get: Send HTTP GET request ({0})", url);
                commandStartTime = DateTime.Now;
                // An explicit cookie argument wins over the stored CookieValue. For example, with
                // CookieValue "sid=1" and cookie null, "sid=1" is sent. With a cookie object, its
                // ToString() is sent instead. With neither, no Cookie header is sent.
                if (!String.IsNullOrEmpty(this.CookieValue) && cookie is null)
                {
                    webClient.Headers.Add("Cookie", CookieValue);
                }
                else if (!(cookie is null))
                {
                    webClient.Headers.Add("Cookie", cookie.ToString());
                }
                var body = webClient.DownloadData(url, credentials.RequireValidTLSCertificate);
                var contentType = webClient.ResponseHeaders.Get("Content-Type");
                Log.DebugFormat("Web.Get: Received HTTP GET response from ({0})", url);
                // Only the first session cookie is stored; later Set-Cookie headers on GET do not
                // replace it.
                if (String.IsNullOrEmpty(CookieValue))
                {
                    CookieValue = webClient.ResponseHeaders.Get("Set-Cookie");
                }


                // The body is always decoded as UTF-8, whatever charset the Content-Type names.
                // The Content-Type is passed on so the response can tell HTML from other content.
                webResponse = new WebHttpResponse(Encoding.UTF8.GetString(body), contentType, itsHtmlDocumentBuilder);
                Log.DebugFormat("Web.Get: Returning document from {0} to caller", url);
            }
            catch (WebException ex)
            {
                WebExceptionHandler.Handle(device, this, commandStart, commandStartTime, ex);
            }
            finally
            {
                // Runs on success and on a handled error alike: the client is disposed and the
                // second delay still happens.
                webClient.Dispose();
                Manager.SleepHalftime(delay);
            }

            return webResponse;
        }

        /// <summary>
        /// Posts URL-encoded form data. The response comes back as raw bytes when its Content-Type
        /// contains "binary", as a parsed HTML document otherwise, and as null after a handled
        /// WebException. Unlike Get, this method adds no delays; its callers sleep after posting.
        /// </summary>
        private object Set(DeviceAddress device, WebSetting setting, string url, string formData, bool keepAlive)
        {
            var cmdString = String.Format("Web.Set({0},{1})", url, setting.ObfuscateFormData(formData));
            Log.Debug(cmdString);
            IHtmlDocument htmlDocument = null;
            var webClient = new EapWebClient(new NetworkCredential(setting.DeviceCredentials.AdminUserName, setting.DeviceCredentials.AdminPassword));
            var commandStartTime = DateTime.Now;
            try
            {
                webClient.KeepAlive = keepAlive;
                webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                Log.DebugFormat("Web.Set: Sending HTTP POST request ({0})", url);
                commandStartTime = DateTime.Now;
                // Same cookie rule as Get, except that the explicit cookie comes from
                // setting.Cookie.
                var cookieVal = setting.Cookie;
                if (!string.IsNullOrEmpty(this.CookieValue) && cookieVal is null)
                {
                    webClient.Headers.Add("Cookie", CookieValue);
                }
                else if (!(cookieVal is null))
                {
                    webClient.Headers.Add("Cookie", cookieVal.ToString());
                }

                // ASCII is enough because PostUrlEncoded builds the data with
                // HttpUtility.UrlEncode, which percent-encodes every non-ASCII byte.
                var body = webClient.UploadData(url, Encoding.ASCII.GetBytes(formData), setting.DeviceCredentials.RequireValidTLSCertificate);
                var contentType = webClient.ResponseHeaders.Get("Content-Type");
                if (String.IsNullOrEmpty(CookieValue))
                {
                    CookieValue = webClient.ResponseHeaders.Get("Set-Cookie");
                }

                // A case-sensitive substring test: for example, "application/binary" returns the
                // body bytes unparsed.
                if (contentType != null && contentType.Contains("binary"))
                {
                    return body;
                }
                htmlDocument = itsHtmlDocumentBuilder.GetHtmlDocument(body);
                Log.DebugFormat("Web.Set: Returning response from {0} to caller", url);
            }
            catch (WebException ex)
            {
                WebExceptionHandler.Handle(device, this, cmdString, commandStartTime, ex);
            }
            finally
            {
                webClient.Dispose();
            }

            return htmlDocument;
        }

        /// <summary>
        /// Posts a prepared multipart body. The boundary must match the one written into formData,
        /// because the Content-Type header announces it. This path replaces CookieValue on every
        /// response, unlike the other requests.
        /// </summary>
        private object Set(DeviceAddress device, string url, NetLibDeviceCredentials credentials, byte[] formData, string boundary, bool keepAlive, object cookie = null)
        {
            // formData is a byte array here, so the log shows its type name rather than its
            // contents.
            var cmdString = String.Format("Web.Set({0},{1})", url, formData);
            Log.Debug(cmdString);
            IHtmlDocument htmlDocument = null;

            // The using block disposes the client on every exit, including the early returns for
            // binary bodies and the continuation path.
            using (var webClient = new EapWebClient(new NetworkCredential(credentials.AdminUserName, credentials.AdminPassword)))
            {
                var commandStartTime = DateTime.Now;
                try
                {
                    webClient.KeepAlive = keepAlive;
                    webClient.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
                    webClient.Headers.Add("Cache-Control", "no-cache");
                    Log.DebugFormat("Web.Set: Sending HTTP POST request ({0})", url);
                    commandStartTime = DateTime.Now;
                    if (!string.IsNullOrEmpty(this.CookieValue) && cookie is null)
                    {
                        webClient.Headers.Add("Cookie", CookieValue);
                    }
                    else if (!(cookie is null))
                    {
                        webClient.Headers.Add("Cookie", cookie.ToString());
                    }

                    var body = webClient.UploadData(url, formData, credentials.RequireValidTLSCertificate);
                    var contentType = webClient.ResponseHeaders.Get("Content-Type");
                    CookieValue = webClient.ResponseHeaders.Get("Set-Cookie");
                    if (contentType != null && contentType.Contains("binary"))
                    {
                        return body;
                    }
                    htmlDocument = itsHtmlDocumentBuilder.GetHtmlDocument(body);
                    Log.DebugFormat("Web.Set: Returning response from {0} to caller", url);
                }
                catch (WebException ex)
                {
                    // When the connection is aborted while a certificate is uploaded to the path
                    // tested here, the result page is fetched separately instead of handling the
                    // error. The match depends on the exception message text.
                    if (ex.Message.Contains("aborted") && url.Contains("/hp/device/CertificateCA.pem"))
                    {
                        return ContinueResponseTps(url, credentials);
                    }
                    WebExceptionHandler.Handle(device, this, cmdString, commandStartTime, ex);
                }
            }

            return htmlDocument;
        }

        private IHtmlDocument ContinueResponseTps(string urlString, NetLibDeviceCredentials credentials)
        {
            var tempUri = new Uri(urlString);
            var finalUrl = tempUri.GetLeftPart(UriPartial.Authority);
            IHtmlDocument htmlDocument = null;

            // This request sends no cookie, adds no delay and catches no WebException, so a
            // failure here reaches the caller of Set directly.
            using (var client = new EapWebClient(new NetworkCredential(credentials.AdminUserName, credentials.AdminPassword)))
            {
                // The query string contains the literal text "&amp;", so it is sent exactly as
                // written here.
                var body = client.DownloadData(finalUrl + @"/set_config_networkCAResult.html?tab=Networking&amp;menu=NetCerts", credentials.RequireValidTLSCertificate);
                htmlDocument = itsHtmlDocumentBuilder.GetHtmlDocument(body);
            }

            return htmlDocument;
        }

        /// <summary>
        /// This method handles the case where the caller doesn't know if
        /// only one setting needs writing, or several.
        /// </summary>
        private object Post(DeviceAddress device, List<WebSetting> settings, IHtmlFormElement form)
        {
            // Both checks must pass before any setting in the list is read.
            Validate(settings, new EapNetworkException("Settings are null"));
            Validate(settings.First(), new EapNetworkException("Settings list is empty"));

            //
            // settings isn't null, and has at least 1 item.
            //
            var mpSettings = settings.Find(setting => setting.IsMultiPart);
            if (mpSettings is null)
            {
                return PostUrlEncoded(device, settings, form, settings.First().KeepAlive);
            }
            else
            {
                return PostMultiPart(device, settings, form);
            }
        }

        /// <summary>
        /// Turns the form's current element values into name=value pairs joined by '&amp;', in
        /// element order, and posts them. The values are read after UpdateDocument has already
        /// written the new settings into the document. The page URL and the submit button name both
        /// come from the first setting only.
        /// </summary>
        private object PostUrlEncoded(DeviceAddress device, List<WebSetting> settings, IHtmlFormElement form, bool keepAlive)
        {
            var submitFieldProcessed = false;
            Validate(settings, new EapNetworkException("Settings list is null"));
            var setting = settings.First();
            Validate(settings, new EapNetworkException("Settings list is empty"));
            var submitName = setting.Submit;
            var url = GetHttpGetUrl(device, setting);
            Log.DebugFormat("Attempting to compose POST for URL {0}", url);

            string formValues = null;

            foreach (var element in form.Elements)
            {
                // The name attribute is used, falling back to id. Elements with neither are left
                // out, and so are elements named "help" in any letter case.
                var name = (string)element.GetAttribute("name") ?? (string)element.GetAttribute("id");
                if ((name is null) || (name.ToLower() == "help"))
                {
                    continue;
                }
                var type = (string)element.GetAttribute("type");

                // Elements without a type attribute are left out of the post.
                if (type is null)
                {
                    continue;
                }
                var elementValue = (string)element.GetAttribute("value");
                switch (type)
                {
                    case "reset":
                        continue;
                    case "checkbox":
                        if (!element.AsHtmlInputElement.Checked)
                        {
                            continue;
                        }
                        break;
                    case "radio":
                        if (!element.AsHtmlInputElement.Checked)
                        {
                            continue;
                        }
                        break;

                    //
                    // The 'submit' type can appear on many forms,
                    // but we only want to submit the one needed
                    // for this request.  Multiple 'submit' types
                    // on the same form are invalid for PUT requests,
                    // so we don't add them here.  We already have the
                    // name of the one we want to submit passed in.
                    //
                    case "submit":
                        // Only one submit button is sent: the first one whose name matches
                        // setting.Submit, using a case-sensitive compare. When Submit is null, the
                        // first submit button on the form is sent. Every later submit button is
                        // skipped.
                        if (submitFieldProcessed || (submitName != null && String.Compare(name, submitName) != 0))
                        {
                            continue;
                        }
                        submitFieldProcessed = true;
                        break;
                }
                // A null value attribute encodes to nothing, giving "name=". For example, a text
                // "host" = "p1", an unchecked checkbox "dhcp" and a submit "apply" with value
                // "Apply" give "host=p1&apply=Apply".
                formValues = formValues is null ? String.Format("{0}={1}", HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(elementValue))
                    : String.Format("{0}&{1}={2}", formValues, HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(elementValue));
            }

            var postUrl = GetHttpPostUrl(url, form.Action);
            Log.DebugFormat("Web.Post: Posting form data for form {0} to URL {1}", form.Name, postUrl);
            Log.DebugFormat("    Form data: {0}", formValues);

            return Set(device, setting, postUrl, formValues, keepAlive);
        }

        /// <summary>
        /// Builds a multipart/form-data body from the form, using the same element filtering as the
        /// URL-encoded path, except that "help" elements are kept. File inputs take their bytes
        /// from the setting whose Field equals the input name; everything else sends its value
        /// attribute. The body is then posted to the form action resolved against the first
        /// setting's page.
        /// </summary>
        private object PostMultiPart(DeviceAddress device, List<WebSetting> settings, IHtmlFormElement form)
        {
            var submitFieldProcessed = false;
            var type = String.Empty;
            var name = String.Empty;
            var value = String.Empty;
            byte[] requestBody = null;

            var setting = settings.First();
            var submitName = setting.Submit;
            // The "N" format writes the GUID as 32 hex digits with no hyphens, so the boundary is
            // nine dashes and 32 hex characters.
            var boundary = String.Format("---------{0:N}", Guid.NewGuid());
            var requestStream = new MemoryStream();

            using (requestStream)
            {
                // Both writers share the one MemoryStream. The text writer must be flushed before
                // raw bytes are written, otherwise its buffered text would land after the bytes.
                // new StreamWriter(Stream) writes UTF-8 without a byte-order mark.
                var requestStreamWriter = new StreamWriter(requestStream);
                var requestBodyWriter = new BinaryWriter(requestStream);

                foreach (var element in form.Elements)
                {
                    name = (string)element.GetAttribute("name") ?? (string)element.GetAttribute("id");
                    if (name is null)
                    {
                        continue;
                    }
                    type = (string)element.GetAttribute("type");
                    if (type is null)
                    {
                        continue;
                    }
                    value = (string)element.GetAttribute("value");

                    switch (type)
                    {
                        case "reset":
                            continue;
                        case "checkbox":
                            if (!element.AsHtmlInputElement.Checked)
                            {
                                continue;
                            }
                            break;
                        case "radio":
                            if (!element.AsHtmlInputElement.Checked)
                            {
                                continue;
                            }
                            break;

                        //
                        // The 'submit' type can appear on many forms,
                        // but we only want to submit the one needed
                        // for this request.  Multiple 'submit' types
                        // on the same form are invalid for PUT requests,
                        // so we don't add them here.  We already have the
                        // name of the one we want to submit passed in.
                        //
                        case "submit":
                            if (submitFieldProcessed || (submitName != null && String.Compare(name, submitName) != 0))
                            {
                                continue;
                            }
                            submitFieldProcessed = true;
                            break;
                    }
                    if (type == "file")
                    {
                        // The setting matched to a file input must be a WebSettingStream, since
                        // the cast requires it. The part's filename is always "file.pfx".
                        var fileSetting = (WebSettingStream)settings.Find(entry => String.Equals(entry.Field, name));
                        requestStreamWriter.WriteLine("--{0}", boundary);
                        requestStreamWriter.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", name, "file.pfx");
                        requestStreamWriter.WriteLine("Content-Type: {0}", fileSetting.ContentType);
                        requestStreamWriter.WriteLine();
                        requestStreamWriter.Flush();
                        requestBodyWriter.Write(fileSetting.Content);
                        requestBodyWriter.Flush();
                        // This line break stays in the writer's buffer. It is flushed ahead of the
                        // next part's bytes, or by the final flush, so the order is kept.
                        requestStreamWriter.WriteLine();
                    }
                    else
                    {
                        requestStreamWriter.WriteLine("--{0}", boundary);
                        requestStreamWriter.WriteLine("Content-Disposition: form-data; name=\"{0}\"", name);
                        requestStreamWriter.WriteLine();
                        requestStreamWriter.WriteLine("{0}", value);
                    }
                }
                Log.DebugFormat("Web.Post: Posting form data for form {0}", form.Name);
                // The closing boundary is the boundary with "--" added to both ends. The flush
                // that follows must happen before Length is read.
                requestStreamWriter.WriteLine("--{0}--", boundary);
                requestStreamWriter.Flush();

                // GetBuffer returns the stream's internal array, which may be longer than the data
                // written. Resizing to Length trims off the unused bytes.
                requestBody = requestStream.GetBuffer();
                Array.Resize(ref requestBody, (int)requestStream.Length);
            }

            var httpPostUrl = GetHttpPostUrl(GetHttpGetUrl(device, setting), form.Action);
            return Set(device, httpPostUrl, setting.DeviceCredentials, requestBody, boundary, setting.KeepAlive, setting.Cookie);
        }

        /// <summary>
        /// Uploads one file as a multipart body with a single part, built from the setting's Name,
        /// FileName, ContentType and Content. The string Content is encoded as UTF-8. setting.Url
        /// is used as the request URL exactly as it is, not combined with the device address.
        /// </summary>
        private object PostMultiPart(DeviceAddress device, WebSettingMultiPartFileUpload setting)
        {
            byte[] requestBody = null;

            var boundary = String.Format("---------{0:N}", Guid.NewGuid());
            var requestStream = new MemoryStream();

            using (requestStream)
            {
                var requestStreamWriter = new StreamWriter(requestStream);
                var requestBodyWriter = new BinaryWriter(requestStream);
                requestStreamWriter.WriteLine("--{0}", boundary);
                requestStreamWriter.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", setting.Name, setting.FileName);
                requestStreamWriter.WriteLine("Content-Type: {0}", setting.ContentType);
                requestStreamWriter.WriteLine();
                requestStreamWriter.Flush();
                requestBodyWriter.Write(UTF8Encoding.UTF8.GetBytes(setting.Content));
                requestBodyWriter.Flush();
                requestStreamWriter.WriteLine();
                requestStreamWriter.WriteLine("--{0}--", boundary);
                requestStreamWriter.Flush();

                requestBody = requestStream.GetBuffer();
                Array.Resize(ref requestBody, (int)requestStream.Length);
            }

            var httpPostUrl = setting.Url;
            return Set(device, httpPostUrl, setting.DeviceCredentials, requestBody, boundary, setting.KeepAlive, setting.Cookie);
        }

        /// <summary>
        /// The cast fails for settings that are not WebSetting. Because the static type is
        /// WebSetting, the WebSetting overload is chosen at compile time, even when the object is
        /// really a chain or an upload.
        /// </summary>
        public override string GetSettingValue(DeviceAddress device, Setting setting)
        {
            return this.GetSettingValue(device, (WebSetting)setting);
        }

        public override void SetSettingValue(DeviceAddress device, Setting setting)
        {
            this.SetSettingValue(device, (WebSetting)setting);
        }

        /// <summary>
        /// Reads a value. The staged value in the client cache wins, so a read made after
        /// SetSettingValue returns the pending value before write-back. Otherwise the page is
        /// fetched through the device cache. A response without an HTML document returns its
        /// StringResult. A missing or empty field returns an empty string instead of null.
        /// </summary>
        public string GetSettingValue(DeviceAddress device, WebSetting setting)
        {
            ValidateWebGetParameters(device, setting);
            var cachedSetting = (WebSetting)this.clientCache.Find(device.HostAddress, setting.Id);
            if (cachedSetting != null)
            {
                Log.DebugFormat("Web.GetSettingValue: ({0},{1}) = ({2}) (client cache)", device.HostAddress, setting.Id, cachedSetting.Value);
                return cachedSetting.Value;
            }
            bool cached = false;
            var result = Get(device, setting, out cached);

            var htmlDocument = result.HtmlDocument;
            string value = null;
            if (htmlDocument is null)
            {
                return result.StringResult;
            }
            if (setting.ReturnSelectOptionsList)
            {
                /*
                 * NOTE: We're not saving this to the cache, because we will write
                 * the select value back if we happen to set something else on
                 * this card
                 */
                value = htmlDocument.GetSelectOptionListByTag(setting.Field);
            }
            else
            {
                // IsTagFormField is passed through to GetValueByTag, which decides how the field
                // is looked up in the document.
                value = htmlDocument.GetValueByTag(setting.Field, setting.IsTagFormField);
            }
            if (String.IsNullOrEmpty(value))
            {
                Log.DebugFormat("Web.GetSettingValue: Value attribute not found for {0}", setting.Id);
                value = string.Empty;
            }
            Log.DebugFormat("Web.GetSettingValue ({0},{1}) = ({2}) ({3})", device.HostAddress, setting.Id, value, cached ? "cache" : "device");
            return value;
        }

        /// <summary>
        /// Reading a chain runs it against the device through PostSetting, so this read also
        /// performs the chain's posts. A binary result is returned as Base64 text; an HTML result
        /// returns the field's value.
        /// </summary>
        public string GetSettingValue(DeviceAddress device, WebSettingChain setting)
        {
            ValidateWebGetParameters(device, setting);
            var htmlDocumentBase = Get(device, setting);
            var htmlDocument = htmlDocumentBase as IHtmlDocument;
            string value = string.Empty;
            if (htmlDocument is null)
            {
                value = Convert.ToBase64String(htmlDocumentBase as byte[]);
            }
            else
            {
                value = htmlDocument.GetValueByTag(setting.Field, setting.IsTagFormField);
                if (String.IsNullOrEmpty(value))
                {
                    Log.DebugFormat("Web.GetSettingValue: Value attribute not found for {0}", setting.Id);
                }
            }
            Log.DebugFormat("Web.GetSettingValue ({0},{1}) = ({2}) (device)", device.HostAddress, setting.Id, value);
            return value;
        }

        /// <summary>
        /// Edits the given document in place. It sets its Url and writes the setting's value into
        /// the element whose id is Field. It returns true when the value was written, and false
        /// when the field is missing and IgnoreMissingFields is set. A missing field without that
        /// flag goes to ThrowExceptionWithLogging.
        /// </summary>
        public bool UpdateDocument(IHtmlDocument document, WebSetting setting)
        {
            document.Url = setting.Url;

            var element = document.GetElementById(setting.Field);
            if (element is null && !setting.IgnoreMissingFields)
            {
                ThrowExceptionWithLogging(new WebSettingException(String.Format("Field {0} not found in document", setting.Field)));
            }
            else if (element is null && setting.IgnoreMissingFields)
            {
                return false;
            }
            element.SetValue(setting.Value);
            return true;
        }

        /// <summary>
        /// Stages a setting without writing it to the device. Unless AlwaysSet is true, nothing is
        /// staged when the current value, from the client cache or the device, already equals the
        /// new one (ordinal compare). The value is then checked with VerifySet and added to the
        /// client cache. Validation runs outside the try, so its failures are never swallowed.
        /// </summary>
        public void SetSettingValue(DeviceAddress device, WebSetting setting)
        {
            ValidateWebSetParameters(device, setting);
            try
            {
                if (!setting.AlwaysSet && this.GetSettingValue(device, setting).Equals(setting.Value))
                {
                    Log.DebugFormat("Web.SetSettingValue ({0}, {1}, {2}) (already set)", device.HostAddress, setting.Id, setting.ObfuscateLogValue(setting.Value));
                    return;
                }
                VerifySet(device, setting);
                this.clientCache.Add(device.HostAddress, setting.Id, setting);
                Log.DebugFormat("Web.SetSettingValue ({0}, {1}, {2}) (cached)", device.HostAddress, setting.Id, setting.ObfuscateLogValue(setting.Value));
            }
            catch (Exception ex)
            {
                // With IgnoreSetExceptions, any failure in the check, verification or staging is
                // only logged, and the setting is not staged. Without it, `throw;` rethrows and
                // keeps the original stack trace.
                if (setting.IgnoreSetExceptions)
                {
                    Log.Error(ex.Message);
                }
                else
                {
                    throw;
                }
            }
        }

        public void SetSettingValue(DeviceAddress device, WebSettingChain setting)
        {
            ValidateWebSetParameters(device, setting);
            // The already-set check reads the chain through GetSettingValue, which runs the
            // chain's posts on the device. Chains skip VerifySet.
            if (!setting.AlwaysSet && this.GetSettingValue(device, setting).Equals(setting.Value))
            {
                Log.DebugFormat("Web.SetSettingValue ({0}, {1}, {2}) (already set)", device.HostAddress, setting.Id, setting.Value);
                return;
            }
            this.clientCache.Add(device.HostAddress, setting.Id, setting);
            Log.DebugFormat("Web.SetSettingValue ({0}, {1}, {2}) (cached)", device.HostAddress, setting.Id, setting.Value);
        }

        /// <summary>
        /// Uploads are validated and compared through the WebSetting overloads because of the
        /// casts. The current value is therefore read from the page at the setting's Url and Field.
        /// </summary>
        public void SetSettingValue(DeviceAddress device, WebSettingMultiPartFileUpload setting)
        {
            ValidateWebSetParameters(device, (WebSetting)setting);

            if (!setting.AlwaysSet && this.GetSettingValue(device, (WebSetting)setting).Equals(setting.Value))
            {
                Log.DebugFormat("Web.SetSettingValue ({0}, {1}, {2}) (already set)", device.HostAddress, setting.Id, setting.Value);
                return;
            }
            this.clientCache.Add(device.HostAddress, setting.Id, setting);
            Log.DebugFormat("Web.SetSettingValue ({0}, {1}, {2}) (cached)", device.HostAddress, setting.Id, setting.Value);
        }

        /// <summary>
        /// Only fetched pages for this host are dropped; staged settings in the client cache stay.
        /// </summary>
        public void ClearCache(DeviceAddress device)
        {
            this.deviceCache.Clear(device.HostAddress);
        }

        public void ClearCache()
        {
            this.deviceCache.Clear();
        }

        /// <summary>
        /// Commits every staged setting for a host, in this order: plain settings grouped by form,
        /// then chains, then file uploads. Both caches for the host are cleared first, so staged
        /// settings are gone even if a post fails. The returned text comes from the chains or, when
        /// there are uploads, from the uploads, which overwrite it. Plain settings add nothing to
        /// it, and it is null when neither chains nor uploads run.
        /// </summary>
        public string WriteBackCache(DeviceAddress device)
        {
            var deviceAddress = device.HostAddress;
            string results = null;
            //
            // Validate the passed-in IP address.
            //
            Validate(deviceAddress, new WebSettingException("Invalid host passed to write back method"));

            //
            // Get the cache associated with the passed-in IP address.
            //
            var cache = this.clientCache.Find(deviceAddress);

            //
            // If the cache doesn't exist then there's nothing to do, so
            // return early.
            //
            if (cache is null)
            {
                return null;
            }
            //
            // If there are settings in cache, write them
            // to the printer first.
            //
            var webSettingsList = cache.Where(kvp => !(kvp.Value is WebSettingChain) && !(kvp.Value is WebSettingMultiPartFileUpload)).Select(kvp => kvp.Value).ToList();

            //
            // We'll always clear the caches before we write settings back, whether or not
            // we're successful in writing them back.
            //
            Log.DebugFormat("Web.WriteBackCache: Clearing client and device caches for {0}", deviceAddress);
            this.clientCache.Clear(deviceAddress);
            this.deviceCache.Clear(deviceAddress);

            if (webSettingsList != null && webSettingsList.Count > 0)
            {
                PostSettings(device, webSettingsList);
                Log.DebugFormat("Web.WriteBackCache: Successfully committed {0} cached settings on {1}", cache.Count, deviceAddress);
            }
            var webSetChainList = cache.Where(kvp => (kvp.Value is WebSettingChain)).Select(kvp => (WebSettingChain)kvp.Value).ToList();
            if (webSetChainList != null && webSetChainList.Count > 0)
            {
                var srv = PostSettings(device, webSetChainList);
                // The inner HTML of the last returned document is used. If that is empty, a
                // byte-array result becomes hyphenated hex: for example, bytes 0x1F and 0xA0 give
                // "1F-A0".
                results = (srv as IHtmlDocument)?.DocumentElement.InnerHtml;
                if (string.IsNullOrEmpty(results))
                {
                    var bytes = srv as byte[];
                    if (bytes != null)
                    {
                        results = BitConverter.ToString(bytes);
                    }
                }

                Log.DebugFormat("Web.WriteBackCache: Successfully committed {0} cached settings on {1}", cache.Count, deviceAddress);
            }

            var webSettingMultiPartList = cache.Where(kvp => (kvp.Value is WebSettingMultiPartFileUpload)).Select(kvp => (WebSettingMultiPartFileUpload)kvp.Value).ToList();
            if (webSettingMultiPartList != null && webSettingMultiPartList.Count > 0)
            {
                var srv = PostSettings(device, webSettingMultiPartList);
                results = (srv as IHtmlDocument)?.DocumentElement.InnerHtml;
                if (string.IsNullOrEmpty(results))
                {
                    var bytes = srv as byte[];
                    if (bytes != null)
                    {
                        results = BitConverter.ToString(bytes);
                    }
                }

                Log.DebugFormat("Web.WriteBackCache: Successfully committed {0} cached settings on {1}", cache.Count, deviceAddress);
            }
            return results;
        }

        /// <summary>
        /// Runs each chain in order, even after one fails. A null result counts as a failure, and
        /// all failures are reported together at the end. It returns the last chain's result.
        /// </summary>
        private object PostSettings(DeviceAddress device, List<WebSettingChain> webSettingsList)
        {
            object result = null;
            var failedSettingsList = new List<Setting>();
            foreach (var webSetting in webSettingsList)
            {
                result = PostSetting(device, webSetting);
                if (result is null)
                {
                    failedSettingsList.Add(webSetting);
                }
            }
            if (failedSettingsList.Count > 0)
            {
                var ex = new WebSettingVerifyException(string.Format("Verify Error: Failed to set {0} requested items", failedSettingsList.Count), failedSettingsList);
                ThrowExceptionMessageWithLogging(ex);
            }

            Log.DebugFormat("Web.WriteBackCache: Successfully committed {0} cached settings on {1}", webSettingsList.Count, device.HostAddress);

            return result;
        }

        /// <summary>
        /// Runs one chain. It fetches the start page fresh, with no cache. For each group, it
        /// writes the values into the current document, posts the form that holds the group's first
        /// written field, and uses the response as the document for the next group. So a group's
        /// fields must be on the page the previous post returned. If the current result is not an
        /// HTML document, the chain stops and that result is returned.
        /// </summary>
        private object PostSetting(DeviceAddress device, WebSettingChain webSetting)
        {
            var postDelay = 0;
            var processedSettingsCount = 0;
            object htmlDocument = null;
            IHtmlDocument document = null;

            var response = Get(device, (WebSetting)webSetting);
            htmlDocument = response.HtmlDocument;

            foreach (var settingGroup in webSetting.SettingsChain)
            {
                var fieldsToProcess = new List<string>();

                foreach (var setting in settingGroup)
                {
                    //
                    // Fetch the document.
                    //
                    document = htmlDocument as IHtmlDocument;
                    if (document is null)
                    {
                        //
                        // Log this as an error so TOOLS will see evidence of potential failures in the logs.
                        //
                        if (processedSettingsCount++ < webSetting.SettingsChain.Count())
                        {
                            ThrowExceptionWithLogging(new WebSettingException(String.Format("Setting chain terminated with {0} unprocessed settings left in chain",
                                processedSettingsCount)));
                        }
                        return htmlDocument;
                    }
                    if (UpdateDocument(document, setting))
                        //
                        // Set the value in the fetched document, because we'll need this
                        // number of fields in the group when we attempt to submit this
                        // group of settings back to the device.
                        // We need to add the field name to the fields to process here,
                        // rather than after the SetValue() call because we want to keep
                        // this group's field count so we can resubmit fields that threw
                        // an exception in UpdateDocument.
                        // @JIRA issue EAP-793
                        //
                    {
                        fieldsToProcess.Add(setting.Field);
                    }
                    // The longest GetDelay in the group, in milliseconds for Thread.Sleep, is
                    // waited out after the group's post.
                    postDelay = Math.Max(postDelay, setting.GetDelay);
                }
                // The form is found by the first field that was actually written. Fields skipped
                // through IgnoreMissingFields do not choose the form.
                var form = WebExtensions.GetFormByFieldName(document, fieldsToProcess.First());
                if (form != null)
                {
                    // Post chooses URL-encoded or multipart for the whole group.
                    htmlDocument = Post(device, settingGroup.ToList(), form);
                    Thread.Sleep(postDelay);
                }
            }
            return htmlDocument;
        }

        /// <summary>
        /// Commits plain settings in two phases. First, each setting's page is fetched through the
        /// device cache, its value is written in, and the setting is grouped by the form holding
        /// its field. Then each form is posted once, the device cache is cleared, and every setting
        /// of that form is checked again with VerifySettings. Failures from both phases are
        /// gathered, stamped with one exception, and reported together. The last form's post result
        /// is returned.
        /// </summary>
        private object PostSettings(DeviceAddress device, List<WebSetting> webSettingsList)
        {
            object result = null;
            var deviceDelay = 0;
            var deviceAddress = device.HostAddress;
            var formMap = new Dictionary<IHtmlFormElement, List<WebSetting>>();
            var failedSettingsList = new List<Setting>();
            foreach (var setting in webSettingsList)
            {
                try
                {
                    bool cached;
                    // A page with no HTML document quietly drops the setting: it is neither
                    // grouped nor listed as failed.
                    var htmlDocument = this.Get(device, setting, out cached).HtmlDocument;
                    if (htmlDocument is null)
                    {
                        continue;
                    }
                    UpdateDocument(htmlDocument, setting);
                    var form = WebExtensions.GetFormByFieldName(htmlDocument, setting.Field);
                    if (form != null)
                    {
                        if (!formMap.ContainsKey(form))
                        {
                            formMap.Add(form, new List<WebSetting>());
                        }
                        formMap[form].Add(setting);
                    }
                    else
                    {
                        Log.ErrorFormat("Web.WriteBackCache: no form found for element {0} at {1} on {2}",
                            setting.Field, setting.Url, deviceAddress);
                    }
                    // The longest SetDelay of all settings is used as the wait after every form
                    // post, after conversion with Manager.GetMilliseconds.
                    deviceDelay = Math.Max(deviceDelay, setting.SetDelay);
                }
                catch (EapNetworkTimeoutException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    setting.Status = new EapNetworkException(ex.Message, ex);
                    failedSettingsList.Add(setting);
                    continue;
                }
            }
            foreach (var entry in formMap)
            {
                var contextSettingsList = entry.Value.ConvertAll(setting => (Setting)setting);
                try
                {
                    result = this.Post(device, entry.Value, entry.Key);
                    if (deviceDelay > 0)
                    {
                        Thread.Sleep(Manager.GetMilliseconds(deviceDelay));
                    }
                }
                catch (Exception ex)
                {
                    // An exact type match: subclasses of EapNetworkTimeoutException fall through
                    // to HandleException. The timeout report lists every requested setting, not
                    // only this form's.
                    if (ex.GetType() == typeof(EapNetworkTimeoutException))
                    {
                        contextSettingsList = webSettingsList.ConvertAll(setting => (Setting)setting);
                        ThrowExceptionMessageWithLogging(new WebSettingVerifyException(String.Format("Verify Error Timeout: Failed to set {0} requested items",
                            failedSettingsList.Count), contextSettingsList));
                    }
                    this.HandleException(ref contextSettingsList, ex);
                }
                /*
                 * We wrote one or more settings on a given form. Clear the device cache
                 * of configs so it'll be reloaded on next access.  We can't just re-get
                 * the cached values, because the device's DNS dynamic update respons is
                 * to set a new DHCP value for some settings.
                 */
                this.deviceCache.Clear();
                //
                // Now, attempt to re-verify all attempted settings so we can report on
                // which ones, if any, failed post-commit verification.
                //
                foreach (var setting in this.VerifySettings(device, contextSettingsList))
                {
                    // Settings are matched by ConfigItemId, so a setting that already failed in
                    // the first phase is not listed twice.
                    if (failedSettingsList.Find(item => setting.ConfigItemId == item.ConfigItemId) is null)
                    {
                        failedSettingsList.Add(setting);
                    }
                }
            }
            if (failedSettingsList.Any())
            {
                Log.ErrorFormat("Web.WriteBackCache: Failed to set {0} items", failedSettingsList.Count);
                var ex = new WebSettingVerifyException(String.Format("Verify Error: Failed to set {0} requested items", failedSettingsList.Count), failedSettingsList);
                SetExceptionInSettings(failedSettingsList, ex);
                ThrowExceptionMessageWithLogging(ex);
            }

            return result;
        }

        /// <summary>
        /// Uploads each file on its own, in order. A null result, as after a handled WebException,
        /// counts as a failure. All failures are reported together after every upload has been
        /// tried.
        /// </summary>
        private object PostSettings(DeviceAddress device, List<WebSettingMultiPartFileUpload> webSettingMultiPartList)
        {
            object result = null;
            var failedSettingsList = new List<Setting>();
            foreach (var setting in webSettingMultiPartList)
            {
                result = this.PostMultiPart(device, setting);
                if (result is null)
                {
                    failedSettingsList.Add(setting);
                }
            }

            if (failedSettingsList.Count > 0)
            {
                var ex = new WebSettingVerifyException(string.Format("Verify Error: Failed to set {0} requested items", failedSettingsList.Count), failedSettingsList);
                ThrowExceptionMessageWithLogging(ex);
            }

            Log.DebugFormat("Web.WriteBackCache: Successfully committed {0} cached settings on {1}", webSettingMultiPartList.Count, device.HostAddress);

            return result;
        }

        /// <summary>
        /// Needed by every read: device, setting, page Url and field id must all be present.
        /// </summary>
        public void ValidateWebGetParameters(DeviceAddress device, WebSetting setting)
        {
            Validate(device, new WebSettingException("Device address not specified."));
            Validate(setting, new WebSettingException("Web setting not specified."));
            Validate(setting.Url, new WebSettingException("Web setting Url not specified."));
            Validate(setting.Field, new WebSettingException("Web setting Field not specified."));
        }

        /// <summary>
        /// A write also needs a Value.
        /// </summary>
        public void ValidateWebSetParameters(DeviceAddress device, WebSetting setting)
        {
            ValidateWebGetParameters(device, setting);
            Validate(setting.Value, new WebSettingException("Web setting Value not specified."));
        }

        /// <summary>
        /// A chain is validated like a read, and then its SettingsChain must be present.
        /// </summary>
        public void ValidateWebSetParameters(DeviceAddress device, WebSettingChain setting)
        {
            ValidateWebGetParameters(device, setting);
            Validate(setting.SettingsChain, new WebSettingException("Web setting Value not specified."));
        }
    }
}
