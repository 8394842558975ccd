// Stand-in for the app's servers: the in-memory store behind the stand-in server. It loads the sample data file,
// turns its relative dates into real ones when they are served, and holds the rules of every call (registration,
// verification, terms signatures, referrals). Changes are kept in memory only.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer;

public sealed class Account
{
    public string Token { get; set; }
    public string Surname { get; set; }
    public string Email { get; set; }
    public string ParentEmail { get; set; }
    public string RegistrationNumber { get; set; }
    public string BranchCode { get; set; }
    public bool IsReferralQualified { get; set; }
    public List<Signature> Signatures { get; set; } = new();
    public Battery Battery { get; set; }
    public JsonArray Scores { get; set; } = new();
    public JsonArray Mileages { get; set; } = new();
    public JsonArray Journeys { get; set; } = new();
    public JsonArray Notifications { get; set; } = new();
    public JsonArray Emails { get; set; } = new();
    public JsonArray Sms { get; set; } = new();
    public JsonObject Statistics { get; set; }
    public List<Friend> Friends { get; set; } = new();
}

public sealed class Signature
{
    public string TermsName { get; set; }
    public string Version { get; set; }
    public string SignedDate { get; set; }
}

public sealed class Battery
{
    public int Level { get; set; }
    public JsonObject LastUpdated { get; set; }
}

public sealed class Friend
{
    public string FirstName { get; set; }
    public string Surname { get; set; }
    public string MobileNumber { get; set; }
    public string Status { get; set; }
    public int ReferredDaysAgo { get; set; }
    public bool IsLearner { get; set; }
    public bool IsExisting { get; set; }
    internal DateTime ReferredOn { get; set; }
}

public sealed record PageVisit(string Token, string PageName, DateTime At);
public sealed record Logout(string Token, DateTime At);

/// <summary>A reply: HTTP status and the body to send as JSON (null for none).</summary>
public sealed record Reply(int Status, object Body);

public sealed class Store
{
    static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };
    static readonly HashSet<string> RelativeKeys = new() { "DaysAgo", "InDays", "MinutesAgo", "Time", "Format" };
    const string IsoFormat = "yyyy-MM-ddTHH:mm:sszzz";

    readonly object gate = new();
    readonly JsonObject appTerms, referral, routes, content;
    /// <summary>Each branch's contacts and opening hours, by branch code.</summary>
    public JsonObject Branches => branches;
    readonly JsonObject branches;
    readonly JsonArray vehicles;
    readonly List<Registration> pending = new();
    readonly Dictionary<string, string> codesSent = new(StringComparer.OrdinalIgnoreCase);
    readonly List<PageVisit> pages = new();
    readonly List<Logout> logouts = new();

    public string MinimumApiVersion { get; set; }
    public string CurrentApiVersion { get; set; }
    public List<Account> Accounts { get; }
    public JsonArray FeedItems { get; }
    public JsonArray NewsItems { get; }

    sealed record Registration(Account Account, string Surname, string Email, string Reg, bool IsPolicyHolder, string Code);

    Store(JsonObject root)
    {
        MinimumApiVersion = (string)root["MinimumApiVersion"] ?? "2.0";
        CurrentApiVersion = (string)root["CurrentApiVersion"] ?? MinimumApiVersion;
        appTerms = root["AppTerms"].AsObject();
        referral = root["Referral"].AsObject();
        branches = root["Branches"]?.AsObject() ?? new JsonObject();
        routes = root["Routes"]?.AsObject() ?? new JsonObject();
        content = root["Content"]?.AsObject() ?? new JsonObject();
        vehicles = root["Vehicles"]?.AsArray() ?? new JsonArray();
        FeedItems = root["FeedItems"]?.AsArray() ?? new JsonArray();
        NewsItems = root["NewsItems"]?.AsArray() ?? new JsonArray();
        Accounts = root["Accounts"].Deserialize<List<Account>>(ReadOptions);
        foreach (var friend in Accounts.SelectMany(a => a.Friends))
            friend.ReferredOn = DateTime.Today.AddDays(-friend.ReferredDaysAgo);
    }

    public static Store Load(string path) => new(JsonNode.Parse(File.ReadAllText(path)).AsObject());

    // ---- relative dates ----

    /// <summary>The real time of a relative date {"DaysAgo":n | "InDays":n | "MinutesAgo":n, "Time":"HH:mm:ss"}.</summary>
    public static DateTimeOffset When(JsonNode relative)
    {
        var o = relative.AsObject();
        if (o["MinutesAgo"] is JsonNode minutes)
        {
            var now = DateTime.Now;
            return new DateTimeOffset(now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)).AddMinutes(-(int)minutes));
        }
        var day = DateTime.Today.AddDays(-((int?)o["DaysAgo"] ?? 0) + ((int?)o["InDays"] ?? 0));
        if (o["Time"] is JsonNode time)
            day += TimeSpan.Parse((string)time, CultureInfo.InvariantCulture);
        return new DateTimeOffset(day);
    }

    public static string Iso(DateTimeOffset when) => when.ToString(IsoFormat, CultureInfo.InvariantCulture);

    static bool IsRelative(JsonObject o) =>
        o.Count > 0 && o.All(p => RelativeKeys.Contains(p.Key)) &&
        (o.ContainsKey("DaysAgo") || o.ContainsKey("InDays") || o.ContainsKey("MinutesAgo"));

    /// <summary>A copy of the node with every relative date replaced by its text (ISO 8601 unless it names a Format).</summary>
    public static JsonNode Resolve(JsonNode node) => node switch
    {
        JsonObject o when IsRelative(o) =>
            JsonValue.Create(When(o).ToString((string)o["Format"] ?? IsoFormat, CultureInfo.InvariantCulture)),
        JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(p.Key, Resolve(p.Value)))),
        JsonArray a => new JsonArray(a.Select(Resolve).ToArray()),
        _ => node?.DeepClone(),
    };

    /// <summary>Rows whose date field is at or after from (when given) and not in the future, dates resolved.</summary>
    static JsonArray Rows(JsonArray rows, string dateField, DateTimeOffset? from)
    {
        var now = DateTimeOffset.Now;
        return new JsonArray(rows
            .Where(r => { var at = When(r[dateField]); return at <= now && (from == null || at >= from); })
            .Select(Resolve).ToArray());
    }

    // ---- lookups and the version rule ----

    public Account FindByToken(string token)
    {
        if (string.IsNullOrEmpty(token)) return null;
        lock (gate) return Accounts.FirstOrDefault(a => string.Equals(a.Token, token, StringComparison.OrdinalIgnoreCase));
    }

    public static Version ParseVersion(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        text = text.Trim();
        if (int.TryParse(text, out var major)) return new Version(major, 0);
        return Version.TryParse(text, out var v) ? v : null;
    }

    // ---- registration ----

    static string Plate(string reg) => (reg ?? "").Replace(" ", "").ToUpperInvariant();
    static bool Same(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

    public Reply Register(string surname, string email, string reg, bool isPolicyHolder)
    {
        lock (gate)
        {
            var account = Accounts.FirstOrDefault(a => Same(a.Surname, surname) && Plate(a.RegistrationNumber) == Plate(reg) &&
                Same(!isPolicyHolder && a.ParentEmail != null ? a.ParentEmail : a.Email, email));
            if (account == null || string.IsNullOrWhiteSpace(email))
                return new Reply(404, "Details not found");

            var code = string.Concat(Enumerable.Range(0, 6).Select(_ => "abcdefghijklmnopqrstuvwxyz0123456789"[RandomNumberGenerator.GetInt32(36)]));
            pending.RemoveAll(r => Same(r.Email, email));
            pending.Add(new Registration(account, surname.Trim(), email.Trim(), Plate(reg), isPolicyHolder, code));
            codesSent[email.Trim()] = code;
            Console.WriteLine($"Verification code for {email.Trim()}: {code}");
            return new Reply(200, new { Status = "registrationstarted", Email = email.Trim() });
        }
    }

    /// <summary>The last verification code sent to an email address, or null.</summary>
    public string LastVerificationCode(string email)
    {
        lock (gate) return codesSent.TryGetValue(email.Trim(), out var code) ? code : null;
    }

    public Reply Verify(string surname, string email, string reg, string code)
    {
        lock (gate)
        {
            var registration = pending.FirstOrDefault(r => Same(r.Email, email) && Same(r.Surname, surname) && r.Reg == Plate(reg));
            if (registration == null)
                return new Reply(404, "No registration has been started for these details");
            if (!Same(registration.Code, code))
                return new Reply(400, "The verification code is not correct");

            pending.Remove(registration);
            var account = registration.Account;
            account.Token ??= Guid.NewGuid().ToString();
            var branch = branches[account.BranchCode ?? ""];
            return new Reply(200, new
            {
                account.Token,
                Status = "verified",
                account.BranchCode,
                SupportNumber = (string)branch?["CustomerServicesNumber"],
                RenewalNumber = (string)branch?["RenewalsNumber"],
                registration.IsPolicyHolder,
            });
        }
    }

    public void RecordLogout(Account account)
    {
        lock (gate) logouts.Add(new Logout(account.Token, DateTime.Now));
    }

    public IReadOnlyList<Logout> Logouts { get { lock (gate) return logouts.ToArray(); } }

    public void LogPage(Account account, string pageName)
    {
        lock (gate) pages.Add(new PageVisit(account.Token, pageName, DateTime.Now));
        Console.WriteLine($"Page viewed by {account.Surname}: {pageName}");
    }

    public IReadOnlyList<PageVisit> PageLog { get { lock (gate) return pages.ToArray(); } }

    // ---- driving data ----

    public JsonArray Scores(Account account, DateTime? fromDay)
    {
        lock (gate) return Rows(account.Scores, "ScoreDate", fromDay.HasValue ? new DateTimeOffset(fromDay.Value.Date) : null);
    }

    public JsonArray Mileages(Account account, DateTime? fromDay)
    {
        lock (gate) return Rows(account.Mileages, "DateTime", fromDay.HasValue ? new DateTimeOffset(fromDay.Value.Date) : null);
    }

    /// <summary>Journeys that started in the last <paramref name="days"/> days, today included, each with its route's distance.</summary>
    public JsonArray Journeys(Account account, int days)
    {
        lock (gate)
        {
            var rows = Rows(account.Journeys, "Start", new DateTimeOffset(DateTime.Today.AddDays(1 - days)));
            foreach (var row in rows.Select(r => r.AsObject()))
            {
                var route = (string)row["Route"];
                row.Remove("Route");
                row["Distance"] = RouteMiles(route).ToString("0.0", CultureInfo.InvariantCulture);
            }
            return rows;
        }
    }

    /// <summary>The route parts of one journey: {"Pt":[{"P":[{"La","Lo"}],"C","M","E"}]}, or null.</summary>
    public JsonObject JourneyParts(Account account, string journeyId, string boxId)
    {
        lock (gate)
        {
            var journey = account.Journeys.FirstOrDefault(j => (string)j["Id"] == journeyId && Same((string)j["BoxId"], boxId));
            if (journey == null || routes[(string)journey["Route"]] is not JsonArray parts) return null;
            return new JsonObject
            {
                ["Pt"] = new JsonArray(parts.Select(part => (JsonNode)new JsonObject
                {
                    ["P"] = new JsonArray(part["P"].AsArray().Select(p => (JsonNode)new JsonObject { ["La"] = p[0].DeepClone(), ["Lo"] = p[1].DeepClone() }).ToArray()),
                    ["C"] = (string)part["C"] ?? "green",
                    ["M"] = (string)part["M"] ?? "",
                    ["E"] = (bool?)part["E"] ?? false,
                }).ToArray()),
            };
        }
    }

    double RouteMiles(string route)
    {
        var points = (routes[route ?? ""]?.AsArray() ?? new JsonArray())
            .SelectMany(part => part["P"].AsArray()).Select(p => ((double)p[0], (double)p[1])).ToList();
        double miles = 0;
        for (var i = 1; i < points.Count; i++)
        {
            var (la1, lo1, la2, lo2) = (Rad(points[i - 1].Item1), Rad(points[i - 1].Item2), Rad(points[i].Item1), Rad(points[i].Item2));
            var h = Math.Pow(Math.Sin((la2 - la1) / 2), 2) + Math.Cos(la1) * Math.Cos(la2) * Math.Pow(Math.Sin((lo2 - lo1) / 2), 2);
            miles += 2 * 3958.8 * Math.Asin(Math.Sqrt(h));
        }
        return miles;
        static double Rad(double d) => d * Math.PI / 180;
    }

    /// <summary>The account's messages of one kind ("notifications", "email", "sms") sent at or after from.</summary>
    public JsonArray Messages(Account account, string kind, DateTimeOffset? from)
    {
        lock (gate) return Rows(kind switch { "email" => account.Emails, "sms" => account.Sms, _ => account.Notifications }, "Sent", from);
    }

    public JsonNode Statistics(Account account)
    {
        lock (gate) return account.Statistics == null ? null : Resolve(account.Statistics);
    }

    public object Battery(Account account)
    {
        lock (gate)
            return account.Battery == null ? null : new
            {
                BatteryLevel = account.Battery.Level.ToString(CultureInfo.InvariantCulture),
                LastUpdated = Iso(When(account.Battery.LastUpdated)),
            };
    }

    public JsonNode Contacts(Account account)
    {
        lock (gate) return branches[account.BranchCode ?? ""]?.DeepClone();
    }

    // ---- terms ----

    bool HasSigned(Account account, string name, string version) =>
        account.Signatures.Any(s => Same(s.TermsName, name) && Same(s.Version, version));

    public object Terms(Account account)
    {
        lock (gate)
            return new
            {
                AppTermsSignatureRequired = !HasSigned(account, (string)appTerms["TermsName"], (string)appTerms["Version"]),
                Version = (string)appTerms["Version"],
                TermsName = (string)appTerms["TermsName"],
                AppTermsHtml = (string)appTerms["AppTermsHtml"],
            };
    }

    public object LatestTerms()
    {
        lock (gate)
            return new { Version = (string)appTerms["Version"], AppTermsHtml = (string)appTerms["AppTermsHtml"], TermsName = (string)appTerms["TermsName"] };
    }

    public Reply Sign(Account account, string termsName, string termsVersion, string signedDate)
    {
        if (string.IsNullOrWhiteSpace(termsName) || string.IsNullOrWhiteSpace(termsVersion))
            return new Reply(400, "termsName and termsVersion are required");
        lock (gate)
        {
            if (!HasSigned(account, termsName, termsVersion))
                account.Signatures.Add(new Signature { TermsName = termsName.Trim(), Version = termsVersion.Trim(), SignedDate = signedDate });
        }
        return new Reply(200, "Terms signed");
    }

    // ---- refer a friend ----

    /// <summary>A UK mobile number as 07xxxxxxxxx, or null when it is not one.</summary>
    static string Mobile(string number)
    {
        var n = Regex.Replace(number ?? "", @"[\s\-()]", "");
        if (n.StartsWith("+44")) n = "0" + n[3..];
        else if (n.StartsWith("44") && n.Length == 12) n = "0" + n[2..];
        return Regex.IsMatch(n, @"^07\d{9}$") ? n : null;
    }

    object FriendJson(Friend f)
    {
        var validDays = (int?)referral["ValidDays"] ?? 30;
        var daysLeft = f.Status == "Pending" ? Math.Max(0, validDays - (DateTime.Today - f.ReferredOn).Days) : 0;
        return new { f.MobileNumber, f.FirstName, f.Surname, DaysToExpiry = daysLeft, f.Status, f.IsExisting, f.IsLearner };
    }

    public object FriendGroups(Account account)
    {
        lock (gate)
        {
            List<object> InStatus(string status) => account.Friends.Where(f => f.Status == status).Select(FriendJson).ToList();
            var completed = InStatus("FluxJoined").Concat(InStatus("Paid")).ToList();
            var accepted = InStatus("Accepted");
            var referred = InStatus("Pending");
            return new
            {
                IsQualified = account.IsReferralQualified,
                MoneyEarned = completed.Count * ((decimal?)referral["RewardPerFriend"] ?? 0m),
                AcceptedCount = accepted.Count,
                CompletedCount = completed.Count,
                ReferredCount = referred.Count,
                TermsSignatureRequired = !HasSigned(account, (string)referral["TermsName"], (string)referral["Version"]),
                TermsHtml = (string)referral["TermsHtml"],
                TermsVersion = (string)referral["Version"],
                TermsName = (string)referral["TermsName"],
                FriendList = account.Friends.Select(FriendJson).ToList(),
                Accepted = accepted,
                Referred = referred,
                Completed = completed,
            };
        }
    }

    public Reply ReferFriend(Account account, string surname, string mobile, string firstName, bool isLearner, bool isExisting)
    {
        var number = Mobile(mobile);
        if (number == null)
            return new Reply(400, "Please enter a valid UK mobile number");
        if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(surname))
            return new Reply(400, "Please enter your friend's first name and surname");
        lock (gate)
        {
            if (account.Friends.Any(f => Mobile(f.MobileNumber) == number))
                return new Reply(400, "This friend has already been referred");
            account.Friends.Add(new Friend
            {
                FirstName = firstName.Trim(), Surname = surname.Trim(), MobileNumber = mobile.Trim(), Status = "Pending",
                IsLearner = isLearner, IsExisting = isExisting, ReferredOn = DateTime.Today,
            });
        }
        return new Reply(200, new { IsSuccessful = true, Message = $"We have sent {firstName.Trim()} an invitation by text message", ResponseCode = "200" });
    }

    public Reply RemoveFriend(Account account, string surname, string mobile)
    {
        var number = Mobile(mobile);
        lock (gate)
        {
            var removed = account.Friends.RemoveAll(f => Same(f.Surname, surname) && number != null && Mobile(f.MobileNumber) == number);
            return removed > 0 ? new Reply(200, "Friend removed") : new Reply(404, "Friend not found");
        }
    }

    // ---- content, vehicles ----

    /// <summary>The content items of one GraphQL type (video, article, webLink, fluxFAQQuestion), dates resolved; null if unknown.</summary>
    public JsonArray Content(string type)
    {
        lock (gate) return content[type] is JsonArray items ? (JsonArray)Resolve(items) : null;
    }

    /// <summary>The DVLA record of a registration (case and spaces ignored), dates resolved; null if unknown.</summary>
    public JsonNode Vehicle(string registration)
    {
        lock (gate)
        {
            var vehicle = vehicles.FirstOrDefault(v => Plate((string)v["registrationNumber"]) == Plate(registration));
            return vehicle == null ? null : Resolve(vehicle);
        }
    }
}
