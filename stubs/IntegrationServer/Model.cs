// Stand-in for the integration server (the real one can't be reached here): data file records and in-memory state,
// kept in a state file when one is named.
using System.Text.Json;

namespace IntegrationServer;

// data.json, read with System.Text.Json web defaults (camelCase). Organizations are returned as they are.
public record DataFile(List<Network> Networks, List<RegistrationCode> RegistrationCodes);
public record Network(string Uuid, string Name, string? MainPmid, List<Role> Roles, List<Organization> Organizations);
public record Role(string Uuid, string Name, bool IsMain);
public record Organization(string Uuid, string Name, List<TerminalGroup> TerminalGroups, ConnectionSettings ConnectionSettings);
public record TerminalGroup(string Uuid, string Name, string Ssid, string? Bssid);
public record ConnectionSettings(bool OpenAttendanceOffline, string UniquePmid);
public record RegistrationCode(string Code, string NetworkUuid, string EmployeeName);

// Request bodies.
record PhoneBody(string? Phone);
record ConfirmBody(string? Phone, string? Code);
record CreateUserBody(string? Password, string? RegistrationCode);
record TokenBody(string? Username, string? Password);
record RefreshBody(string? Refresh);

// Users created at run time. Tokens point at the User object, so a deleted (or deleted and re-registered) user's
// old tokens stop working.
class User(string phone, string password)
{
    public string Phone { get; } = phone;
    public string Password { get; } = password;
    public List<Membership> Networks { get; } = [];
}

record Membership(string NetworkUuid, string EmployeeUuid, int BiometricId, string EmployeeName);

// The state file (--state): users and the tokens handed out to them (token -> phone), current users' only.
record SavedState(List<SavedUser> Users, Dictionary<string, string> Access, Dictionary<string, string> Refresh, int LastBiometricId);
record SavedUser(string Phone, string Password, List<Membership> Networks);

// All mutable state; every access happens under lock (state).
class State(DataFile data)
{
    public Dictionary<string, Network> Networks { get; } = data.Networks.ToDictionary(n => n.Uuid, StringComparer.OrdinalIgnoreCase);
    public List<RegistrationCode> RegistrationCodes { get; } = data.RegistrationCodes;
    public Dictionary<string, string> Codes { get; } = [];         // phone -> last verification code
    public Dictionary<string, string> RegTokens { get; } = [];     // registration token -> phone
    public Dictionary<string, User> Users { get; } = [];           // phone -> user
    public Dictionary<string, User> Access { get; } = [];          // access token -> user
    public Dictionary<string, User> Refresh { get; } = [];         // refresh token -> user
    public int LastBiometricId { get; set; }

    public bool IsCurrent(User u) => Users.TryGetValue(u.Phone, out var cur) && ReferenceEquals(cur, u);

    public void Load(string path)
    {
        var saved = JsonSerializer.Deserialize<SavedState>(File.ReadAllText(path), JsonSerializerOptions.Web)
                    ?? throw new InvalidDataException($"{path} is empty.");
        foreach (var u in saved.Users)
        {
            Users[u.Phone] = new User(u.Phone, u.Password);
            Users[u.Phone].Networks.AddRange(u.Networks);
        }
        foreach (var (token, phone) in saved.Access) Access[token] = Users[phone];
        foreach (var (token, phone) in saved.Refresh) Refresh[token] = Users[phone];
        LastBiometricId = saved.LastBiometricId;
    }

    public void Save(string path)
    {
        Dictionary<string, string> Tokens(Dictionary<string, User> tokens) =>
            tokens.Where(t => IsCurrent(t.Value)).ToDictionary(t => t.Key, t => t.Value.Phone);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(new SavedState(
            Users.Values.Select(u => new SavedUser(u.Phone, u.Password, u.Networks)).ToList(),
            Tokens(Access), Tokens(Refresh), LastBiometricId), JsonSerializerOptions.Web));
    }
}
