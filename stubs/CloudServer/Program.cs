// Stand-in for the maker's cloud server: the endpoints that EltaZa's WebApi and AnalyseDataHelper
// call, over SQLite, plus one endpoint through which a device's recordings arrive. Start it with
//   dotnet run --project stubs/CloudServer -- --urls http://127.0.0.1:5000 [--DataDir <folder>]
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
string dataDir = Path.GetFullPath(app.Configuration["DataDir"] ?? "data");
Directory.CreateDirectory(dataDir);
string connection = "Data Source=" + Path.Combine(dataDir, "cloud.db");
var json = new JsonSerializerOptions();
string[] tables = { "SYS_User", "Equipment", "CustomerEquipment", "AnalyseData" };

Exec(@"CREATE TABLE IF NOT EXISTS SYS_User (UserId TEXT PRIMARY KEY, UserCode TEXT, UserName TEXT, OpenId TEXT, IdCard TEXT, Phone TEXT, Email TEXT,
         Password TEXT, UserType INTEGER DEFAULT 0, UserStatus INTEGER, IsEnabled INTEGER, CreateTime TEXT, LastLoginTime TEXT, Note TEXT);
       CREATE TABLE IF NOT EXISTS Equipment (EquipmentId TEXT PRIMARY KEY, HospitalId TEXT, EquipmentTypeId TEXT, Producer TEXT, ProduceDate TEXT,
         DurableYears INTEGER, Mac TEXT, IDcode TEXT, SN TEXT, Batch TEXT, IsEnabled INTEGER, CreateTime TEXT, Note TEXT, Flag INTEGER, Battery INTEGER DEFAULT 0);
       CREATE TABLE IF NOT EXISTS CustomerEquipment (CustomerId TEXT, EquipmentId TEXT, DoctorId TEXT, DefaultShow INTEGER);
       CREATE TABLE IF NOT EXISTS AnalyseData (AnalyseId TEXT PRIMARY KEY, CustomerId TEXT, EquipSN TEXT, EquipmentId TEXT, DoctorId TEXT, BeginTime TEXT,
         EndTime TEXT, fileName TEXT, filePath TEXT, CreateTime TEXT, FileSize INTEGER, Flag INTEGER);");

// Users
Post("user/Login", f => Reply(true, null, First("SELECT * FROM SYS_User WHERE UserName = $a AND Password = $b", f["userName"], f["password"])));
Post("user/RegistUser", f =>
{
    if (First("SELECT * FROM SYS_User WHERE UserName = $a", f["userName"]) != null) return Reply(false, "用户名已存在");
    if (First("SELECT * FROM SYS_User WHERE Phone = $a", f["phone"]) != null) return Reply(false, "手机号已存在");
    Exec("INSERT INTO SYS_User (UserId, UserName, Password, Phone, IsEnabled, CreateTime) VALUES ($a, $b, $c, $d, 1, $e)",
        NewId(), f["userName"], f["password"], f["phone"], Now());
    return Reply(true, null);
});
Post("user/GetSYS_User", f => Reply(true, null, First("SELECT * FROM SYS_User WHERE UserId = $a", f["userId"])));

// Devices
Post("equipment/GetUserEquipments", f => Reply(true, null, Rows(@"SELECT ce.CustomerId, ce.EquipmentId, ce.DoctorId, ce.DefaultShow, e.SN, u.UserName AS CustomerName, u.Phone
    FROM CustomerEquipment ce JOIN Equipment e ON e.EquipmentId = ce.EquipmentId LEFT JOIN SYS_User u ON u.UserId = ce.CustomerId WHERE ce.CustomerId = $a", f["userId"])));
Post("equipment/GetEquipment", f => Reply(true, null, First("SELECT * FROM Equipment WHERE " + f["where"])));
Post("equipment/BindUserEquip", f =>
{
    if (First("SELECT * FROM SYS_User WHERE UserId = $a", f["userId"]) == null) return Reply(false, "用户不存在");
    if (First("SELECT * FROM Equipment WHERE SN = $a", f["sn"]) != null) return Reply(false, "设备已存在");
    string id = NewId();
    Exec("INSERT INTO Equipment (EquipmentId, SN, IsEnabled, CreateTime) VALUES ($a, $b, 1, $c)", id, f["sn"], Now());
    Exec("INSERT INTO CustomerEquipment (CustomerId, EquipmentId, DefaultShow) VALUES ($a, $b, 1)", f["userId"], id);
    return Reply(true, null);
});
Post("equipment/UpdateEquipment", f => Reply(Exec("UPDATE Equipment SET SN = $b WHERE EquipmentId = $a", f["equipmentId"], f["sn"]) == 1, null));
Post("equipment/DeleteUserEquip", f => Reply(Exec("DELETE FROM CustomerEquipment WHERE CustomerId = $a AND EquipmentId = $b", f["customerId"], f["equipmentId"]) > 0, null));

// Recordings
Post("equipment/GetAnalyseDatas", f => Reply(true, null, Rows("SELECT * FROM AnalyseData WHERE " + f["condition"] + " ORDER BY BeginTime")));
Post("equipment/GetAnalyseDataInfo", f => Reply(true, null, First("SELECT * FROM AnalyseData WHERE AnalyseId = $a", f["analyseId"])));
Post("wpf/GetModel", f => tables.Contains((string)f["table"])
    ? Reply(true, null, First("SELECT * FROM " + f["table"] + " WHERE " + f["where"]))
    : Reply(false, "unknown table"));
app.MapPost("equipment/DownAnalyseData", async (HttpRequest req) =>
{
    var f = await req.ReadFormAsync();
    var data = First("SELECT * FROM AnalyseData WHERE AnalyseId = $a", f["analyseId"]);
    if (data == null) return Results.NotFound();
    long from = long.Parse(f["currentLength"].FirstOrDefault() ?? "0");
    return Results.Bytes(ReadFrom(RecordingPath(data), from, out _));
});
app.MapPost("equipment/DownRealTimeData", async (HttpRequest req, HttpResponse res) =>
{
    var f = await req.ReadFormAsync();
    var data = First("SELECT * FROM AnalyseData WHERE AnalyseId = $a", f["analyseId"]);
    if (data == null) return Results.NotFound();
    byte[] bytes = ReadFrom(RecordingPath(data), long.Parse(f["filePosition"].FirstOrDefault() ?? "0"), out long end);
    res.Headers["FilePosition"] = end.ToString();
    return Results.Bytes(bytes);
});
app.MapPost("wpf/uploadReportFile", async (HttpRequest req) =>
{
    var f = await req.ReadFormAsync();
    IFormFile file = f.Files["file"];
    if (file == null) return Results.Json(Reply(false, "no file"), json);
    string dir = Path.Combine(dataDir, "reports", SafeName(f["userId"]));
    Directory.CreateDirectory(dir);
    using (var s = File.Create(Path.Combine(dir, SafeName(file.FileName))))
        await file.CopyToAsync(s);
    return Results.Json(Reply(true, null), json);
}).DisableAntiforgery();

// The device side: a recording arrives for an SN (multipart sn, file, recording=true|false). A new
// night becomes an AnalyseData row of the customer bound to that SN; while it is recording the
// next upload of the same file is appended, and EndTime is set once recording stops.
app.MapPost("device/upload", async (HttpRequest req) =>
{
    var f = await req.ReadFormAsync();
    IFormFile file = f.Files["file"];
    string sn = f["sn"];
    var link = First("SELECT ce.CustomerId, e.EquipmentId FROM Equipment e JOIN CustomerEquipment ce ON ce.EquipmentId = e.EquipmentId WHERE e.SN = $a", sn);
    if (file == null || link == null) return Results.Json(Reply(false, "设备未绑定"), json);
    string name = SafeName(file.FileName);
    bool recording = string.Equals(f["recording"], "true", StringComparison.OrdinalIgnoreCase);
    var data = First("SELECT * FROM AnalyseData WHERE EquipSN = $a AND fileName = $b AND EndTime IS NULL", sn, name);
    string id = data == null ? NewId() : (string)data["AnalyseId"];
    string path = Path.Combine(dataDir, "recordings", id);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using (var s = new FileStream(path, data == null ? FileMode.Create : FileMode.Append))
        await file.CopyToAsync(s);
    long size = new FileInfo(path).Length;
    if (data == null)
    {
        DateTime begin = DateTime.TryParseExact(name.Length >= 8 ? name.Substring(0, 8) : "", "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.Now;
        Exec("INSERT INTO AnalyseData (AnalyseId, CustomerId, EquipSN, EquipmentId, BeginTime, fileName, filePath, CreateTime, FileSize) VALUES ($a, $b, $c, $d, $e, $f, $g, $h, $i)",
            id, link["CustomerId"], sn, link["EquipmentId"], begin.ToString("yyyy-MM-dd HH:mm:ss"), name, SafeName(sn) + "/", Now(), size);
    }
    else
    {
        Exec("UPDATE AnalyseData SET FileSize = $b WHERE AnalyseId = $a", id, size);
    }
    if (!recording)
        Exec("UPDATE AnalyseData SET EndTime = $b WHERE AnalyseId = $a", id, Now());
    return Results.Json(Reply(true, null, First("SELECT * FROM AnalyseData WHERE AnalyseId = $a", id)), json);
}).DisableAntiforgery();

app.Run();

void Post(string route, Func<IFormCollection, object> handle)
{
    app.MapPost(route, async (HttpRequest req) => Results.Json(handle(await req.ReadFormAsync()), json));
}

object Reply(bool success, string message, object data = null) => new { Success = success, Message = message, Data = data };

string NewId() => Guid.NewGuid().ToString("N");

string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

string SafeName(string name) => Path.GetFileName((name ?? "").Replace('\\', '/'));

string RecordingPath(Dictionary<string, object> data) => Path.Combine(dataDir, "recordings", (string)data["AnalyseId"]);

byte[] ReadFrom(string path, long from, out long end)
{
    using var s = File.OpenRead(path);
    end = s.Length;
    if (from >= end) return Array.Empty<byte>();
    s.Seek(from, SeekOrigin.Begin);
    byte[] bytes = new byte[end - from];
    s.ReadExactly(bytes);
    return bytes;
}

SqliteCommand Command(SqliteConnection db, string sql, object[] values)
{
    var cmd = db.CreateCommand();
    cmd.CommandText = sql;
    for (int i = 0; i < values.Length; i++)
        cmd.Parameters.AddWithValue("$" + (char)('a' + i), values[i]?.ToString() is string v ? (object)v : DBNull.Value);
    return cmd;
}

int Exec(string sql, params object[] values)
{
    using var db = new SqliteConnection(connection);
    db.Open();
    return Command(db, sql, values).ExecuteNonQuery();
}

List<Dictionary<string, object>> Rows(string sql, params object[] values)
{
    using var db = new SqliteConnection(connection);
    db.Open();
    using var reader = Command(db, sql, values).ExecuteReader();
    var rows = new List<Dictionary<string, object>>();
    while (reader.Read())
    {
        var row = new Dictionary<string, object>();
        for (int i = 0; i < reader.FieldCount; i++)
            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        rows.Add(row);
    }
    return rows;
}

Dictionary<string, object> First(string sql, params object[] values) => Rows(sql, values).FirstOrDefault();
