// Stand-in for the integration server (the real one can't be reached here): the mobile_client API over data.json.
using System.Security.Cryptography;
using System.Text.Json;

namespace IntegrationServer;

public static class IntegrationServerApp
{
    public const string DefaultUrl = "http://127.0.0.1:5100";
    const int PageSize = 1;

    /// <summary>Builds (does not start) the stand-in. Args: --urls (default 127.0.0.1:5100, loopback 127.0.0.1 only),
    /// --data &lt;path&gt; (default data.json next to the assembly), --state &lt;path&gt; (users and tokens, read at start and
    /// written after each change; without it they stay in memory). Verification codes and the start line go to output.</summary>
    public static WebApplication Build(string[] args, TextWriter output)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning).AddFilter("System", LogLevel.Warning);
        var urls = builder.Configuration["urls"];
        if (string.IsNullOrWhiteSpace(urls)) builder.WebHost.UseUrls(urls = DefaultUrl);
        foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
                throw new ArgumentException($"The integration server stand-in binds to 127.0.0.1 only, not '{url}'.");

        var dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(dataPath), JsonSerializerOptions.Web)
                   ?? throw new InvalidDataException($"{dataPath} is empty.");
        var s = new State(data);
        if (s.RegistrationCodes.FirstOrDefault(c => !s.Networks.ContainsKey(c.NetworkUuid)) is { } bad)
            throw new InvalidDataException($"Registration code {bad.Code} names an unknown network {bad.NetworkUuid}.");
        var statePath = builder.Configuration["state"];
        if (statePath is not null && File.Exists(statePath)) s.Load(statePath);
        void Save() { if (statePath is not null) s.Save(statePath); }

        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() => output.WriteLine(
            $"Integration server stand-in (mobile_client API, data: {dataPath}) listening on {string.Join(", ", app.Urls)}"));
        var api = app.MapGroup("/api/0/mobile_client");

        api.MapPost("/phone/create_code/", async (HttpRequest r) =>
        {
            var phone = (await Read<PhoneBody>(r))?.Phone?.Trim();
            if (string.IsNullOrEmpty(phone)) return Err(400, "Не указан номер телефона");
            var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
            lock (s)
            {
                s.Codes[phone] = code;
                output.WriteLine($"Verification code for {phone}: {code}");
            }
            return Results.Ok(new { botUrl = $"https://t.me/biometric_stub_bot?start={NewToken()}" });
        });

        api.MapPost("/phone/confirm_code/", async (HttpRequest r) =>
        {
            var b = await Read<ConfirmBody>(r);
            var phone = b?.Phone?.Trim() ?? "";
            lock (s)
            {
                if (!s.Codes.TryGetValue(phone, out var code) || code != b?.Code?.Trim()) return Err(400, "Неверный код");
                s.Codes.Remove(phone);
                var token = NewToken();
                s.RegTokens[token] = phone;
                return Results.Ok(new { token });
            }
        });

        api.MapPost("/registration/create_user/", async (HttpRequest r) =>
        {
            var b = await Read<CreateUserBody>(r);
            lock (s)
            {
                if (!s.RegTokens.TryGetValue(r.Headers.Authorization.ToString().Trim(), out var phone))
                    return Err(401, "Недействительный токен регистрации");
                if (string.IsNullOrEmpty(b?.Password)) return Err(400, "Не указан пароль");
                var rc = s.RegistrationCodes.FirstOrDefault(c => string.Equals(c.Code, b.RegistrationCode?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (rc is null) return Err(400, "Неизвестный код регистрации");
                if (!s.Users.TryGetValue(phone, out var user)) s.Users[phone] = user = new User(phone, b.Password);
                else if (user.Networks.Any(m => Same(m.NetworkUuid, rc.NetworkUuid)))
                    return Err(400, "Пользователь уже зарегистрирован в этой сети");
                user.Networks.Add(new Membership(rc.NetworkUuid, Guid.NewGuid().ToString(), ++s.LastBiometricId, rc.EmployeeName));
                Save();
                return Results.Ok(new { message = "Пользователь создан" });
            }
        });

        api.MapPost("/token/", async (HttpRequest r) =>
        {
            var b = await Read<TokenBody>(r);
            lock (s)
            {
                if (!s.Users.TryGetValue(b?.Username?.Trim() ?? "", out var user) || user.Password != b?.Password)
                    return Err(401, "Неверный телефон или пароль");
                var (access, refresh) = (NewToken(), NewToken());
                s.Access[access] = user;
                s.Refresh[refresh] = user;
                Save();
                return Results.Ok(new { access, refresh });
            }
        });

        api.MapPost("/token/refresh/", async (HttpRequest r) =>
        {
            var refresh = (await Read<RefreshBody>(r))?.Refresh ?? "";
            lock (s)
            {
                if (!s.Refresh.TryGetValue(refresh, out var user) || !s.IsCurrent(user))
                    return Err(401, "Недействительный refresh-токен");
                var access = NewToken();
                s.Access[access] = user;
                Save();
                return Results.Ok(new { access });
            }
        });

        // Endpoints for the signed-in user: "Authorization: Bearer <access>", handled under the lock.
        void Bearer(string method, string path, Func<User, HttpRequest, IResult> handler) =>
            api.MapMethods(path, [method], (HttpRequest r) =>
            {
                var auth = r.Headers.Authorization.ToString();
                lock (s)
                    return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                           && s.Access.TryGetValue(auth[7..].Trim(), out var user) && s.IsCurrent(user)
                        ? handler(user, r)
                        : Err(401, "Требуется авторизация: токен недействителен");
            });

        Membership? Member(User u, HttpRequest r) =>
            u.Networks.FirstOrDefault(m => Same(m.NetworkUuid, r.Headers["NetworkId"].ToString().Trim()));

        Bearer("GET", "/my_roles/", (u, _) => Results.Ok(u.Networks.SelectMany(m => s.Networks[m.NetworkUuid].Roles
            .Select(role => new { role.Uuid, role.Name, role.IsMain, networkUuid = m.NetworkUuid })).ToList()));

        Bearer("GET", "/available_networks/", (u, _) => Results.Ok(u.Networks.Select(m => new
        {
            networkUuid = m.NetworkUuid, networkName = s.Networks[m.NetworkUuid].Name, m.EmployeeUuid, m.BiometricId,
            m.EmployeeName, s.Networks[m.NetworkUuid].MainPmid,
        }).ToList()));

        Bearer("GET", "/my_organizations/", (u, r) =>
        {
            if (Member(u, r) is not { } m) return Err(403, "Вы не состоите в этой сети");
            var page = 1;
            if (r.Query.ContainsKey("page") && (!int.TryParse(r.Query["page"], out page) || page < 1))
                return Err(400, "Неверный номер страницы");
            var orgs = s.Networks[m.NetworkUuid].Organizations;
            var next = page * PageSize < orgs.Count ? $"{r.Scheme}://{r.Host}{r.PathBase}{r.Path}?page={page + 1}" : null;
            return Results.Ok(new { next, results = orgs.Skip((page - 1) * PageSize).Take(PageSize).ToList() });
        });

        Bearer("POST", "/delete_account/", (u, _) =>
        {
            s.Users.Remove(u.Phone);
            Save();
            return Results.Ok(new { message = "Аккаунт удалён" });
        });

        Bearer("POST", "/block_me/", (u, r) =>
        {
            if (Member(u, r) is not { } m) return Err(400, "Вы не состоите в этой сети");
            u.Networks.Remove(m);
            Save();
            return Results.Ok(new { message = "Вы покинули сеть" });
        });

        app.MapFallback(() => Err(404, "Нет такого адреса"));
        return app;
    }

    static IResult Err(int status, string message) => Results.Json(new { message }, statusCode: status);

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));

    // Lenient body reading (any content type); a missing or malformed body gives null.
    static async Task<T?> Read<T>(HttpRequest r) where T : class
    {
        try { return await JsonSerializer.DeserializeAsync<T>(r.Body, JsonSerializerOptions.Web); }
        catch (JsonException) { return null; }
    }
}
