// Stand-in for the portal's data: the users, dealers, equipment, bind requests, faults, fences,
// notices, service staff and lookups that the portal's REST API serves, held in memory and seeded
// from seed.json; also the portal's tokens, sign-in sessions and verify codes.
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace PortalServer;

public class User
{
	public string UserLoginName { get; set; }
	public string Password { get; set; }
	public string CWSID { get; set; }
	public string UserType { get; set; }
	public bool IsCNUser { get; set; }
	public string Status { get; set; } = "Active";
	public string Language { get; set; } = "en";
	public string UserName_EN { get; set; }
	public string UserName_CN { get; set; }
	public string Mobile { get; set; }
	public string Email { get; set; }
	public string MainDealer { get; set; }
	public List<string> Dealers { get; set; } = new();
	public List<string> Permissions { get; set; } = new();
	public bool HaveLoggedApp { get; set; }
	public int TokenExpiration { get; set; } = 60;
	public int RefreshTokenExpiration { get; set; } = 1;
	public string CustomerBelonged { get; set; }
	public string JobTitle { get; set; }
	public string Department { get; set; }
	public string OperatableDepartment { get; set; }
	public string NationCode { get; set; }
	public string ProvinceId { get; set; }
	public string CityId { get; set; }
	public string CountyId { get; set; }
	public string DetailAddress { get; set; }
	public bool Zh => Language != null && Language.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
	public string T(string cn, string en) => Zh ? cn : en;
}

public class DealerInfo
{
	public string DealerCode { get; set; }
	public string AccountGroup { get; set; }
	public string DealerName_CN { get; set; }
	public string DealerName_EN { get; set; }
	public string SalesOrganization { get; set; }
	public string PriceDistrict { get; set; }
	public string DistrictionChannel { get; set; }
	public string Division { get; set; }
	public string Machine { get; set; }
	public string Parts { get; set; }
	public string Service { get; set; }
	public string ProvinceManager { get; set; }
	public string RegionManager { get; set; }
	public string DealerType { get; set; }
}

/// <summary>A lookup entry or a region; Parent is the region it lies in.</summary>
public class Item
{
	public string Value { get; set; }
	public string Parent { get; set; }
	public string En { get; set; }
	public string Cn { get; set; }
}

public class ConfigItem
{
	public string Configuration { get; set; }
	public string ConfigDesc { get; set; }
	public string ConfigurationValue { get; set; }
	public string ConfigValueDesc { get; set; }
}

public class MachineModel
{
	public string Name { get; set; }
	public string Type { get; set; }
	public bool HasEBook { get; set; }
	public List<ConfigItem> Config { get; set; } = new();
}

public class Equipment
{
	public string SerialNumber { get; set; }
	public string Model { get; set; }
	public string NameNote { get; set; }
	public string DealerCode { get; set; }
	public string Customer { get; set; }
	public bool Bound { get; set; }
	public string OrderType { get; set; }
	public DateTime? PurchasingDate { get; set; }
	public DateTime? WarrantyDate { get; set; }
	public string NationCode { get; set; }
	public string ProvinceId { get; set; }
	public string CityId { get; set; }
	public string CountyId { get; set; }
	public string PostalCode { get; set; }
	public string Address { get; set; }
	public string Contact { get; set; }
	public string IndustryCode { get; set; }
	public bool SecondHand { get; set; }
	public string PreviousDealerCode { get; set; }
	public List<string> Operators { get; set; } = new();
	public string LastEditedBy { get; set; }
	public DateTime? LastEditedTime { get; set; }
	/// <summary>Id of the telematics device; 0 when the machine has none (not connected).</summary>
	public int EqId { get; set; }
	public bool Online { get; set; }
	public string PlType { get; set; }
	public double? Latitude { get; set; }
	public double? Longitude { get; set; }
	public DateTime? LastReport { get; set; }
	public double? TotalHours { get; set; }
	public double? TodayHours { get; set; }
	public double? TodayFuel { get; set; }
	public double? TotalFuel { get; set; }
	public long? FuelPercent { get; set; }
	public string BatteryVoltage { get; set; }
	public string EngineSpeed { get; set; }
	public string CoolantTemperature { get; set; }
	public string OilPressure { get; set; }
	public bool Connected => EqId != 0;
}

public class BindReq
{
	public long Id { get; set; }
	public string SerialNumber { get; set; }
	public string DealerCode { get; set; }
	public string Model { get; set; }
	public string EquipmentType { get; set; }
	public string NameNote { get; set; }
	public string OrderType { get; set; }
	public string IndustryCode { get; set; }
	public DateTime? PurchasingDate { get; set; }
	public bool SecondHand { get; set; }
	public string PreviousDealerCode { get; set; }
	public string Applicant { get; set; }
	public DateTime RequestDate { get; set; }
	/// <summary>"30" waiting, "10" approved, "20" rejected.</summary>
	public string Status { get; set; }
	public string ApprovalType { get; set; } = "Bind";
	public string Approver { get; set; }
	public DateTime? ApprovalDate { get; set; }
	public string Comments { get; set; }
}

public class Fault
{
	public string SerialNumber { get; set; }
	public DateTime At { get; set; }
	/// <summary>高, 中 or 低, as the app sends and shows them.</summary>
	public string Grade { get; set; }
	public string Code { get; set; }
	public string Description { get; set; }
	public string Guide { get; set; }
}

public class Fence
{
	public string FenceID { get; set; }
	public string Owner { get; set; }
	public string FenceName { get; set; }
	public string FenceType { get; set; }
	public string FenceStatus { get; set; }
	public string InRule { get; set; }
	public string OutRule { get; set; }
	public string CreateTime { get; set; }
	public string LatLon { get; set; }
	public string Radius { get; set; }
	public List<string> SerialNumbers { get; set; } = new();
}

public class Notice
{
	public long Id { get; set; }
	public string NoticeType { get; set; }
	public string Subject { get; set; }
	public DateTime Created { get; set; }
	public DateTime ValidTo { get; set; }
	public string Summary { get; set; }
	public string Content { get; set; }
	public HashSet<string> ReadBy { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public class Department
{
	public long Id { get; set; }
	public string DepartmentCode { get; set; }
	public string DepartmentName_CN { get; set; }
	public string DepartmentName_EN { get; set; }
	public string DealerCode { get; set; }
}

public class Member
{
	public string CWSID { get; set; }
	public string Name { get; set; }
	public string PersonnelCategory { get; set; }
	public string ServiceLevel { get; set; }
	public string Contact { get; set; }
	public string OnJob { get; set; }
	public DateTime? OnboardingDate { get; set; }
	public DateTime? CertificationReceivedTime { get; set; }
	public DateTime? LevelEffectDate { get; set; }
	public long Department { get; set; }
	public string OperatableDepartment { get; set; }
	public string DealerCode { get; set; }
	public string Remark { get; set; }
}

public class AppVersion
{
	public string AppType { get; set; }
	public string VersionNo { get; set; }
	public string AppUrl { get; set; }
}

public class FeedbackModule
{
	public string DisplayName { get; set; }
	public string Modelname_CN { get; set; }
	public string Modelname_EN { get; set; }
	public string FunctionCode { get; set; }
	public int DisplayIndex { get; set; }
	public long? ImageId { get; set; }
	/// <summary>The permission a user needs to see the module; the function code when empty.</summary>
	public string Permission { get; set; }
}

public class Manual
{
	public long ContentID { get; set; }
	public string Title { get; set; }
	public string Model { get; set; }
	public List<string> Languages { get; set; } = new();
}

public class Client
{
	public string ClientId { get; set; }
	public string Secret { get; set; }
	public string User { get; set; }
}

public class Feedback
{
	public string User { get; set; }
	public string FunctionCode { get; set; }
	public string Text { get; set; }
	public DateTime At { get; set; }
}

/// <summary>
/// The portal's data. Every member is used under a lock on the store (the endpoints take it).
/// </summary>
public class Store
{
	public string H5Secret { get; set; }
	public string ApproverTel { get; set; }
	public string AdministratorTel { get; set; }
	public List<Client> Clients { get; set; } = new();
	public List<User> Users { get; set; } = new();
	public List<DealerInfo> Dealers { get; set; } = new();
	public List<Item> Categories { get; set; } = new();
	public List<MachineModel> Models { get; set; } = new();
	public List<Item> Industries { get; set; } = new();
	public List<Item> Nations { get; set; } = new();
	public List<Item> Provinces { get; set; } = new();
	public List<Item> Cities { get; set; } = new();
	public List<Item> Counties { get; set; } = new();
	public List<Equipment> Equipment { get; set; } = new();
	public List<BindReq> BindRequests { get; set; } = new();
	public List<Fault> Faults { get; set; } = new();
	public List<Fence> Fences { get; set; } = new();
	public List<Notice> Notices { get; set; } = new();
	public List<Department> Departments { get; set; } = new();
	public List<Member> Members { get; set; } = new();
	public List<AppVersion> AppVersions { get; set; } = new();
	public List<FeedbackModule> FeedbackModules { get; set; } = new();
	public List<Manual> ServiceManuals { get; set; } = new();
	[JsonIgnore] public List<Feedback> FeedbackReceived { get; } = new();

	/// <summary>
	/// When set, every access token issued lives this many minutes instead of the user's
	/// TokenExpiration (setting "TokenMinutes"), so a test can make tokens expire early.
	/// </summary>
	[JsonIgnore] public double? TokenMinutes { get; set; }

	/// <summary>Every line the stand-in for SMS and e-mail wrote to standard output.</summary>
	[JsonIgnore] public List<string> Sent { get; } = new();

	public static Store Load(string path)
	{
		var settings = new JsonSerializerSettings { Converters = { new SeedTimeConverter() }, DateParseHandling = DateParseHandling.None };
		return JsonConvert.DeserializeObject<Store>(File.ReadAllText(path), settings);
	}

	/// <summary>The current time to the second, without a time zone, as the portal writes times.</summary>
	public static DateTime Now()
	{
		var now = DateTime.Now;
		return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
	}

	/// <summary>
	/// Reads a date the app sent: ISO 8601 or the app's culture's own format (en-US, zh-CN).
	/// </summary>
	public static DateTime? ParseDate(string s)
	{
		if (string.IsNullOrWhiteSpace(s))
			return null;
		foreach (var culture in new[] { CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("zh-CN"), CultureInfo.GetCultureInfo("en-US") })
		{
			if (DateTime.TryParse(s, culture, DateTimeStyles.None, out var d))
				return d;
		}
		return null;
	}

	/// <summary>The end of a range: a date without a time of day covers that whole day.</summary>
	public static DateTime? EndOf(DateTime? d) => d.HasValue && d.Value.TimeOfDay == TimeSpan.Zero ? d.Value.AddDays(1).AddTicks(-1) : d;

	// ---- lookups ----

	public User UserByLogin(string login) => Users.FirstOrDefault(u => string.Equals(u.UserLoginName, login, StringComparison.OrdinalIgnoreCase));

	public DealerInfo Dealer(string code) => Dealers.FirstOrDefault(d => d.DealerCode == code);

	public string DealerName(User u, string code)
	{
		var d = Dealer(code);
		return d == null ? null : u.T(d.DealerName_CN, d.DealerName_EN);
	}

	public MachineModel Model(string name) => Models.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

	public Equipment BySerial(string sn) => Equipment.FirstOrDefault(e => string.Equals(e.SerialNumber, sn?.Trim(), StringComparison.OrdinalIgnoreCase));

	public static string Name(User u, IEnumerable<Item> items, string value)
	{
		var item = items.FirstOrDefault(i => i.Value == value);
		return item == null ? null : u.T(item.Cn, item.En);
	}

	/// <summary>County, city, province and nation of a machine as one line, in the user's language.</summary>
	public string Location(User u, Equipment e)
	{
		var parts = new[] { Name(u, Nations, e.NationCode), Name(u, Provinces, e.ProvinceId), Name(u, Cities, e.CityId), Name(u, Counties, e.CountyId) }
			.Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
		if (!u.Zh)
			parts.Reverse();
		return parts.Count == 0 ? null : string.Join(u.Zh ? "" : ", ", parts);
	}

	/// <summary>A machine the user manages: bound, and sold by one of the user's dealers or owned by the user.</summary>
	public bool Visible(User u, Equipment e) =>
		e.Bound && (u.Dealers.Contains(e.DealerCode) || string.Equals(e.Customer, u.UserLoginName, StringComparison.OrdinalIgnoreCase));

	public IEnumerable<Equipment> VisibleEquipment(User u) => Equipment.Where(e => Visible(u, e));

	/// <summary>A machine counts as faulty while it has a fault reported in the last seven days.</summary>
	public bool HasRecentFault(Equipment e) => Faults.Any(f => f.SerialNumber == e.SerialNumber && f.At >= Now().AddDays(-7));

	// ---- tokens and sessions ----

	class Grant
	{
		public User User;
		public DateTime Expires;
	}

	readonly Dictionary<string, Grant> accessTokens = new();
	readonly Dictionary<string, Grant> refreshTokens = new();
	readonly Dictionary<string, User> signInSessions = new();
	readonly Dictionary<string, User> signInCodes = new();
	readonly Dictionary<string, (User User, string Code)> verifyCodes = new();
	readonly Dictionary<string, (User User, string Email)> emailChanges = new();
	readonly Dictionary<string, (User User, string FunctionCode, string Flag)> feedbackTickets = new();

	public static string NewId() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_').TrimEnd('=');

	public string IssueAccessToken(User u)
	{
		var token = NewId();
		accessTokens[token] = new Grant { User = u, Expires = DateTime.Now.AddMinutes(TokenMinutes ?? u.TokenExpiration) };
		return token;
	}

	public (string Access, string Refresh) IssueTokens(User u)
	{
		var refresh = NewId();
		refreshTokens[refresh] = new Grant { User = u, Expires = DateTime.Now.AddDays(u.RefreshTokenExpiration) };
		return (IssueAccessToken(u), refresh);
	}

	/// <summary>The user of a live access token, or null when it is unknown or has expired.</summary>
	public User UserByToken(string token) =>
		token != null && accessTokens.TryGetValue(token, out var g) && g.Expires > DateTime.Now ? g.User : null;

	/// <summary>The user a token was issued to, whatever its age (the web pages' session cookie).</summary>
	public User UserByIssuedToken(string token) => token != null && accessTokens.TryGetValue(token, out var g) ? g.User : null;

	/// <summary>A new access token for a live refresh token, or null.</summary>
	public string Refresh(string refreshToken) =>
		refreshToken != null && refreshTokens.TryGetValue(refreshToken, out var g) && g.Expires > DateTime.Now ? IssueAccessToken(g.User) : null;

	public string StartSignInSession(User u)
	{
		var id = NewId();
		signInSessions[id] = u;
		return id;
	}

	public User SignInSession(string id) => id != null && signInSessions.TryGetValue(id, out var u) ? u : null;

	public void EndSignInSession(string id)
	{
		if (id != null)
			signInSessions.Remove(id);
	}

	/// <summary>A one-time code that the sign-in callback exchanges for the user's tokens.</summary>
	public string NewSignInCode(User u)
	{
		var code = NewId();
		signInCodes[code] = u;
		return code;
	}

	public User TakeSignInCode(string code) => code != null && signInCodes.Remove(code, out var u) ? u : null;

	/// <summary>A random 6-digit code for a phone number or an e-mail address, written as one line to standard output.</summary>
	public void SendVerifyCode(User u, string channel, string target)
	{
		var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
		verifyCodes[u.UserLoginName + "|" + target] = (u, code);
		Write($"[{channel}] {target} code {code}");
	}

	/// <summary>True when the code is the one last sent to target for this user; a matched code is used up.</summary>
	public bool CheckVerifyCode(User u, string target, string code)
	{
		var key = u.UserLoginName + "|" + target;
		if (string.IsNullOrEmpty(code) || !verifyCodes.TryGetValue(key, out var sent) || sent.Code != code.Trim())
			return false;
		verifyCodes.Remove(key);
		return true;
	}

	/// <summary>Mails a confirmation link for a new address; the address changes when the link is opened.</summary>
	public void SendEmailChange(User u, string email, string confirmUrlBase)
	{
		var id = NewId();
		emailChanges[id] = (u, email);
		Write($"[mail] {email} confirm {confirmUrlBase}?id={id}");
	}

	public (User User, string Email)? TakeEmailChange(string id) => id != null && emailChanges.Remove(id, out var c) ? c : null;

	public string NewFeedbackTicket(User u, string functionCode, string flag)
	{
		var id = NewId();
		feedbackTickets[id] = (u, functionCode, flag);
		return id;
	}

	public (User User, string FunctionCode, string Flag)? FeedbackTicket(string id) => id != null && feedbackTickets.TryGetValue(id, out var t) ? t : null;

	void Write(string line)
	{
		Sent.Add(line);
		Console.WriteLine(line);
	}
}

/// <summary>
/// Reads seed times: "-3d", "+30d", "-1d6h", "-20m" count from now; anything else is a plain date.
/// </summary>
class SeedTimeConverter : JsonConverter
{
	public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		var s = reader.Value?.ToString();
		if (string.IsNullOrEmpty(s))
			return objectType == typeof(DateTime) ? DateTime.MinValue : null;
		if (s[0] != '-' && s[0] != '+')
			return DateTime.Parse(s, CultureInfo.InvariantCulture);
		int sign = s[0] == '-' ? -1 : 1;
		var t = Store.Now();
		foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(s, @"(\d+(?:\.\d+)?)([dhm])"))
		{
			double n = sign * double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
			t = m.Groups[2].Value switch { "d" => t.AddDays(n), "h" => t.AddHours(n), _ => t.AddMinutes(n) };
		}
		return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
}
