// Stand-in for the portal's web side: the sign-in service (sso.example: sign-in form, sign-out
// page) and the portal's sign-in callback and sign-out paths, the H5 web app under /ecservice/
// with its feedback form, and the e-shop page. Paths are served whatever the Host header says.
using System.Globalization;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;

namespace PortalServer;

static class Pages
{
	const string SignInCookie = "CWSSESSION";
	const string H5Cookie = "Abp.AuthToken";

	static string H(string s) => WebUtility.HtmlEncode(s ?? "");

	/// <summary>A value as a JavaScript literal, safe inside a script element.</summary>
	static string Js(object value) => JsonConvert.SerializeObject(value).Replace("</", "<\\/");

	/// <summary>A page; tail is raw HTML (scripts) put after the body's content.</summary>
	static IResult Html(string title, string body, bool dark = false, string tail = null, int status = 200) =>
		Results.Text("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\">"
			+ "<title>" + H(title) + "</title><style>body{font-family:sans-serif;margin:1.5em}body.dark{background:#222;color:#eee}"
			+ "label{display:block;margin:.6em 0}.error{color:#c00}</style></head>\n<body class=\"" + (dark ? "dark" : "light") + "\">\n"
			+ body + "\n" + (tail ?? "") + "</body></html>\n",
			"text/html; charset=utf-8", Encoding.UTF8, status);

	static bool Zh(string lang) => lang != null && lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase);

	public static void Map(WebApplication app, Store store)
	{
		// ---- sign-in (Config.LoginUrl, LoginHtml, ProcessHtml, CallbackUrl, LogoutUrl, LogoutHtml) ----

		// With a live sign-in session the user goes straight back to the app, as with single sign-on.
		app.MapGet("/ecapi/login/index", (HttpContext c) =>
		{
			User user;
			lock (store)
				user = store.SignInSession(c.Request.Cookies[SignInCookie]);
			if (user == null)
				return Results.Redirect("/CwsLogin/cws/login.htm" + c.Request.QueryString);
			string code;
			lock (store)
				code = store.NewSignInCode(user);
			return Results.Redirect("/oauth_redirect_ecapp/callback?code=" + code);
		});

		app.MapGet("/CwsLogin/cws/login.htm", (HttpContext c) =>
			SignInForm(c.Request.Query["AppModel"], c.Request.Query["lang"], c.Request.Query["cwsUID"], null));

		app.MapPost("/CwsLogin/cws/processlogin.htm", async (HttpContext c) =>
		{
			var form = await c.Request.ReadFormAsync();
			string login = form["cwsUID"], theme = form["AppModel"], lang = form["lang"];
			User user;
			string session = null, code = null;
			lock (store)
			{
				user = store.UserByLogin(login?.Trim());
				if (user != null && user.Password == form["password"])
				{
					session = store.StartSignInSession(user);
					code = store.NewSignInCode(user);
				}
			}
			if (session == null)
				return SignInForm(theme, lang, login, Zh(lang) ? "用户名或密码错误。" : "The user ID or the password is wrong.");
			c.Response.Cookies.Append(SignInCookie, session, new CookieOptions { Path = "/", HttpOnly = true });
			return Results.Redirect("/oauth_redirect_ecapp/callback?code=" + code);
		});

		// The page the app reads after sign-in: "action" and "CallBackinfo" (LoginPage.OnLoginSuccess).
		app.MapGet("/oauth_redirect_ecapp/callback", (HttpContext c) =>
		{
			object info;
			User user;
			lock (store)
			{
				user = store.TakeSignInCode(c.Request.Query["code"]);
				if (user == null)
					return Results.Redirect("/CwsLogin/cws/login.htm");
				var (access, refresh) = store.IssueTokens(user);
				bool Can(string permission) => user.Permissions.Contains(permission);
				var now = Store.Now();
				info = new
				{
					status = "success",
					user.UserLoginName,
					user.CWSID,
					Token = access,
					RefreshToken = refresh,
					RedirectURL = c.Request.Scheme + "://" + c.Request.Host + "/ecapi",
					user.TokenExpiration,
					user.RefreshTokenExpiration,
					LastTokenTime = now,
					LastRefreshTokenTime = now,
					EquipmentBind = Can("EquipmentBind"),
					EquipmentBindRequestList = Can("EquipmentBindRequestList"),
					EquipmentEdit = Can("EquipmentEdit"),
					EquipmentManage = Can("EquipmentManage"),
					EquipmentUnbind = Can("EquipmentUnbind"),
					EquipmentMenu = Can("EquipmentlMenu"),
					MenuEBook = Can("MenuEBook"),
					MenuServiceManual = Can("MenuServiceManual"),
					MenuMachineEBook = Can("MenuMachineEBook"),
					MenuPartsEBook = Can("MenuPartsEBook"),
					MenuPeriodParts = Can("MenuPeriodParts"),
					EbookPDFDownLoad = Can("EbookPDFDownLoad"),
					MenuServiceManualSearch = Can("MenuServiceManualSearch"),
					// The names are left to the user's dealer info, which the app asks for after
					// sign-in (AuthService.Login clears the stored ones).
					PhoneNumber = user.Mobile,
					user.Email,
					user.UserType,
					user.IsCNUser,
					Dealers = user.Dealers.Select(store.Dealer).Where(d => d != null)
						.Select(d => new { Id = d.DealerCode, DealerName = user.T(d.DealerName_CN, d.DealerName_EN) }).ToList(),
					user.HaveLoggedApp,
				};
			}
			var json = JsonConvert.SerializeObject(info, new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss" }).Replace("</", "<\\/");
			return Html("Signed in", "<p>" + H(user.UserLoginName) + " signed in. Returning to the app…</p>",
				tail: "<script>\nvar action = \"LoginClose\";\nvar CallBackinfo = " + json + ";\n</script>\n");
		});

		// Ends the sign-in session and lands on the sign-in service's sign-out page.
		app.MapGet("/Oauth_Redirect_ECApp/Logout", (HttpContext c) =>
		{
			lock (store)
				store.EndSignInSession(c.Request.Cookies[SignInCookie]);
			c.Response.Cookies.Delete(SignInCookie, new CookieOptions { Path = "/" });
			return Results.Redirect("/CwsLogin/cws/logout.htm" + c.Request.QueryString);
		});

		app.MapGet("/CwsLogin/cws/logout.htm", (HttpContext c) =>
		{
			string lang = c.Request.Query["lang"];
			return Html("Signed out", "<h1>" + (Zh(lang) ? "已退出" : "Signed out") + "</h1><p><a href=\"/ecapi/login/index" + H(c.Request.QueryString.ToString()) + "\">"
				+ (Zh(lang) ? "重新登录" : "Sign in again") + "</a></p>", c.Request.Query["AppModel"] == "dark");
		});

		// The link of the e-mail that ChangeUserEmail sends.
		app.MapGet("/ecapi/User/ConfirmEmail", (HttpContext c) =>
		{
			lock (store)
			{
				var change = store.TakeEmailChange(c.Request.Query["id"]);
				if (change == null)
					return Html("E-mail", "<p class=\"error\">This link is no longer valid.</p>", status: 404);
				change.Value.User.Email = change.Value.Email;
				return Html("E-mail", "<p>The e-mail address of " + H(change.Value.User.UserLoginName) + " is now " + H(change.Value.Email) + ".</p>");
			}
		});

		// ---- the H5 web app (Config.BaseH5Url) ----

		app.MapGet("/ecservice/feedback", (HttpContext c) =>
		{
			lock (store)
			{
				var ticket = store.FeedbackTicket(c.Request.Query["ticket"]);
				if (ticket == null)
					return Html("Feedback", "<p class=\"error\">This feedback link is not valid.</p>", status: 404);
				var module = store.FeedbackModules.FirstOrDefault(m => m.FunctionCode == ticket.Value.FunctionCode);
				var user = ticket.Value.User;
				var name = module == null ? ticket.Value.FunctionCode : user.T(module.Modelname_CN, module.Modelname_EN);
				return Html("Feedback", "<h1>" + H(user.T("意见反馈：", "Feedback: ") + name) + "</h1>"
					+ "<p>path: /ecservice/feedback" + H(c.Request.QueryString.ToString()) + "</p>"
					+ "<form method=\"post\" action=\"/ecservice/feedback\"><input type=\"hidden\" name=\"ticket\" value=\"" + H(c.Request.Query["ticket"]) + "\">"
					+ "<label>" + H(user.T("内容", "Your feedback")) + " <textarea name=\"text\"></textarea></label>"
					+ "<button type=\"submit\">" + H(user.T("提交", "Send")) + "</button></form>", c.Request.Query["theme"] == "dark");
			}
		});

		app.MapPost("/ecservice/feedback", async (HttpContext c) =>
		{
			var form = await c.Request.ReadFormAsync();
			lock (store)
			{
				var ticket = store.FeedbackTicket(form["ticket"]);
				if (ticket == null)
					return Html("Feedback", "<p class=\"error\">This feedback link is not valid.</p>", status: 404);
				if (string.IsNullOrWhiteSpace(form["text"]))
					return Html("Feedback", "<p class=\"error\">" + H(ticket.Value.User.T("请填写内容。", "Please write your feedback.")) + "</p>");
				store.FeedbackReceived.Add(new Feedback { User = ticket.Value.User.UserLoginName, FunctionCode = ticket.Value.FunctionCode, Text = form["text"], At = Store.Now() });
				Console.WriteLine($"[feedback] {ticket.Value.User.UserLoginName} {ticket.Value.FunctionCode}: {form["text"].ToString().ReplaceLineEndings(" ")}");
				return Html("Feedback", "<p>" + H(ticket.Value.User.T("感谢您的反馈。", "Thank you for your feedback.")) + "</p>");
			}
		});

		app.MapGet("/ecservice/{**route}", (HttpContext c, string route) => H5(c, store, route));

		// ---- the e-shop (Config.EShopUrl) ----

		app.MapGet("/wscshop/{**route}", (HttpContext c, string route) =>
			Html("E-shop", "<h1>E-shop</h1><p>path: /wscshop/" + H(route) + H(c.Request.QueryString.ToString()) + "</p>"));
	}

	static IResult SignInForm(string theme, string lang, string login, string error)
	{
		bool zh = Zh(lang);
		return Html(zh ? "登录" : "Sign in",
			"<h1>" + (zh ? "登录" : "Sign in") + "</h1>" + (error == null ? "" : "<p class=\"error\">" + H(error) + "</p>")
			+ "<form method=\"post\" action=\"/CwsLogin/cws/processlogin.htm\">"
			+ "<input type=\"hidden\" name=\"AppModel\" value=\"" + H(theme) + "\"><input type=\"hidden\" name=\"lang\" value=\"" + H(lang) + "\">"
			+ "<label>" + (zh ? "用户名" : "User ID") + " <input name=\"cwsUID\" value=\"" + H(login) + "\"></label>"
			+ "<label>" + (zh ? "密码" : "Password") + " <input type=\"password\" name=\"password\"></label>"
			+ "<button type=\"submit\">" + (zh ? "登录" : "Sign in") + "</button></form>",
			theme == "dark");
	}

	/// <summary>Form fields of the H5 pages where the user picks something the app then reads.</summary>
	static string[] Fields(string route) => route.ToLowerInvariant() switch
	{
		"machine/ebook/filter" => new[] { "machineModel", "serialNumber" },
		"parts/ebook/filter" => new[] { "modelType" },
		"main/servicemanual" => new[] { "contentID", "language", "video" },
		"fencecreatecircle" => new[] { "latlon", "radius" },
		"fencecreatetriangle" or "fencecreatesquare" => new[] { "latlon" },
		_ => new string[0],
	};

	/// <summary>
	/// One page for every route of the H5 app. The route comes from the path (/ecservice/charts?…)
	/// or, for an address whose route is after '#', from the "__fragment" query parameter
	/// (/ecservice/?__fragment=charts%3FserialNumber%3D…), which a client that cannot send a
	/// fragment passes. The page shows the route and query, keeps the values the app reads as
	/// JavaScript functions (currentPage(), jsGetQueryParam(), jsGetModelType(), jsChangeAppTheme())
	/// and also as plain "var name = value;" lines, and tells the Android bridge the page name.
	/// The pages need the H5 session cookie that "/ecservice/?clientId=&amp;secret=" sets;
	/// without it they are the "login" page.
	/// </summary>
	static IResult H5(HttpContext c, Store store, string route)
	{
		var query = c.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
		if (query.Remove("__fragment", out var fragment))
		{
			int mark = fragment.IndexOf('?');
			route = mark < 0 ? fragment : fragment.Substring(0, mark);
			query = QueryHelpers.ParseQuery(mark < 0 ? "" : fragment.Substring(mark)).ToDictionary(q => q.Key, q => q.Value.ToString());
		}
		route = (route ?? "").Trim('/');
		bool dark = query.TryGetValue("theme", out var theme) && theme == "dark";

		User user;
		lock (store)
		{
			// The silent sign-in of the H5 app (Config.H5LoadingQuery): its secret ends with '/'.
			if (route == "" && query.TryGetValue("clientId", out var clientId) && query.TryGetValue("secret", out var secret))
			{
				var who = store.UserByLogin(clientId);
				if (who == null || secret.TrimEnd('/') != store.H5Secret)
					return Html("H5", "<p class=\"error\">Sign-in refused.</p>", dark, Script("login", null, "", "login"), 401);
				c.Response.Cookies.Append(H5Cookie, store.IssueAccessToken(who), new CookieOptions { Path = "/ecservice/", MaxAge = TimeSpan.FromDays(365) });
				// The web app then opens its start page, as its script does after sign-in.
				return Html("H5", "<meta http-equiv=\"refresh\" content=\"0; url=/ecservice/\"><p>Signed in as " + H(who.UserLoginName) + ".</p>", dark, Script("index", null, "", "index"));
			}
			user = store.UserByIssuedToken(c.Request.Cookies[H5Cookie]);
		}

		var fields = Fields(route);
		string last = route.Split('/').Last();
		string page = route.Equals("Trajectory", StringComparison.OrdinalIgnoreCase) ? "trajectory"
			: route.Equals("main/ServiceManual", StringComparison.OrdinalIgnoreCase) ? (query.ContainsKey("contentID") ? "info" : "list")
			: route == "" ? "index" : last;
		var param = query.Where(q => q.Key != "t" && q.Key != "theme").ToDictionary(q => q.Key, q => (string)q.Value);
		foreach (var f in fields)
			param.TryAdd(f, f == "radius" ? null : "");
		query.TryGetValue("modelType", out var modelType);
		// A video picked on the service manual page: the bridge gets its address, which the app plays.
		string bridge = query.TryGetValue("video", out var video) && video != "" ? video
			: page == "info" ? "contentID=" + query["contentID"] + "&language=" + (query.TryGetValue("language", out var l) ? l : "") : page;
		if (user == null && route != "")
			page = bridge = "login";

		var body = new StringBuilder("<h1>" + H(route == "" ? "/" : route) + "</h1>");
		body.Append("<p>path: /ecservice/").Append(H(route)).Append(H(QueryString.Create(query).ToString())).Append("</p><ul>");
		foreach (var q in query)
			body.Append("<li>").Append(H(q.Key)).Append(" = ").Append(H(q.Value)).Append("</li>");
		body.Append("</ul><p>").Append(user == null ? "Not signed in." : "Signed in as " + H(user.UserLoginName) + ".").Append("</p>");
		if (fields.Length > 0 && user != null)
		{
			var action = route.Equals("machine/ebook/filter", StringComparison.OrdinalIgnoreCase) ? "machine/ebook/list" : route;
			body.Append("<form method=\"get\" action=\"/ecservice/").Append(H(action)).Append("\">");
			foreach (var f in fields)
				body.Append("<label>").Append(H(f)).Append(" <input name=\"").Append(H(f)).Append("\" value=\"").Append(H(param[f])).Append("\"></label>");
			body.Append("<input type=\"hidden\" name=\"theme\" value=\"").Append(dark ? "dark" : "light").Append("\"><button type=\"submit\">OK</button></form>");
		}
		return Html(route == "" ? "H5" : route, body.ToString(), dark, Script(page, param, modelType ?? "", bridge));
	}

	static string Script(string page, Dictionary<string, string> param, string modelType, string bridge)
	{
		var values = "var currentPage = " + Js(page) + ";\nvar jsGetQueryParam = " + Js(param) + ";\nvar jsGetModelType = " + Js(modelType)
			+ ";\nvar bridgeCurrentPage = " + Js(bridge) + ";";
		return "<script type=\"text/plain\" id=\"values\">\n" + values + "\n</script>\n<script>\n"
			+ "var h5 = { page: " + Js(page) + ", param: " + Js(param) + ", modelType: " + Js(modelType) + ", bridge: " + Js(bridge) + " };\n"
			+ "function currentPage() { return h5.page; }\n"
			+ "function jsGetQueryParam() { return h5.param; }\n"
			+ "function jsGetModelType() { return h5.modelType; }\n"
			+ "function jsChangeAppTheme(theme) { document.body.className = theme; }\n"
			+ "if (window.jsObj && window.jsObj.CurrentPage) { window.jsObj.CurrentPage(h5.bridge); }\n</script>\n";
	}

	/// <summary>A one-page PDF (Helvetica, ASCII text) with a title and lines.</summary>
	public static byte[] Pdf(string title, IEnumerable<string> lines)
	{
		static string Esc(string s) => new string((s ?? "").Select(ch => ch < 32 || ch > 126 ? '?' : ch).ToArray())
			.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
		var content = new StringBuilder("BT /F1 18 Tf 72 740 Td (" + Esc(title) + ") Tj ET\n");
		int y = 710;
		foreach (var line in lines)
		{
			content.Append("BT /F1 12 Tf 72 ").Append(y.ToString(CultureInfo.InvariantCulture)).Append(" Td (").Append(Esc(line)).Append(") Tj ET\n");
			y -= 18;
		}
		var objects = new[]
		{
			"<< /Type /Catalog /Pages 2 0 R >>",
			"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
			"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
			"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
			"<< /Length " + content.Length.ToString(CultureInfo.InvariantCulture) + " >>\nstream\n" + content + "endstream",
		};
		var pdf = new StringBuilder("%PDF-1.4\n");
		var offsets = new List<int>();
		for (int i = 0; i < objects.Length; i++)
		{
			offsets.Add(pdf.Length);
			pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
		}
		int xref = pdf.Length;
		pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
		foreach (var offset in offsets)
			pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
		pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
		return Encoding.ASCII.GetBytes(pdf.ToString());
	}
}
