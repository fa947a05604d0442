/*
 * Starts the site for a test class with run.sh, on a loopback port and in a temporary directory of
 * its own. It drives the site from outside through child processes: bash for run.sh start and
 * stop, and sqlite3 for every reset and query. Run gives each process PORT, RUN_DIR, WELRIRIX_DB
 * and NO_BUILD, so the site and the tests use the same database file. Browser talks to the started
 * site over HTTP, keeps cookies per instance and remembers the last page's path, so the next Post
 * goes to the page it shows. Dispose stops the site and then removes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;

namespace Welririx.Billing.Tests
{
    /// <summary>
    /// The site as run.sh starts it, on a free port of 127.0.0.1 with a database of its own.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// This is four levels up from the test output directory. It is the working directory of
        /// every process, and run.sh and src/schema.sql are found from here.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "welririx-" + Guid.NewGuid().ToString("N"));

        public Site()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped so that the
            // site can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(_dir);
            // The directory must exist before run.sh start, which receives it as RUN_DIR.
            Run("bash", "run.sh start", null);
        }

        public int Port { get; }

        private string Database
        {
            get { return Path.Combine(_dir, "billing.db"); }
        }

        /// <summary>
        /// Creates the database anew from the schema, then runs the SQL.
        /// </summary>
        public void Reset(string sql)
        {
            // Deleting first makes the schema run on an empty file, and File.Delete does not throw
            // when the file is missing.
            File.Delete(Database);
            // The schema and the seed SQL go through standard input in a single sqlite3 run.
            Run("sqlite3", Database, File.ReadAllText(Path.Combine(Root, "src/schema.sql")) + sql);
        }

        public string Query(string sql)
        {
            // sqlite3 prints the columns joined by | and one row per line. Trim drops the final
            // newline, so two rows compare as 2|2, a newline and then 3|3.
            return Run("sqlite3", Database, sql).Trim();
        }

        public void Dispose()
        {
            Run("bash", "run.sh stop", null);
            Directory.Delete(_dir, true);
        }

        private string Run(string program, string arguments, string input)
        {
            var info = new ProcessStartInfo(program, arguments) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["PORT"] = Port.ToString();
            info.EnvironmentVariables["RUN_DIR"] = _dir;
            info.EnvironmentVariables["WELRIRIX_DB"] = Database;
            info.EnvironmentVariables["NO_BUILD"] = "1";
            using (Process process = Process.Start(info))
            {
                // Standard input is closed even when it is empty, so the child reads to its end
                // and exits.
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                // The output is read before WaitForExit, so a full output pipe cannot block the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }

    /// <summary>
    /// One user's session: it opens the start address and posts the page shown as a browser
    /// does, with the values of its edit boxes.
    /// </summary>
    public class Browser
    {
        private readonly HttpClient _client;
        private string _path = "/";

        public Browser(Site site)
        {
            // Each Browser has its own cookie container, so two instances are two separate
            // sessions.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri("http://127.0.0.1:" + site.Port) };
            Show(_client.GetAsync("/"));
        }

        public string Html { get; private set; }

        public string Title
        {
            get { return Regex.Match(Html, "<h1>(.*?)</h1>").Groups[1].Value; }
        }

        public bool IsDisabled(string button)
        {
            // This matches only when value, id and disabled appear in exactly this order.
            return Html.Contains("value=\"" + button + "\" id=\"" + button + "\" disabled");
        }

        public string Value(string box)
        {
            // Decodes HTML entities in the value, and gives an empty string when the box is not on
            // the page.
            return HttpUtility.HtmlDecode(Regex.Match(Html, "name=\"" + box + "\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>
        /// Posts the form; each "name=value" sets a box or names the clicked control (__source)
        /// or message box answer (__answer).
        /// </summary>
        public void Post(params string[] fields)
        {
            // Only inputs written as name, value and then onchange are gathered, so every edit box
            // is posted back with the value it shows.
            var form = Regex.Matches(Html, "name=\"(\\w+)\" value=\"([^\"]*)\" onchange").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            foreach (string field in fields)
                form[field.Split('=')[0]] = field.Substring(field.IndexOf('=') + 1);
            Show(_client.PostAsync(_path, new FormUrlEncodedContent(form)));
        }

        private void Show(System.Threading.Tasks.Task<HttpResponseMessage> request)
        {
            HttpResponseMessage response = request.Result;
            // HttpClient follows redirects, so this is the path of the page finally shown, and the
            // next Post goes there.
            _path = response.RequestMessage.RequestUri.AbsolutePath;
            Html = response.Content.ReadAsStringAsync().Result;
        }
    }
}
