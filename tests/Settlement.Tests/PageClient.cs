/*
 * PageHost starts a mono process running the site's WebHost.exe on port 18181 for the
 * MonthlySettlement folder, and xunit shares one instance across every class in the "Page"
 * collection before killing it on dispose. PageClient loads the page once on construction and
 * keeps a single HttpClient, so cookies carry over between requests. Each postback rebuilds the
 * form from the hidden inputs of the previous reply, so calls must follow the order a user would
 * take. Html and Response always hold the latest reply, and the Span, Rows and WindowOpen helpers
 * read values out of Html with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Settlement.Tests
{
    // The example host serving the site, started once for the page tests and stopped after them.
    [CollectionDefinition("Page")]
    public class PageHost : IDisposable, ICollectionFixture<PageHost>
    {
        private readonly Process host;

        public PageHost()
        {
            string site = Path.Combine(TestDb.Root, "MonthlySettlement");
            // The arguments are the quoted executable path, the port and the quoted site folder;
            // the port has to match the one in Url.
            host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(site, "bin", "WebHost.exe") + "\" 18181 \"" + site + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the host writes one line to standard output, so the constructor does
            // not return before that.
            host.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Kill ends the process at once; nothing waits for it to exit.
            host.Kill();
        }
    }

    // The Monthly Settlement page as the example host serves it: a GET, then postbacks with the
    // form's hidden fields and the date box, as a browser sends them.
    public class PageClient
    {
        private const string Url = "http://127.0.0.1:18181/Business/MonthlySettlement.aspx";
        /// <summary>
        /// The cookie container keeps the session across postbacks, and with automatic redirects
        /// off a 302 stays in Response for tests to check.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
        public string Html;
        public HttpResponseMessage Response;

        public PageClient()
        {
            Send(new HttpRequestMessage(HttpMethod.Get, Url));
        }

        private void Send(HttpRequestMessage request)
        {
            Response = client.SendAsync(request).Result;
            // Both calls block on .Result, so every helper is synchronous and reads the reply that
            // has just arrived.
            Html = Response.Content.ReadAsStringAsync().Result;
        }

        // A postback with the date box's value and the given fields (a button's name, an image
        // button's name.x / name.y, or __EVENTTARGET for a link).
        public string Post(string date, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only hidden inputs whose attributes come in the order type, name, id, value are
            // carried over; values are HTML-decoded because FormUrlEncodedContent encodes them
            // again.
            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            // The date is set after the hidden fields, so it wins over any field of the same name.
            form["dtp_filter_sttlDate$txt_date"] = date;
            // The fields come as name/value pairs, e.g. ("__EVENTTARGET", "btnOnConfirm"); an odd
            // count makes fields[i + 1] throw on the last name.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            Send(new HttpRequestMessage(HttpMethod.Post, Url) { Content = new FormUrlEncodedContent(form) });
            return Html;
        }

        public string Click(string date, string button)
        {
            // The pattern has two alternatives: a submit or image input whose value equals the
            // text (name in group 2), or an image input whose name ends with the text (group 3),
            // e.g. "ctl04$Chk_Diff" matches "GV_Settlement$ctl04$Chk_Diff".
            Match input = Regex.Match(Html, "<input type=\"(submit|image)\" name=\"([^\"]+)\" value=\"" + Regex.Escape(button) + "\"|<input type=\"image\" name=\"([^\"]+" + Regex.Escape(button) + ")\"");
            if (input.Groups[3].Success)
                return Post(date, input.Groups[3].Value + ".x", "3", input.Groups[3].Value + ".y", "3");
            return Post(date, input.Groups[2].Value, button);
        }

        public string Span(string id)
        {
            // Only a span with no tags inside it matches; if no span matches, the result is an
            // empty string.
            return WebUtility.HtmlDecode(Regex.Match(Html, "<span id=\"" + id + "\"[^>]*>([^<]*)</span>").Groups[1].Value);
        }

        public string[] Rows(string grid)
        {
            // Singleline lets . cross newlines, and the lazy .*? stops at the first </table> after
            // the grid's opening tag.
            string table = Regex.Match(Html, "<table[^>]*id=\"" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
            List<string> rows = new List<string>();
            foreach (Match row in Regex.Matches(table, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline))
                rows.Add(Regex.Replace(Regex.Replace(row.Groups[1].Value, "</td>\\s*<td[^>]*>", "|"), "<[^>]+>|\\s{2,}", "").Trim());
            return rows.ToArray();
        }

        public string WindowOpen()
        {
            // Returns the first single-quoted argument of the first window.open call, or an empty
            // string when none is found.
            return Regex.Match(Html, "window.open\\('([^']*)'").Groups[1].Value;
        }
    }
}
