// Stand-in for the portal the app is a client of (Config: www.portal.example, sign-in at
// sso.example): its REST API under /ecapi/api (envelope {success, result, error}, Bearer tokens),
// on loopback only. Server.Build/StartAsync also run it inside a host or a test.
using System.Globalization;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PortalServer;

public static class Program
{
	public static void Main(string[] args)
	{
		var app = Server.Build(args);
		app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("PortalServer listening on " + string.Join(", ", app.Urls)));
		app.Run();
	}
}

/// <summary>
/// Starts the portal stand-in. Settings (command line "--name value" or environment): urls (default
/// http://127.0.0.1:5080, loopback only), TokenMinutes (lifetime of every access token, overriding
/// the users' TokenExpiration).
/// </summary>
public static class Server
{
	public const string DefaultUrl = "http://127.0.0.1:5080";

	/// <summary>The configured application, not started; it listens where "--urls" says.</summary>
	public static WebApplication Build(string[] args)
	{
		var dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions
		{
			Args = args,
			ContentRootPath = dir,
			ApplicationName = typeof(Server).Assembly.GetName().Name,
		});
		builder.Logging.SetMinimumLevel(LogLevel.Warning);

		var urls = builder.Configuration["urls"] ?? DefaultUrl;
		foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			var host = new Uri(url.Replace("*", "x").Replace("+", "x")).Host.Trim('[', ']');
			if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
				throw new ArgumentException("PortalServer listens on loopback addresses only: " + url);
		}
		builder.WebHost.UseUrls(urls);

		var store = PortalServer.Store.Load(Path.Combine(dir, "seed.json"));
		if (double.TryParse(builder.Configuration["TokenMinutes"], NumberStyles.Float, CultureInfo.InvariantCulture, out var minutes))
			store.TokenMinutes = minutes;
		builder.Services.AddSingleton(store);

		var app = builder.Build();
		Api.Map(app, store);
		Pages.Map(app, store);
		return app;
	}

	/// <summary>Builds and starts the server at url (port 0 picks a free port); Address() then gives where it listens.</summary>
	public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", params string[] args)
	{
		var app = Build(args.Concat(new[] { "--urls", url }).ToArray());
		await app.StartAsync();
		return app;
	}

	/// <summary>The address the started server listens on, e.g. http://127.0.0.1:5080.</summary>
	public static string Address(this WebApplication app) => app.Urls.First();

	/// <summary>The server's data (lock it while using it).</summary>
	public static Store Store(this WebApplication app) => app.Services.GetRequiredService<Store>();
}

/// <summary>A request's fields, from its JSON body or its query string; names match in any case.</summary>
public sealed class Req
{
	static readonly JsonSerializerSettings readSettings = new() { DateParseHandling = DateParseHandling.None };

	public JToken Raw { get; }

	Req(JToken raw) => Raw = raw ?? new JObject();

	public static async Task<Req> FromBody(HttpRequest request)
	{
		var text = await new StreamReader(request.Body).ReadToEndAsync();
		try
		{
			return new Req(string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<JToken>(text, readSettings));
		}
		catch (JsonException)
		{
			return new Req(null);
		}
	}

	public static Req FromQuery(IQueryCollection query) =>
		new(new JObject(query.Select(q => new JProperty(q.Key, q.Value.ToString()))));

	JToken Get(string name) => Raw is JObject o ? o.GetValue(name, StringComparison.OrdinalIgnoreCase) : null;

	public string Str(string name)
	{
		var v = Get(name);
		return v switch
		{
			null => null,
			JValue { Value: null } => null,
			JArray a => string.Join(",", a.Select(x => Convert.ToString(((JValue)x).Value, CultureInfo.InvariantCulture))),
			JValue j => Convert.ToString(j.Value, CultureInfo.InvariantCulture),
			_ => v.ToString(),
		};
	}

	/// <summary>An array, or a comma-separated string; empty entries left out.</summary>
	public List<string> List(string name)
	{
		var v = Get(name);
		var items = v is JArray a
			? a.Select(x => x is JValue j ? Convert.ToString(j.Value, CultureInfo.InvariantCulture) : null)
			: (Str(name) ?? "").Split(',');
		return items.Select(s => s?.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToList();
	}

	public double? Num(string name) =>
		double.TryParse(Str(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

	public int Int(string name, int whenMissing = 0) => (int?)Num(name) ?? whenMissing;

	public bool Bool(string name) => bool.TryParse(Str(name), out var b) ? b : Str(name) == "1" || Str(name) == "Y";

	public DateTime? Date(string name) => PortalServer.Store.ParseDate(Str(name));
}

/// <summary>The REST API under /ecapi/api (api.md §4).</summary>
static class Api
{
	static readonly JsonSerializerSettings outSettings = new() { DateFormatString = "yyyy-MM-ddTHH:mm:ss" };

	public static IResult Json(object o, int status = 200) =>
		Results.Text(JsonConvert.SerializeObject(o, outSettings), "application/json; charset=utf-8", null, status);

	public static IResult Ok(object result) => Json(new { success = true, result, error = (object)null, unAuthorizedRequest = false });

	public static IResult Fail(int code, string message, int status = 200) =>
		Json(new { success = false, result = (object)null, error = new { code, message }, unAuthorizedRequest = status == 401 }, status);

	static string Base(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

	/// <summary>Offset and limit of a list; no limit (or 0) means all.</summary>
	static List<T> Page<T>(IEnumerable<T> items, Req r)
	{
		var rest = items.Skip(Math.Max(0, r.Int("offset")));
		int limit = r.Int("limit");
		return (limit > 0 ? rest.Take(limit) : rest).ToList();
	}

	static bool Has(string text, string part) => !string.IsNullOrEmpty(text) && text.Contains(part, StringComparison.OrdinalIgnoreCase);

	static bool In(List<string> set, string value) => set.Count == 0 || set.Contains(value ?? "", StringComparer.OrdinalIgnoreCase);

	static object Select(string value, string text) => new { Disabled = false, Group = (object)null, Selected = false, Text = text, Value = value };

	static string F1(double? d) => d?.ToString("0.0", CultureInfo.InvariantCulture);

	public static void Map(WebApplication app, Store store)
	{
		var api = app.MapGroup("/ecapi/api");

		// ---- tokens ----

		api.MapPost("/TokenAuth/Authenticate", async (HttpContext c) =>
		{
			var r = await Req.FromBody(c.Request);
			lock (store)
			{
				var client = store.Clients.FirstOrDefault(x => x.ClientId == r.Str("clientId") && x.Secret == r.Str("secret"));
				var user = client == null ? null : store.UserByLogin(client.User);
				if (user == null)
					return Fail(401, "Invalid client id or secret.", 401);
				var (access, refresh) = store.IssueTokens(user);
				return Ok(new
				{
					accessToken = access,
					refreshToken = refresh,
					tokenExpiration = user.TokenExpiration.ToString(CultureInfo.InvariantCulture),
					refreshTokenExpiration = user.RefreshTokenExpiration.ToString(CultureInfo.InvariantCulture),
				});
			}
		});

		api.MapPost("/TokenAuth/RefreshToken", async (HttpContext c) =>
		{
			var r = await Req.FromBody(c.Request);
			lock (store)
			{
				var access = store.Refresh(r.Str("refreshToken"));
				return access == null ? Fail(401, "The refresh token is invalid or has expired.", 401) : Ok(new { accessToken = access });
			}
		});

		// ---- everything else needs the Bearer token ----

		var svc = api.MapGroup("/services/app");
		svc.AddEndpointFilter(async (ctx, next) =>
		{
			var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
			User user;
			lock (store)
				user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserByToken(header.Substring(7).Trim()) : null;
			if (user == null)
				return Fail(401, "Current user did not login to the application!", 401);
			ctx.HttpContext.Items["user"] = user;
			return await next(ctx);
		});

		void On(string verb, string path, Func<User, Req, HttpContext, IResult> handler) =>
			svc.MapMethods(path, new[] { verb }, async (HttpContext c) =>
			{
				var r = verb == "GET" ? Req.FromQuery(c.Request.Query) : await Req.FromBody(c.Request);
				lock (store)
					return handler((User)c.Items["user"], r, c);
			});

		// ---- user ----

		On("POST", "/User/ChangeLanguage", (u, r, c) =>
		{
			var lang = r.Str("languageName");
			if (string.IsNullOrWhiteSpace(lang))
				return Fail(0, "languageName is required.");
			u.Language = lang;
			return Ok(null);
		});

		On("GET", "/User/GetUserDealerInfo", (u, r, c) => Ok(new
		{
			u.Status,
			u.UserLoginName,
			u.UserName_EN,
			u.UserName_CN,
			u.CWSID,
			MainDealer = DealerDto(u, store.Dealer(u.MainDealer)),
			Dealers = u.Dealers.Select(d => DealerDto(u, store.Dealer(d))).Where(d => d != null).ToList(),
			u.Mobile,
			u.Email,
			Permissions = u.Permissions,
			u.HaveLoggedApp,
		}));

		On("POST", "/User/UpdateUsersFirstLogin", (u, r, c) =>
		{
			u.HaveLoggedApp = true;
			return Ok(true);
		});

		On("GET", "/User/GetUserFirstLogin", (u, r, c) => Ok(new
		{
			jobTitle = u.JobTitle,
			operatableDepartment = u.OperatableDepartment,
			department = u.Department,
			nationCode = u.NationCode,
			provinceId = u.ProvinceId,
			cityId = u.CityId,
			countyId = u.CountyId,
			email = u.Email,
			mobile = u.Mobile,
			detailAddress = u.DetailAddress,
			customerBelonged = u.CustomerBelonged,
			nationName = Store.Name(u, store.Nations, u.NationCode),
			provinceName = Store.Name(u, store.Provinces, u.ProvinceId),
			cityname = Store.Name(u, store.Cities, u.CityId),
			countyName = Store.Name(u, store.Counties, u.CountyId),
		}));

		// The phone number and the e-mail address change only through the verify-code calls, so
		// the ones given here are not taken over.
		On("POST", "/User/PostFirstLoginInfo", (u, r, c) =>
		{
			if (string.IsNullOrWhiteSpace(r.Str("customerBelonged")) || store.Nations.All(n => n.Value != r.Str("nationCode")))
				return Fail(0, "The company and a known nation are required.");
			u.CustomerBelonged = r.Str("customerBelonged");
			u.NationCode = r.Str("nationCode");
			u.ProvinceId = r.Str("provinceId");
			u.CityId = r.Str("cityId");
			u.CountyId = r.Str("countyId");
			return Ok(true);
		});

		On("POST", "/User/GetVerifyCode", (u, r, c) =>
		{
			var mobile = r.Str("mobile")?.Trim();
			if (string.IsNullOrEmpty(mobile))
				return Fail(0, "mobile is required.");
			store.SendVerifyCode(u, "sms", mobile);
			return Ok(true);
		});

		On("POST", "/User/ChangeUserMobile", (u, r, c) =>
		{
			var mobile = r.Str("mobile")?.Trim();
			if (string.IsNullOrEmpty(mobile) || !store.CheckVerifyCode(u, mobile, r.Str("code")))
				return Fail(0, "The verify code is wrong.");
			u.Mobile = mobile;
			return Ok(true);
		});

		On("POST", "/User/GetEmailVerifyCode", (u, r, c) =>
		{
			var email = r.Str("email")?.Trim();
			if (string.IsNullOrEmpty(email))
				return Fail(0, "email is required.");
			store.SendVerifyCode(u, "mail", email);
			return Ok(true);
		});

		On("POST", "/User/PostEmailVerifyCode", (u, r, c) =>
		{
			var email = r.Str("email")?.Trim();
			if (string.IsNullOrEmpty(email) || !store.CheckVerifyCode(u, email, r.Str("code")))
				return Fail(0, "The verify code is wrong.");
			u.Email = email;
			return Ok(true);
		});

		// Code "1": a confirmation link went to the new address, which takes effect when the link
		// is opened; "3": it is the current address.
		On("POST", "/User/ChangeUserEmail", (u, r, c) =>
		{
			var email = r.Str("email")?.Trim();
			if (string.IsNullOrEmpty(email))
				return Fail(0, "email is required.");
			if (string.Equals(email, u.Email, StringComparison.OrdinalIgnoreCase))
				return Ok(new { code = "3", message = "The new e-mail address is the current one." });
			store.SendEmailChange(u, email, Base(c) + "/ecapi/User/ConfirmEmail");
			return Ok(new { code = "1", message = "A confirmation link was sent to " + email + "." });
		});

		// ---- version and feedback ----

		On("POST", "/AppVersion/GetAppVersion", (u, r, c) =>
		{
			var v = store.AppVersions.FirstOrDefault(x => string.Equals(x.AppType, r.Str("appType"), StringComparison.OrdinalIgnoreCase));
			if (v == null)
				return Fail(0, "Unknown app type " + r.Str("appType") + ".");
			return Ok(new { code = "1", message = "", result = new { appType = v.AppType, versionNo = v.VersionNo, appUrl = v.AppUrl } });
		});

		IEnumerable<FeedbackModule> Modules(User u) =>
			store.FeedbackModules.Where(m => u.Permissions.Contains(m.Permission ?? m.FunctionCode)).OrderBy(m => m.DisplayIndex);

		On("GET", "/Feedback/GetIsFeedback", (u, r, c) => Ok(Modules(u).Any()));

		On("GET", "/Feedback/GetFeedbackModules", (u, r, c) =>
		{
			var modules = Modules(u).Select(m => new
			{
				displayName = m.DisplayName,
				modelname_CN = m.Modelname_CN,
				modelname_EN = m.Modelname_EN,
				functionCode = m.FunctionCode,
				displayIndex = m.DisplayIndex,
				imageId = m.ImageId,
			}).ToList();
			return Ok(new { model = modules, hasModules = modules.Count > 0 });
		});

		On("GET", "/Feedback/GetCallbackString", (u, r, c) =>
		{
			var code = r.Str("functionCode");
			if (!Modules(u).Any(m => m.FunctionCode == code))
				return Fail(0, "No feedback module " + code + " for this user.");
			var ticket = store.NewFeedbackTicket(u, code, r.Str("flag"));
			return Ok(Base(c) + "/ecservice/feedback?functionCode=" + Uri.EscapeDataString(code) + "&flag=" + Uri.EscapeDataString(r.Str("flag") ?? "")
				+ "&lang=" + Uri.EscapeDataString(u.Language ?? "") + "&ticket=" + ticket);
		});

		// ---- equipment ----

		string TypeOf(Equipment e) => store.Model(e.Model)?.Type;
		string StatusText(User u, Equipment e) => e.Online ? u.T("在线", "Online") : u.T("其他", "Others");
		bool InRegion(List<string> codes, Equipment e) =>
			codes.Count == 0 || codes.Any(code => code == e.NationCode || code == e.ProvinceId || code == e.CityId || code == e.CountyId);

		On("POST", "/Equipment/GetEquipmentList", (u, r, c) =>
		{
			var contains = r.Str("contains");
			var dealers = r.List("dealer");
			var models = r.List("machineModel");
			var types = r.List("machineType");
			var locations = r.List("locationCode");
			double? min = r.Num("totalHoursMin"), max = r.Num("totalHoursMax");
			var connection = r.Str("equipmentStatus");
			var matching = store.VisibleEquipment(u).Where(e =>
				(string.IsNullOrEmpty(contains) || Has(e.SerialNumber, contains) || Has(e.Model, contains) || Has(e.NameNote, contains))
				&& In(dealers, e.DealerCode) && In(models, e.Model) && In(types, TypeOf(e)) && InRegion(locations, e)
				&& (min == null || e.TotalHours >= min) && (max == null || e.TotalHours <= max)
				&& (connection == "Y" ? e.Connected : connection == "N" ? !e.Connected : true))
				.OrderBy(e => e.SerialNumber).ToList();
			int online = matching.Count(e => e.Online);
			var status = r.Str("status");
			var listed = matching.Where(e => status == "Y" ? e.Online : status == "N" ? !e.Online : true).ToList();
			return Ok(new
			{
				amount = listed.Count,
				onLine = online,
				offLine = matching.Count - online,
				data = Page(listed, r).Select(e => new
				{
					@new = e.PurchasingDate >= Store.Now().AddDays(-90),
					isFault = store.HasRecentFault(e) ? "1" : "0",
					serialNumber = e.SerialNumber,
					model = e.Model,
					nameNote = e.NameNote,
					equipmentType = Store.Name(u, store.Categories, TypeOf(e)),
					dealer = store.DealerName(u, e.DealerCode),
					status = StatusText(u, e),
					totalHours = e.Connected ? e.TotalHours : null,
					location = store.Location(u, e),
					locationTime = e.Connected ? e.LastReport : null,
				}).ToList(),
			});
		});

		// Any serial number can be looked up: a bind request starts from a machine not yet bound.
		On("GET", "/Equipment/GetEquipmentBySerialNumber", (u, r, c) =>
		{
			var e = store.BySerial(r.Str("serialNumber"));
			if (e == null)
				return Fail(0, "Equipment " + r.Str("serialNumber") + " was not found.");
			var reported = e.LastReport?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			object data = !e.Connected
				? new { eq_WarrantyDate = e.WarrantyDate?.ToString("yyyy-MM-dd"), eq_ID = 0 }
				: new
				{
					eq_WarrantyDate = e.WarrantyDate?.ToString("yyyy-MM-dd"),
					eq_Location = store.Location(u, e),
					eq_LocationTimeDes = reported,
					eq_TotalHour = e.TotalHours,
					eq_TodayTotalWorkingHour = e.TodayHours,
					eq_TodayTotalFuelConsumption = F1(e.TodayFuel) + "L",
					eq_TodayFuelperHour = F1(e.TodayHours > 0 ? e.TodayFuel / e.TodayHours : 0) + "L/h",
					eq_TotalFuel = F1(e.TotalFuel) + "L",
					eq_PLType = e.PlType,
					eq_Status = e.Online ? "Y" : "N",
					eq_StatusDes = StatusText(u, e),
					eq_BatteryVoltage = e.BatteryVoltage,
					eq_EngineSpeed = e.EngineSpeed,
					eq_EngineCoolantTemperature = e.CoolantTemperature,
					eq_EngineOilPressure = e.OilPressure,
					eq_ReportTimeDes = reported,
					eq_FuelPercent = e.FuelPercent,
					eq_ID = e.EqId,
				};
			return Ok(new
			{
				machineDto = new
				{
					dealerName = store.DealerName(u, e.DealerCode),
					dealerCode = e.DealerCode,
					serialNumber = e.SerialNumber,
					model = e.Model,
					nameNote = e.NameNote,
					equipmentType = Store.Name(u, store.Categories, TypeOf(e)),
					orderType = e.OrderType,
					purchasingDate = e.PurchasingDate,
					@operator = e.Operators,
					nationCode = e.NationCode,
					country = Store.Name(u, store.Nations, e.NationCode),
					postalCode = e.PostalCode,
					address = e.Address,
					contact = e.Contact,
					industry = Store.Name(u, store.Industries, e.IndustryCode),
					industryCode = e.IndustryCode,
					secondHand = e.SecondHand,
					previousDealer = store.DealerName(u, e.PreviousDealerCode),
					previousDealerCode = e.PreviousDealerCode,
					lastEditedBy = e.LastEditedBy,
					lastEditedTime = e.LastEditedTime,
				},
				data,
				configDto = store.Model(e.Model)?.Config.Select(x => new
				{
					configuration = x.Configuration,
					configDesc = x.ConfigDesc,
					configurationValue = x.ConfigurationValue,
					configValueDesc = x.ConfigValueDesc,
				}).ToList(),
			});
		});

		// Fields left out of the request are empty (the app's DTO leaves out nulls and false).
		On("POST", "/Equipment/UpdateEquipmentInfo", (u, r, c) =>
		{
			var e = store.BySerial(r.Str("serialNumber"));
			if (e == null || !store.Visible(u, e))
				return Fail(0, "Equipment " + r.Str("serialNumber") + " is not one of yours.");
			var nation = string.IsNullOrEmpty(r.Str("country")) ? null : r.Str("country");
			if (nation != e.NationCode)
				e.ProvinceId = e.CityId = e.CountyId = null;
			e.NationCode = nation;
			e.NameNote = r.Str("nameNote");
			e.PurchasingDate = r.Date("purchasingDate");
			e.PostalCode = r.Str("postalCode");
			e.Address = r.Str("address");
			e.IndustryCode = string.IsNullOrEmpty(r.Str("industry")) ? null : r.Str("industry");
			e.SecondHand = r.Bool("secondHand");
			e.LastEditedBy = u.T(u.UserName_CN, u.UserName_EN);
			e.LastEditedTime = Store.Now();
			return Ok(true);
		});

		On("GET", "/Equipment/GetEquipmentCategory", (u, r, c) => Ok(store.Categories.Select(x => Select(x.Value, u.T(x.Cn, x.En))).ToList()));

		On("GET", "/Equipment/GetEquipmentModelList", (u, r, c) => Ok(store.Models.Select(m => Select(m.Name, m.Name)).ToList()));

		On("POST", "/Equipment/GetEquipmentDashboard", (u, r, c) =>
		{
			var models = r.List("Model");
			var types = r.List("EqptType");
			var dealers = r.List("Dealer");
			var customers = r.List("EndCustomers");
			var serials = r.List("SerialNumbers");
			// Contains is the filter's Include ("Y") / Exclude ("N") switch for SerialNumbers.
			var exclude = r.Str("Contains") == "N";
			var regions = r.List("LocationCountryorRegion").Concat(r.List("LocationProvinceCityCounty")).Distinct().ToList();
			double? min = r.Num("TotalHoursMin"), max = r.Num("TotalHoursMax");
			DateTime? from = r.Date("WarrantyDateFrom"), to = Store.EndOf(r.Date("WarrantyDateTo"));
			string online = r.Str("EquipmentStatus"), secondhand = r.Str("Secondhand"), province = r.Str("Province"), city = r.Str("City");
			var list = store.VisibleEquipment(u).Where(e =>
				In(models, e.Model) && In(types, TypeOf(e)) && In(dealers, e.DealerCode) && In(customers, e.Customer)
				&& (serials.Count == 0 || serials.Any(s => Has(e.SerialNumber, s)) != exclude)
				&& InRegion(regions, e)
				&& (string.IsNullOrEmpty(province) || e.ProvinceId == province) && (string.IsNullOrEmpty(city) || e.CityId == city)
				&& (min == null || e.TotalHours >= min) && (max == null || e.TotalHours <= max)
				&& (from == null || e.WarrantyDate >= from) && (to == null || e.WarrantyDate <= to)
				&& (online == "Y" ? e.Online : online == "N" ? !e.Online : true)
				&& (secondhand == "Y" ? e.SecondHand : secondhand == "N" ? !e.SecondHand : true)).ToList();
			var connected = list.Where(e => e.Connected).ToList();
			var working = connected.Where(e => e.TodayHours > 0).ToList();
			int rate = connected.Count == 0 ? 0 : (int)Math.Round(100.0 * working.Count / connected.Count);
			return Ok(new
			{
				allCount = list.Count.ToString(CultureInfo.InvariantCulture),
				connectCount = connected.Count.ToString(CultureInfo.InvariantCulture),
				averageFuelConsumption = F1(working.Count == 0 ? 0 : working.Average(e => e.TodayFuel.GetValueOrDefault() / e.TodayHours.Value)) + "L/h",
				averageWorkingHour = F1(connected.Count == 0 ? 0 : connected.Average(e => e.TodayHours.GetValueOrDefault())) + "h",
				workingRate = rate.ToString(CultureInfo.InvariantCulture),
				workingRateDec = rate.ToString(CultureInfo.InvariantCulture) + "%",
				dataTime = Store.Now().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
				assetsOnMap = connected.Count(e => e.Latitude != null && e.Longitude != null).ToString(CultureInfo.InvariantCulture),
			});
		});

		// ---- bind requests ----

		string ApprovalText(User u, string status) => status switch
		{
			"10" => u.T("审批通过", "Approved"),
			"20" => u.T("审批未通过", "Rejected"),
			_ => u.T("待审批", "Awaiting Approval"),
		};
		string PersonName(User u, string login)
		{
			var p = store.UserByLogin(login);
			return p == null ? login : u.T(p.UserName_CN, p.UserName_EN);
		}
		// A user sees the requests he made and those for his dealers.
		bool MaySee(User u, BindReq b) =>
			string.Equals(b.Applicant, u.UserLoginName, StringComparison.OrdinalIgnoreCase) || u.Dealers.Contains(b.DealerCode);

		On("POST", "/BindRequest/GetBindRequestList", (u, r, c) =>
		{
			var contains = r.Str("contains");
			var dealers = r.List("dealer");
			var matching = store.BindRequests.Where(b => MaySee(u, b)
				&& (string.IsNullOrEmpty(contains) || Has(b.SerialNumber, contains) || Has(b.Model, contains) || Has(PersonName(u, b.Applicant), contains))
				// The filter's dealer is typed text: a dealer's code or part of its name.
				&& (In(dealers, b.DealerCode) || dealers.Any(d => Has(store.DealerName(u, b.DealerCode), d))))
				.OrderByDescending(b => b.RequestDate).ThenByDescending(b => b.Id).ToList();
			var status = r.Str("status");
			var listed = matching.Where(b => string.IsNullOrEmpty(status) || b.Status == status).ToList();
			return Ok(new
			{
				amount = listed.Count,
				waitApproveAmount = matching.Count(b => b.Status == "30"),
				approvedAmount = matching.Count(b => b.Status == "10"),
				rejectAmount = matching.Count(b => b.Status == "20"),
				data = Page(listed, r).Select(b => new
				{
					id = b.Id,
					serialNumber = b.SerialNumber,
					model = b.Model,
					approvalStatus = ApprovalText(u, b.Status),
					applicant = PersonName(u, b.Applicant),
					requestDate = b.RequestDate,
				}).ToList(),
			});
		});

		On("GET", "/BindRequest/GetBindRequestById", (u, r, c) =>
		{
			var b = store.BindRequests.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == r.Str("id"));
			if (b == null || !MaySee(u, b))
				return Fail(0, "Bind request " + r.Str("id") + " was not found.");
			var applicant = store.UserByLogin(b.Applicant);
			return Ok(new
			{
				id = b.Id,
				dealer = store.DealerName(u, b.DealerCode),
				serialNumber = b.SerialNumber,
				model = b.Model,
				nameNote = b.NameNote,
				equipmentType = Store.Name(u, store.Categories, b.EquipmentType),
				orderType = b.OrderType,
				organization = applicant == null ? null : store.DealerName(u, applicant.MainDealer) ?? applicant.CustomerBelonged,
				boundStatus = store.BySerial(b.SerialNumber)?.Bound ?? false,
				purchasingDate = b.PurchasingDate,
				industry = Store.Name(u, store.Industries, b.IndustryCode),
				secondHand = b.SecondHand,
				previousDealer = store.DealerName(u, b.PreviousDealerCode),
				applicant = PersonName(u, b.Applicant),
				approvalType = u.T("绑定", b.ApprovalType),
				requestDate = b.RequestDate,
				approvalStatus = ApprovalText(u, b.Status),
				approverTel = store.ApproverTel,
				administratorTel = store.AdministratorTel,
				approver = b.Approver,
				approvalDate = b.ApprovalDate,
				comments = b.Comments,
			});
		});

		// A new request waits for review ("30"). The type may come as code or as its shown name.
		On("POST", "/BindRequest/CreateBindRequest", (u, r, c) =>
		{
			var e = store.BySerial(r.Str("serialNumber"));
			if (e == null)
				return Fail(0, "Equipment " + r.Str("serialNumber") + " was not found.");
			if (e.Bound)
				return Fail(4009, "Equipment " + e.SerialNumber + " has been bound.");
			if (store.BindRequests.Any(b => b.SerialNumber == e.SerialNumber && b.Status == "30"))
				return Fail(4010, "A bind request for " + e.SerialNumber + " is waiting for review.");
			var type = r.Str("equipmentType");
			var dealer = string.IsNullOrEmpty(r.Str("dealer")) ? e.DealerCode : r.Str("dealer");
			if (store.Dealer(dealer) == null)
				return Fail(0, "Unknown dealer " + dealer + ".");
			store.BindRequests.Add(new BindReq
			{
				Id = store.BindRequests.Count == 0 ? 1 : store.BindRequests.Max(b => b.Id) + 1,
				SerialNumber = e.SerialNumber,
				DealerCode = dealer,
				Model = r.Str("model"),
				EquipmentType = store.Categories.FirstOrDefault(x => x.Value == type || x.En == type || x.Cn == type)?.Value ?? store.Model(e.Model)?.Type,
				NameNote = r.Str("nameNote"),
				OrderType = r.Str("orderType"),
				IndustryCode = r.Str("industry"),
				PurchasingDate = r.Date("purchasingDate"),
				SecondHand = r.Bool("secondHand"),
				PreviousDealerCode = r.Str("previousDealer"),
				Applicant = u.UserLoginName,
				RequestDate = Store.Now(),
				Status = "30",
			});
			return Ok(true);
		});

		On("POST", "/BindRequest/UnbindRequest", (u, r, c) =>
		{
			var e = store.BySerial(r.Str("serialNumber"));
			if (e == null || !store.Visible(u, e))
				return Fail(0, "Equipment " + r.Str("serialNumber") + " is not bound to you.");
			e.Bound = false;
			e.Customer = null;
			foreach (var f in store.Fences)
				f.SerialNumbers.Remove(e.SerialNumber);
			return Ok(true);
		});

		// ---- regions and lookups; type 1 (the filters) lists only the regions the user's equipment is in ----

		IResult Regions(User u, Req r, List<Item> items, string parentKey, Func<Equipment, string> codeOf)
		{
			var parent = r.Str(parentKey);
			var used = r.Int("type") == 1 ? store.VisibleEquipment(u).Select(codeOf).ToHashSet() : null;
			return Ok(items.Where(i => (parentKey == null || i.Parent == parent) && (used == null || used.Contains(i.Value)))
				.Select(i => Select(i.Value, u.T(i.Cn, i.En))).ToList());
		}

		On("GET", "/Region/GetNationList", (u, r, c) => Regions(u, r, store.Nations, null, e => e.NationCode));
		On("GET", "/Region/GetProvincesList", (u, r, c) => Regions(u, r, store.Provinces, "nationCode", e => e.ProvinceId));
		On("GET", "/Region/GetCitysList", (u, r, c) => Regions(u, r, store.Cities, "provinceId", e => e.CityId));
		On("GET", "/Region/GetCountiesList", (u, r, c) => Regions(u, r, store.Counties, "cityId", e => e.CountyId));

		On("GET", "/Lookup/GetIndustryList", (u, r, c) => Ok(store.Industries.Select(i => Select(i.Value, u.T(i.Cn, i.En))).ToList()));
		On("GET", "/Lookup/GetDealerList", (u, r, c) => Ok(store.Dealers.Select(d => Select(d.DealerCode, u.T(d.DealerName_CN, d.DealerName_EN))).ToList()));

		// ---- faults ----

		On("POST", "/Fault/GetFaultList", (u, r, c) =>
		{
			var sn = r.Str("serialNumber");
			var models = r.List("model");
			var types = r.List("eqptType");
			var dealers = r.List("dealer");
			var customers = r.List("customer");
			DateTime? from = r.Date("startTime"), to = Store.EndOf(r.Date("endTime"));
			var machines = store.VisibleEquipment(u).Where(e => (string.IsNullOrEmpty(sn) || Has(e.SerialNumber, sn))
				&& In(models, e.Model) && In(types, TypeOf(e)) && In(dealers, e.DealerCode) && In(customers, e.Customer))
				.Select(e => e.SerialNumber).ToHashSet();
			var faults = store.Faults.Where(f => machines.Contains(f.SerialNumber) && (from == null || f.At >= from) && (to == null || f.At <= to)).ToList();
			var groups = faults.GroupBy(f => f.SerialNumber).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).ToList();
			return Ok(new
			{
				amount = groups.Count,
				result = faults.Count,
				rows = Page(groups, r).Select(g => new { serialNumber = g.Key, serialNumberCount = g.Count() }).ToList(),
			});
		});

		On("POST", "/Fault/GetFaultListBySerialNumber", (u, r, c) =>
		{
			var serials = r.List("serialNumbers");
			var grade = r.Str("faultGrade");
			var code = r.Str("faultCode");
			DateTime? from = r.Date("startTime"), to = Store.EndOf(r.Date("endTime"));
			var machines = store.VisibleEquipment(u).Where(e => In(serials, e.SerialNumber)).ToDictionary(e => e.SerialNumber);
			var faults = store.Faults.Where(f => machines.ContainsKey(f.SerialNumber)
				&& (string.IsNullOrEmpty(grade) || f.Grade == grade) && (string.IsNullOrEmpty(code) || Has(f.Code, code))
				&& (from == null || f.At >= from) && (to == null || f.At <= to));
			int Rank(string g) => g == "高" ? 0 : g == "中" ? 1 : 2;
			var sorted = r.Str("sortBy") == "Sort by Grade"
				? faults.OrderBy(f => Rank(f.Grade)).ThenByDescending(f => f.At).ToList()
				: faults.OrderByDescending(f => f.At).ToList();
			return Ok(new
			{
				amount = sorted.Count,
				rows = Page(sorted, r).Select(f => new
				{
					serialNumber = f.SerialNumber,
					reportTime = f.At,
					faultGrade = f.Grade,
					reportLocation = store.Location(u, machines[f.SerialNumber]),
					faultCodeSPNFMI = f.Code,
					faultDescription = f.Description,
					maintenanceGuide = f.Guide,
				}).ToList(),
			});
		});

		// ---- fences (each user has his own) ----

		IEnumerable<Fence> Fences(User u) => store.Fences.Where(f => string.Equals(f.Owner, u.UserLoginName, StringComparison.OrdinalIgnoreCase));
		List<Equipment> FenceMachines(User u, Fence f) => f.SerialNumbers.Select(store.BySerial).Where(e => e != null && store.Visible(u, e)).ToList();
		object FenceItem(User u, Fence f)
		{
			var machines = FenceMachines(u, f);
			return new
			{
				fenceID = f.FenceID,
				fenceName = f.FenceName,
				fenceStatus = f.FenceStatus,
				snCount = machines.Count.ToString(CultureInfo.InvariantCulture),
				latLon = f.LatLon,
				radius = f.Radius,
				inRule = f.InRule,
				outRule = f.OutRule,
				snList = machines.Select(e => new
				{
					serialNumber = e.SerialNumber,
					status = StatusText(u, e),
					eqptType = Store.Name(u, store.Categories, TypeOf(e)),
					longitude = e.Longitude?.ToString(CultureInfo.InvariantCulture),
					latitude = e.Latitude?.ToString(CultureInfo.InvariantCulture),
				}).ToList(),
			};
		}
		bool FenceHas(User u, Fence f, string text) =>
			string.IsNullOrEmpty(text) || Has(f.FenceName, text) || f.SerialNumbers.Any(s => Has(s, text));

		On("GET", "/Fence/GetFenceList", (u, r, c) =>
			Ok(Fences(u).Where(f => FenceHas(u, f, r.Str("serialNumber"))).Select(f => FenceItem(u, f)).ToList()));

		On("POST", "/Fence/GetFenceListByModel", (u, r, c) =>
		{
			var id = r.Str("FenceId");
			var serials = r.List("serialNumbers");
			var models = r.List("model");
			var types = r.List("eqptType");
			return Ok(Fences(u).Where(f => (string.IsNullOrEmpty(id) || f.FenceID == id) && FenceHas(u, f, r.Str("contains"))
				&& (serials.Count == 0 || f.SerialNumbers.Any(s => In(serials, s)))
				&& (models.Count == 0 || FenceMachines(u, f).Any(e => In(models, e.Model)))
				&& (types.Count == 0 || FenceMachines(u, f).Any(e => In(types, TypeOf(e)))))
				.Select(f => FenceItem(u, f)).ToList());
		});

		// The fence keeps the type the app sends: a circle with its radius, else its points.
		IResult SaveFence(User u, Req r, Fence f)
		{
			var radius = string.IsNullOrWhiteSpace(r.Str("radius")) ? null : r.Str("radius");
			var latLon = r.Str("latLon");
			if (string.IsNullOrWhiteSpace(r.Str("fenceName")) || string.IsNullOrWhiteSpace(latLon))
				return Fail(0, "A fence needs a name and its points.");
			f.FenceName = r.Str("fenceName");
			f.FenceType = r.Str("fenceType");
			f.FenceStatus = r.Str("fenceStatus") ?? "0";
			f.InRule = r.Str("inRule") ?? "0";
			f.OutRule = r.Str("outRule") ?? "0";
			f.CreateTime = r.Str("createTime") ?? f.CreateTime;
			f.LatLon = latLon;
			f.Radius = radius;
			return Ok(new { fence_id = f.FenceID, status = "1", message = "success" });
		}

		IResult CreateFence(User u, Req r)
		{
			var id = (store.Fences.Select(f => int.TryParse(f.FenceID, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);
			var fence = new Fence { FenceID = id, Owner = u.UserLoginName };
			var result = SaveFence(u, r, fence);
			if (fence.LatLon != null)
				store.Fences.Add(fence);
			return result;
		}

		On("POST", "/Fence/CreateFence", (u, r, c) => CreateFence(u, r));

		On("POST", "/Fence/UpdateFence", (u, r, c) =>
		{
			var fence = Fences(u).FirstOrDefault(f => f.FenceID == r.Str("fenceID"));
			return fence == null ? Fail(0, "Fence " + r.Str("fenceID") + " was not found.") : SaveFence(u, r, fence);
		});

		On("POST", "/Fence/DeleteFence", (u, r, c) =>
		{
			var ids = r.Raw is JArray a ? a.Select(x => x.ToString().Trim()).ToHashSet() : new HashSet<string>();
			var gone = Fences(u).Where(f => ids.Contains(f.FenceID)).ToList();
			if (gone.Count == 0)
				return Fail(0, "No such fence.");
			store.Fences.RemoveAll(gone.Contains);
			return Ok(true);
		});

		On("POST", "/Fence/SetFenceSn", (u, r, c) =>
		{
			var fence = Fences(u).FirstOrDefault(f => f.FenceID == r.Str("fence_id"));
			if (fence == null)
				return Fail(0, "Fence " + r.Str("fence_id") + " was not found.");
			var machines = r.List("serialNumbers").Select(store.BySerial).ToList();
			if (machines.Any(e => e == null || !store.Visible(u, e)))
				return Fail(0, "Every serial number must be one of your machines.");
			// The sent machines join the fence's own.
			fence.SerialNumbers = fence.SerialNumbers.Concat(machines.Select(e => e.SerialNumber)).Distinct().ToList();
			return Ok(true);
		});

		// The machines that can go into a fence: the user's machines that report a position.
		// "contains" is the filter's include ("Y") or exclude ("N") choice for the serial numbers.
		On("POST", "/Fence/GetFenceEqList", (u, r, c) =>
		{
			var exclude = r.Str("contains") == "N";
			var serials = r.List("serialNumbers");
			var models = r.List("model");
			var types = r.List("eqptType");
			return Ok(store.VisibleEquipment(u).Where(e => e.Connected
				&& (serials.Count == 0 || serials.Any(s => Has(e.SerialNumber, s)) != exclude)
				&& In(models, e.Model) && In(types, TypeOf(e)))
				.Select(e => e.SerialNumber).OrderBy(s => s).ToList());
		});

		// ---- notices ----

		On("POST", "/NoticeBoard/GetNoticesBoardList", (u, r, c) =>
		{
			var types = r.List("noticeType");
			var subject = r.Str("subject");
			DateTime? createdFrom = r.Date("createDateFrom"), createdTo = Store.EndOf(r.Date("createDateTo"));
			DateTime? validFrom = r.Date("validFrom"), validTo = Store.EndOf(r.Date("validTo"));
			var list = store.Notices.Where(n => In(types, n.NoticeType) && (string.IsNullOrEmpty(subject) || Has(n.Subject, subject))
				&& (createdFrom == null || n.Created >= createdFrom) && (createdTo == null || n.Created <= createdTo)
				&& (validFrom == null || n.ValidTo >= validFrom) && (validTo == null || n.ValidTo <= validTo))
				.OrderByDescending(n => n.Created).ToList();
			return Ok(new
			{
				amount = list.Count,
				data = Page(list, r).Select(n => new
				{
					id = n.Id,
					noticeType = n.NoticeType,
					subject = n.Subject,
					createDate = n.Created.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
					validTo = n.ValidTo.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
					isRead = n.ReadBy.Contains(u.UserLoginName),
					summary = n.Summary,
				}).ToList(),
			});
		});

		// Reading a notice marks it read for the user.
		On("GET", "/NoticeBoard/GetNoticesBoardInfo", (u, r, c) =>
		{
			var n = store.Notices.FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == r.Str("id"));
			if (n == null)
				return Fail(0, "Notice " + r.Str("id") + " was not found.");
			n.ReadBy.Add(u.UserLoginName);
			return Ok(new { noticeType = n.NoticeType, subject = n.Subject, content = n.Content, createDate = n.Created, validTo = n.ValidTo });
		});

		// ---- service staff of the user's dealers ----

		object DepartmentDto(Department d) => d == null ? null : new
		{
			id = d.Id,
			departmentCode = d.DepartmentCode,
			departmentName_CN = d.DepartmentName_CN,
			departmentName_EN = d.DepartmentName_EN,
		};

		On("POST", "/ServiceMember/GetServiceMembers", (u, r, c) =>
		{
			var name = r.Str("Name");
			var onJob = r.Str("OnJob");
			var levels = r.List("Level");
			var type = r.Str("Type");
			var departments = r.List("Department");
			var list = store.Members.Where(m => u.Dealers.Contains(m.DealerCode)
				&& (string.IsNullOrEmpty(name) || Has(m.Name, name) || Has(m.CWSID, name))
				&& (string.IsNullOrEmpty(onJob) || m.OnJob == onJob) && In(levels, m.ServiceLevel)
				&& (string.IsNullOrEmpty(type) || m.PersonnelCategory == type)
				&& In(departments, m.Department.ToString(CultureInfo.InvariantCulture)))
				.OrderBy(m => m.Name).ToList();
			return Ok(new
			{
				data = Page(list, r).Select(m => new
				{
					m.CWSID,
					m.Name,
					m.PersonnelCategory,
					m.ServiceLevel,
					m.Contact,
					m.OnJob,
					m.OnboardingDate,
					m.CertificationReceivedTime,
					m.LevelEffectDate,
					m.Department,
					m.OperatableDepartment,
					LastModifyDate = (DateTime?)null,
					LastModifyByUser = (string)null,
					LastModifyByUserName = (string)null,
					m.Remark,
					MD_ServiceDepartmentDto = DepartmentDto(store.Departments.FirstOrDefault(d => d.Id == m.Department)),
				}).ToList(),
				amount = list.Count,
			});
		});

		On("GET", "/ServiceDepartment/GetCurrentServiceDepartments", (u, r, c) =>
			Ok(store.Departments.Where(d => u.Dealers.Contains(d.DealerCode)).Select(DepartmentDto).ToList()));

		// ---- e-books and service manuals: a check, then the PDF made from the request ----

		(int Code, string Message) EBookProblem(Req r)
		{
			var modelName = r.Str("machineModel");
			if (string.IsNullOrWhiteSpace(modelName))
				return (10001, "machineModel is required.");
			var model = store.Model(modelName);
			if (model == null || !model.HasEBook)
				return (10002, "There is no e-book for model " + modelName + ".");
			var e = store.BySerial(r.Str("serialNumber"));
			if (!string.IsNullOrWhiteSpace(r.Str("serialNumber")) && e != null && !string.Equals(e.Model, model.Name, StringComparison.OrdinalIgnoreCase))
				return (10002, "Serial number " + e.SerialNumber + " is not a " + model.Name + ".");
			return (0, null);
		}

		On("GET", "/EBook/CheckEBookPdf", (u, r, c) =>
		{
			var problem = EBookProblem(r);
			return problem.Code != 0 ? Fail(problem.Code, problem.Message) : Ok(1);
		});

		On("GET", "/EBook/DownloadEBookPdf", (u, r, c) =>
		{
			var problem = EBookProblem(r);
			if (problem.Code != 0)
				return Fail(10004, problem.Message, 404);
			var model = store.Model(r.Str("machineModel")).Name;
			var sn = string.IsNullOrWhiteSpace(r.Str("serialNumber")) ? "-" : r.Str("serialNumber").Trim();
			var pdf = Pages.Pdf("E-book " + model, new[]
			{
				"Machine model: " + model,
				"Serial number: " + sn,
				"Requested by: " + u.UserLoginName,
				"Made: " + Store.Now().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
			});
			return Results.File(pdf, "application/pdf", "E-Book_" + model + "_" + sn + ".pdf");
		});

		(Manual Manual, string Language, int Code, string Message) ManualFor(Req r)
		{
			if (!long.TryParse(r.Str("contentID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) || string.IsNullOrWhiteSpace(r.Str("language")))
				return (null, null, 20001, "contentID and language are required.");
			var lang = r.Str("language").Trim();
			var manual = store.ServiceManuals.FirstOrDefault(m => m.ContentID == id);
			var available = manual?.Languages.FirstOrDefault(l => string.Equals(l, lang, StringComparison.OrdinalIgnoreCase))
				?? manual?.Languages.FirstOrDefault(l => lang.Length >= 2 && l.StartsWith(lang.Substring(0, 2), StringComparison.OrdinalIgnoreCase));
			if (manual == null || available == null)
				return (null, null, 20002, "There is no service manual " + id + " in " + lang + ".");
			return (manual, available, 0, null);
		}

		On("GET", "/ServiceManual/CheckServiceManualPdf", (u, r, c) =>
		{
			var m = ManualFor(r);
			return m.Code != 0 ? Fail(m.Code, m.Message) : Ok(1);
		});

		On("GET", "/ServiceManual/DownloadServiceManualPdf", (u, r, c) =>
		{
			var m = ManualFor(r);
			if (m.Code != 0)
				return Fail(20004, m.Message, 404);
			var pdf = Pages.Pdf(m.Manual.Title, new[]
			{
				"Content id: " + m.Manual.ContentID.ToString(CultureInfo.InvariantCulture),
				"Language: " + m.Language,
				"Machine model: " + m.Manual.Model,
				"Requested by: " + u.UserLoginName,
				"Made: " + Store.Now().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
			});
			return Results.File(pdf, "application/pdf", "Service Maunual_" + m.Manual.ContentID + "_" + m.Language + ".pdf");
		});
	}

	static object DealerDto(User u, DealerInfo d) => d == null ? null : new
	{
		d.DealerCode,
		d.AccountGroup,
		DealerName = u.T(d.DealerName_CN, d.DealerName_EN),
		d.DealerName_CN,
		d.DealerName_EN,
		d.SalesOrganization,
		d.PriceDistrict,
		d.DistrictionChannel,
		d.Division,
		d.Machine,
		d.Parts,
		d.Service,
		d.ProvinceManager,
		d.RegionManager,
		d.DealerType,
	};
}
