// Part of the host: stands in for the phone's browser behind each Xamarin.Forms WebView (the
// Android WebViewRenderer and the app's WebViewSaveCookie/HybridWebView renderers). It loads a
// WebView's Source with HttpClient (cookies from the phone's one cookie store, redirects and meta
// refreshes followed), sending requests for the portal's host names to the stand-in server,
// raises Navigating/Navigated with the URLs under the names the app uses, answers
// EvaluateJavaScriptAsync("name") from the page's "var name = ...;" and submits the page's form
// for the host's `web` command. No script runs: any other JavaScript evaluates to null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Host
{
    public class WebViewStandIn
    {
        readonly ConditionalWeakTable<WebView, Browser> browsers = new ConditionalWeakTable<WebView, Browser>();
        HttpClient client;

        /// <summary>The phone's cookie store, shared by every WebView (as Android's CookieManager).</summary>
        public CookieContainer Cookies { get; } = new CookieContainer();

        /// <summary>Host names that stand for the server (the portal's names the app uses).</summary>
        public HashSet<string> ServerHosts { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Where ServerHosts go: the stand-in server's address.</summary>
        public Uri ServerAddress { get; set; }

        /// <summary>For a path on the server, the host name the app calls it by (first match wins).</summary>
        public List<(string PathPrefix, string Host)> AppHosts { get; } = new List<(string, string)>();

        /// <summary>Called when a page has loaded, before Navigated (the app's controls report progress).</summary>
        public Action<WebView, string> PageLoaded { get; set; }

        HttpClient Client => client ?? (client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }));

        /// <summary>Takes over the WebView, as a renderer does when the view is shown: loads its Source now and on each change.</summary>
        public void Attach(WebView view)
        {
            if (browsers.TryGetValue(view, out _))
                return;
            var browser = new Browser(this, view);
            browsers.Add(view, browser);
            browser.Start();
        }

        public Browser Find(WebView view) => browsers.TryGetValue(view, out var browser) ? browser : null;

        /// <summary>The address the request goes to: the server for the portal's names (the fragment, which a browser keeps to itself, passed as the query parameter "__fragment", as the server takes it).</summary>
        public Uri ToServer(Uri appUri)
        {
            if (ServerAddress == null || !ServerHosts.Contains(appUri.Host))
                return new Uri(appUri.GetLeftPart(UriPartial.Query));
            var builder = new UriBuilder(ServerAddress) { Path = appUri.AbsolutePath, Query = appUri.Query.TrimStart('?') };
            if (appUri.Fragment.Length > 1)
                builder.Query = (builder.Query.TrimStart('?') + (builder.Query.Length > 1 ? "&" : "") + "__fragment=" + Uri.EscapeDataString(appUri.Fragment.Substring(1)));
            return builder.Uri;
        }

        /// <summary>The URL as the app knows it: the server's own address back under the app's host name.</summary>
        public string ToApp(Uri serverUri)
        {
            if (ServerAddress == null || serverUri.Authority != ServerAddress.Authority)
                return serverUri.ToString();
            var host = AppHosts.FirstOrDefault(h => serverUri.AbsolutePath.StartsWith(h.PathPrefix, StringComparison.OrdinalIgnoreCase)).Host;
            var query = serverUri.Query;
            string fragment = "";
            var match = Regex.Match(query, @"[?&]__fragment=([^&]*)");
            if (match.Success)
            {
                fragment = "#" + Uri.UnescapeDataString(match.Groups[1].Value);
                query = query.Remove(match.Index, match.Length);
                if (query.StartsWith("&"))
                    query = "?" + query.Substring(1);
            }
            return "https://" + (host ?? serverUri.Authority) + serverUri.AbsolutePath + query + fragment;
        }

        /// <summary>The browser behind one WebView.</summary>
        public class Browser : IWebViewDelegate
        {
            readonly WebViewStandIn owner;
            readonly WebView view;
            readonly List<string> history = new List<string>();
            int current = -1;
            // Loads begun so far; a page's refresh is skipped once another load has begun.
            int loads;
            // Set while the browser itself sets the view's Source, which is then not loaded again.
            bool ignoreSourceChanges;

            internal Browser(WebViewStandIn owner, WebView view)
            {
                this.owner = owner;
                this.view = view;
            }

            /// <summary>The loaded page's URL, as the app names it.</summary>
            public string Url { get; private set; }

            /// <summary>The loaded page's text.</summary>
            public string Html { get; private set; }

            IWebViewController Controller => view;

            internal void Start()
            {
                view.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName && !ignoreSourceChanges)
                        view.Source?.Load(this);
                };
                // The phone's WebView answers later, on the main thread.
                Controller.EvaluateJavaScriptRequested += script =>
                {
                    var answer = new TaskCompletionSource<string>();
                    Device.BeginInvokeOnMainThread(() => answer.SetResult(Evaluate(script)));
                    return answer.Task;
                };
                Controller.GoBackRequested += (s, e) =>
                {
                    if (current > 0)
                        _ = Navigate(history[--current], HttpMethod.Get, null, WebNavigationEvent.Back);
                };
                Controller.GoForwardRequested += (s, e) =>
                {
                    if (current < history.Count - 1)
                        _ = Navigate(history[++current], HttpMethod.Get, null, WebNavigationEvent.Forward);
                };
                Controller.ReloadRequested += (s, e) =>
                {
                    if (Url != null)
                        _ = Navigate(Url, HttpMethod.Get, null, WebNavigationEvent.Refresh);
                };
                view.Source?.Load(this);
            }

            public void LoadUrl(string url)
            {
                if (!string.IsNullOrEmpty(url))
                    _ = Navigate(url, HttpMethod.Get, null, WebNavigationEvent.NewPage);
            }

            public void LoadHtml(string html, string baseUrl)
            {
                loads++;
                Html = html;
                Url = baseUrl;
                if (baseUrl != null)
                    Controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, baseUrl, WebNavigationResult.Success));
            }

            /// <summary>
            /// Loads url as a browser does: Navigating (which the app may cancel), the request, one
            /// Navigating for each redirect, then Navigated with the URL of the page reached.
            /// </summary>
            public async Task Navigate(string url, HttpMethod method, HttpContent content, WebNavigationEvent navigationEvent)
            {
                if (SendNavigating(url, navigationEvent))
                    return;
                loads++;
                var result = WebNavigationResult.Success;
                string html = null;
                try
                {
                    var target = owner.ToServer(new Uri(url));
                    for (int hops = 0; ; hops++)
                    {
                        var request = new HttpRequestMessage(method, target) { Content = content };
                        var response = await owner.Client.SendAsync(request);
                        var location = response.Headers.Location;
                        if ((int)response.StatusCode / 100 == 3 && location != null && hops < 20)
                        {
                            if (location.IsAbsoluteUri && owner.ServerHosts.Contains(location.Host))
                            {
                                url = location.ToString();
                                target = owner.ToServer(location);
                            }
                            else
                            {
                                target = location.IsAbsoluteUri ? location : new Uri(target, location);
                                url = owner.ToApp(target);
                            }
                            if (response.StatusCode != HttpStatusCode.TemporaryRedirect && response.StatusCode != (HttpStatusCode)308)
                            {
                                method = HttpMethod.Get;
                                content = null;
                            }
                            if (SendNavigating(url, navigationEvent))
                                return;
                            continue;
                        }
                        // As a phone's WebView, an error status still shows the server's page.
                        html = await response.Content.ReadAsStringAsync();
                        break;
                    }
                }
                catch (TaskCanceledException)
                {
                    result = WebNavigationResult.Timeout;
                }
                catch (HttpRequestException)
                {
                    result = WebNavigationResult.Failure;
                }
                if (result == WebNavigationResult.Success)
                {
                    Html = html;
                    Url = url;
                    if (navigationEvent == WebNavigationEvent.NewPage)
                    {
                        history.RemoveRange(current + 1, history.Count - current - 1);
                        history.Add(url);
                        current = history.Count - 1;
                    }
                    Controller.CanGoBack = current > 0;
                    Controller.CanGoForward = current < history.Count - 1;
                    owner.PageLoaded?.Invoke(view, url);
                }
                // As Android's web view client when a page finishes: the view's Source becomes the
                // address loaded, without loading it again.
                ignoreSourceChanges = true;
                ((IElementController)view).SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = url });
                ignoreSourceChanges = false;
                Controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, view.Source, url, result));
                if (result == WebNavigationResult.Success)
                    FollowRefresh(url, html);
            }

            /// <summary>A page's &lt;meta http-equiv="refresh" content="N; url=…"&gt;: the browser goes there after N seconds, unless another load has begun.</summary>
            void FollowRefresh(string url, string html)
            {
                var refresh = Regex.Match(html ?? "", @"<meta\s+http-equiv\s*=\s*[""']?refresh[""']?\s+content\s*=\s*[""']?\s*(\d+)\s*;\s*url\s*=\s*([^""'>\s]+)", RegexOptions.IgnoreCase);
                if (!refresh.Success)
                    return;
                var target = new Uri(new Uri(url), WebUtility.HtmlDecode(refresh.Groups[2].Value)).ToString();
                var load = loads;
                Device.StartTimer(TimeSpan.FromSeconds(int.Parse(refresh.Groups[1].Value)), () =>
                {
                    if (Url == url && loads == load)
                        _ = Navigate(target, HttpMethod.Get, null, WebNavigationEvent.NewPage);
                    return false;
                });
            }

            bool SendNavigating(string url, WebNavigationEvent navigationEvent)
            {
                var args = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
                Controller.SendNavigating(args);
                return args.Cancel;
            }

            /// <summary>
            /// What the phone's WebView answers (a JSON text): for a name, or a call name() without
            /// arguments, the value the page gives with "var name = value;", and whether typeof
            /// name is 'undefined'; for anything else (a call with arguments, say), null.
            /// </summary>
            public string Evaluate(string script)
            {
                // (typeof name == 'undefined'): whether the page leaves the name undefined.
                var typeOf = Regex.Match(script ?? "", @"^\s*\(?\s*typeof\s+([A-Za-z_$][\w$]*)\s*===?\s*['""]undefined['""]\s*\)?\s*;?\s*$");
                if (typeOf.Success)
                    return Evaluate(typeOf.Groups[1].Value) == "null" ? "true" : "false";
                // name(): what the page declares the function gives, as "var name = value;".
                var call = Regex.Match(script ?? "", @"^\s*([A-Za-z_$][\w$]*)\s*\(\s*\)\s*;?\s*$");
                if (call.Success)
                    return Evaluate(call.Groups[1].Value);
                if (Html == null || !Regex.IsMatch(script ?? "", @"^\s*[A-Za-z_$][\w$]*\s*;?\s*$"))
                    return "null";
                var match = Regex.Match(Html, @"\bvar\s+" + Regex.Escape(script.Trim().TrimEnd(';').Trim()) + @"\s*=\s*");
                if (!match.Success)
                    return "null";
                try
                {
                    return JToken.Parse(Statement(Html, match.Index + match.Length)).ToString(Formatting.None);
                }
                catch (JsonException)
                {
                    return "null";
                }
            }

            /// <summary>The text from start to the end of its statement (a ';' or line end outside brackets and strings).</summary>
            static string Statement(string text, int start)
            {
                int depth = 0;
                char quote = '\0';
                for (int i = start; i < text.Length; i++)
                {
                    char c = text[i];
                    if (quote != '\0')
                    {
                        if (c == '\\')
                            i++;
                        else if (c == quote)
                            quote = '\0';
                    }
                    else if (c == '"' || c == '\'' || c == '`')
                        quote = c;
                    else if (c == '{' || c == '[' || c == '(')
                        depth++;
                    else if (c == '}' || c == ']' || c == ')')
                        depth--;
                    else if (depth == 0 && (c == ';' || c == '\n' || c == '<'))
                        return text.Substring(start, i - start);
                }
                return text.Substring(start);
            }

            /// <summary>
            /// Submits the page's first form as a browser does: its fields with their values, the
            /// given ones set, sent by the form's method to its action.
            /// </summary>
            public Task Submit(IDictionary<string, string> values)
            {
                var form = Regex.Match(Html ?? "", @"<form\b([^>]*)>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (!form.Success)
                    throw new InvalidOperationException("the page has no form");
                var fields = new List<KeyValuePair<string, string>>();
                foreach (Match input in Regex.Matches(form.Groups[2].Value, @"<(input|textarea|select)\b([^>]*)>", RegexOptions.IgnoreCase))
                {
                    var attributes = input.Groups[2].Value;
                    var name = Attribute(attributes, "name");
                    var type = (Attribute(attributes, "type") ?? "").ToLowerInvariant();
                    if (name == null || type == "submit" || type == "button" || ((type == "checkbox" || type == "radio") && Attribute(attributes, "checked") == null && !values.ContainsKey(name)))
                        continue;
                    fields.Add(new KeyValuePair<string, string>(name, values.TryGetValue(name, out var given) ? given : WebUtility.HtmlDecode(Attribute(attributes, "value") ?? "")));
                }
                foreach (var pair in values)
                    if (!fields.Any(f => f.Key == pair.Key))
                        fields.Add(pair);

                var formAttributes = form.Groups[1].Value;
                var action = WebUtility.HtmlDecode(Attribute(formAttributes, "action") ?? "");
                var baseUri = new Uri(Url);
                var actionUri = action.Length == 0 ? baseUri : new Uri(baseUri, action);
                var encoded = new FormUrlEncodedContent(fields);
                if ((Attribute(formAttributes, "method") ?? "get").Equals("post", StringComparison.OrdinalIgnoreCase))
                    return Navigate(actionUri.GetLeftPart(UriPartial.Query), HttpMethod.Post, encoded, WebNavigationEvent.NewPage);
                var query = encoded.ReadAsStringAsync().Result;
                return Navigate(new UriBuilder(actionUri) { Query = query, Fragment = "" }.Uri.ToString(), HttpMethod.Get, null, WebNavigationEvent.NewPage);
            }

            static string Attribute(string attributes, string name)
            {
                var match = Regex.Match(attributes, @"(?:^|\s)" + name + @"(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?(?=\s|/|$)", RegexOptions.IgnoreCase);
                if (!match.Success)
                    return null;
                return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Success ? match.Groups[3].Value : "";
            }
        }
    }
}
