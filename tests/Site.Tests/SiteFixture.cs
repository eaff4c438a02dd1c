using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace Site.Tests
{
    /// <summary>
    /// The site started as the README starts it (FENVAVEL/site.sh) at http://localhost/FENVAVEL/, in a folder of
    /// its own that only its owner may enter (as a home folder): a registry store of its own, an ini folder with the
    /// OEM names, and the DDS stand-in with radios 001-004 and a new 01A, where 003 has 8 channels of a package that
    /// needs 2-channel upgrade licences, all in calls half of the time, and the system is dual band (GPS status);
    /// handsets are subscribed to the numbers 2001 and 2002 and to the first number prepared for another system
    /// (#*#00000). web.config holds the settings of the runs while the site runs: lab mode, alarms without reaction
    /// time and archive mails split above 1 MB.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fenvavel-site-" + Guid.NewGuid().ToString("N"));
        public readonly DateTime Created = DateTime.Now;
        public string DataDir => Path.Combine(Root, "SYS1");
        private static readonly string WebConfig = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../FENVAVEL/site/web.config"));
        private readonly string webConfig = File.ReadAllText(WebConfig);

        public SiteFixture()
        {
            var settings = new Dictionary<string, string> { { "RunningInLabMode", "IpDectRuleZ" }, { "alarmReactionTime", "0" }, { "archiveEmailMaxSize", "1" } };
            File.WriteAllText(WebConfig, Regex.Replace(webConfig, "(key=\"(\\w+)\" value=\")[^\"]*",
                setting => settings.ContainsKey(setting.Groups[2].Value) ? setting.Groups[1].Value + settings[setting.Groups[2].Value] : setting.Value));
            Directory.CreateDirectory(Path.Combine(Root, "ini"));
            Assert.Equal(0, Bash($"chmod 700 \"{Root}\""));
            File.WriteAllLines(Path.Combine(Root, "ini", "dc_config.ini"),
                new[] { "[OEM]", "PRODUCTNAME=Example DECT Manager", "NAME=Example Telephony" });
            File.WriteAllLines(Path.Combine(Root, "dds.conf"), new[] {
                "ddsport 41004", "dapport 41000", "pari 1F2C3A40", "sari FFFFFFFF",
                "param 50 32", "param 51 2", "param 55 4", "param 56 0", "param 57 100",
                "radio 1 127.0.0.11 02:00:00:00:00:01 4900B1A5 4 up 1 0",
                "radio 2 127.0.0.12 02:00:00:00:00:02 4900B1A5 4 up 1 46",
                "radio 3 127.0.0.13 02:00:00:00:00:03 4A00B1A5 8 up 2 38 8",
                "radio 4 127.0.0.14 02:00:00:00:00:04 4900B1A5 4 down 1 40",
                "radio 1a 127.0.0.26 02:00:00:00:00:1a 4900B1A5 4 new 3 35",
                "subscription 2001 4 3012001F2C3A40 0123456789ABCDEF0123456789ABCDEF 1 - 415240 106 Reception",
                "subscription 2002 4 3012002F2C3A40 FEDCBA9876543210FEDCBA9876543210 1 - 415241 106 Warehouse",
                "subscription #*#00000 4 3015001A3B4C50 00112233445566778899AABBCCDDEEFF 1 - 415246 104 Packed" });
            Prepare();
            Assert.Equal(0, Site("start", Path.Combine(Root, "dds.conf")));
        }

        /// <summary>The mails the site sent, as the mail sink keeps them.</summary>
        public string[] Mails() => Directory.GetFiles(Path.Combine(Root, "mail", "new")).Select(File.ReadAllText).ToArray();

        /// <summary>Adds to the settings and data before the site starts.</summary>
        protected virtual void Prepare()
        {
        }

        public int Site(string command, string settings = "") => Bash($"FENVAVEL/site.sh {command} \"{Root}\" {settings}");

        /// <summary>Runs a command line in the repository's root folder, with this site's registry and log folder.</summary>
        public int Bash(string commandLine)
        {
            string repository = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            var start = new ProcessStartInfo("bash", "-c \"" + commandLine.Replace("\"", "\\\"") + "\"") { UseShellExecute = false, WorkingDirectory = repository };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            start.EnvironmentVariables["DIAGNET_LOG_DIR"] = Path.Combine(Root, "log");
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Reads a value until it is what the test waits for, or the time has passed.</summary>
        public static T Until<T>(Func<T> read, Func<T, bool> done, int seconds = 20)
        {
            T value = read();
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(value) && DateTime.Now < end; value = read())
            {
                Thread.Sleep(1000);
            }
            return value;
        }

        public void Dispose()
        {
            Site("stop");
            File.WriteAllText(WebConfig, webConfig);
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// A browser of the site: one session (cookie), English as its language, and postbacks that send the last page's
    /// form (its hidden and text fields and selected options) with the control that posts it, as a browser does.
    /// </summary>
    public class Browser
    {
        private readonly CookieContainer cookies = new CookieContainer();
        public Uri Url = new Uri("http://localhost/FENVAVEL/");
        public string Html = string.Empty;

        public string Get(string page) => Send(new Uri(Url, page), null, null);

        public string Post(string target, params string[] fields)
        {
            Dictionary<string, string> form = Form(target, fields);
            string body = string.Join("&", form.Select(field => HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value)));
            return Send(Action(), Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded");
        }

        /// <summary>A postback that sends a file in the form's file field, as a multipart form.</summary>
        public string Upload(string target, string fileField, string fileName, byte[] content)
        {
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            Action<string> write = text => { byte[] bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); };
            foreach (KeyValuePair<string, string> field in Form(target))
                write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{field.Key}\"\r\n\r\n{field.Value}\r\n");
            write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{fileField}\"; filename=\"{fileName}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(content, 0, content.Length);
            write($"\r\n--{boundary}--\r\n");
            return Send(Action(), body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        private Uri Action() => new Uri(Url, Attribute(Regex.Match(Html, "<form [^>]*>").Value, "action"));

        private Dictionary<string, string> Form(string target, params string[] fields)
        {
            var form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input ([^>]*)>"))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type");
                if (name != null && (type == "hidden" || type == "text"))
                    form[name] = Attribute(input.Value, "value") ?? string.Empty;
            }
            foreach (Match select in Regex.Matches(Html, "<select name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
            {
                Match selected = Regex.Match(select.Value, "<option selected=[^>]*>");
                if (selected.Success)
                    form[select.Groups[1].Value] = Attribute(selected.Value, "value");
            }
            form["__EVENTTARGET"] = target;
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            return form;
        }

        /// <summary>The naming container of the radios grid's row that shows this RPN, e.g. "m_DataGrid$ctl03".</summary>
        public string Row(string rpn) => "m_DataGrid$" + Regex.Match(Html, "m_DataGrid_(ctl\\d+)_lblRPN_\\d+\">" + rpn + "<").Groups[1].Value;

        /// <summary>The text of a label in the row of the radios grid that shows this RPN, e.g. Label("001", "lblComment").</summary>
        public string Label(string rpn, string label) => Text(Row(rpn).Replace('$', '_') + "_" + label + "_\\d+");

        public string Text(string id) => HttpUtility.HtmlDecode(Regex.Match(Html, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);

        private static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        private string Send(Uri url, byte[] body, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.Headers["Accept-Language"] = "en-US";
            request.Timeout = 120000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Url = response.ResponseUri;
                return Html = reader.ReadToEnd();
            }
        }
    }
}
