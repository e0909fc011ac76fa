// Stand-in for the room server, which can't be had here: not the real one. It serves the two
// routes of PlayRoomClient's IPlayRoomApi under /api/v1 on localhost only. The rooms it knows are
// given when it starts (--Rooms demo,room2), and each uploaded chunk is written into
// <Storage>/<room>/<file name> (--Storage, "uploads" by default) at chunkNumber * chunkSize.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var rooms = (app.Configuration["Rooms"] ?? "")
    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
    .ToHashSet();
var storage = app.Configuration["Storage"] ?? "uploads";

var api = app.MapGroup("/api/v1");

api.MapGet("/rooms/{id}", (string id) => rooms.Contains(id)
    ? Results.Ok(new { id })
    : RoomNotFound(id));

api.MapPost("/rooms/{roomId}/upload", async (string roomId, HttpRequest request) =>
{
    if (!rooms.Contains(roomId))
    {
        return RoomNotFound(roomId);
    }

    var form = await request.ReadFormAsync();
    var chunkNumber = long.Parse(form["chunkNumber"].ToString());
    var chunkSize = long.Parse(form["chunkSize"].ToString());
    var fileName = Path.GetFileName(form["fileName"].ToString());
    var chunk = form.Files["file"]!;

    var folder = Directory.CreateDirectory(Path.Combine(storage, roomId));
    await using (var file = new FileStream(Path.Combine(folder.FullName, fileName), FileMode.OpenOrCreate, FileAccess.Write))
    {
        file.Seek(chunkNumber * chunkSize, SeekOrigin.Begin);
        await chunk.CopyToAsync(file);
    }

    return Results.Ok(new { data = new { file = fileName } });
});

app.Run("http://localhost:5080");

static IResult RoomNotFound(string id) => Results.NotFound(new { message = $"Кімнату Id = {id} не знайдено." });
