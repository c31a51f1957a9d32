// Stand-in of the community memes web API that the app calls through RestService (the URLs in
// GlobalValues). An ASP.NET Core minimal API that keeps everything in memory, behind one lock.
// Bodies are the app's JSON as Newtonsoft.Json writes it (PascalCase properties; the profile's list is
// `communityMemes`; the top 10 is `[{"Key": id, "Value": "username"}]`).
// Given MEMES_STORAGE (a storage connection string), it creates the blob container "communitymemes" at
// its start, as the real service's storage account has it. It listens where --urls says.

using ModernMemeMaker.Classes;
using System.Text;
using CloudStorageAccount = Microsoft.WindowsAzure.Storage.CloudStorageAccount;
using StorageException = Microsoft.WindowsAzure.Storage.StorageException;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
var app = builder.Build();

var storage = Environment.GetEnvironmentVariable("MEMES_STORAGE");
if (!string.IsNullOrEmpty(storage))
    await CreateMemesContainerAsync(storage);

var store = new Store();

// People
app.MapPost("/api/people/login", async (HttpRequest request) =>
{
    var (ok, person) = await Body.ReadAsync<Person>(request);
    if (!ok || person == null || string.IsNullOrEmpty(person.Username) || string.IsNullOrEmpty(person.Password))
        return Results.BadRequest();
    return store.LogIn(person);
});
app.MapGet("/api/people/profile/{id:int}", (int id) => store.Profile(id));
app.MapGet("/api/people/top10", () => store.Top10());

// Community memes
app.MapPost("/api/communitymemes/insert", async (HttpRequest request) =>
{
    var (ok, meme) = await Body.ReadAsync<CommunityMeme>(request);
    if (!ok || meme == null) return Results.BadRequest();
    return store.Insert(meme);
});
app.MapGet("/api/communitymemes/visualize/{id:int}", (int id) => store.Visualize(id));
app.MapGet("/api/communitymemes/get/{id:int}", (int id) => store.Get(id));
app.MapPost("/api/communitymemes/hot/{page:int}/{size:int}", (int page, int size) => store.Page("hot", page, size));
app.MapPost("/api/communitymemes/new/{page:int}/{size:int}", (int page, int size) => store.Page("new", page, size));
app.MapPost("/api/communitymemes/best/{page:int}/{size:int}", (int page, int size) => store.Page("best", page, size));
app.MapPost("/api/communitymemes/upvote/{id:int}", async (int id, HttpRequest request) =>
{
    var (ok, person) = await Body.ReadAsync<Person>(request);
    if (!ok || person == null) return Results.BadRequest();
    return store.Act(id, person.Id, "upvote");
});
app.MapPost("/api/communitymemes/downvote/{id:int}", async (int id, HttpRequest request) =>
{
    var (ok, person) = await Body.ReadAsync<Person>(request);
    if (!ok || person == null) return Results.BadRequest();
    return store.Act(id, person.Id, "downvote");
});

// User actions
app.MapPost("/api/useractions/get/fromlist/{userId:int}", async (int userId, HttpRequest request) =>
{
    var (ok, ids) = await Body.ReadAsync<List<int>>(request);
    if (!ok) return Results.BadRequest();
    return store.ActionsOn(userId, ids ?? new List<int>());
});

app.Run();

static async Task CreateMemesContainerAsync(string connectionString)
{
    var container = CloudStorageAccount.Parse(connectionString).CreateCloudBlobClient().GetContainerReference("communitymemes");
    for (int attempt = 1; ; attempt++)
    {
        try
        {
            await container.CreateIfNotExistsAsync();
            return;
        }
        catch (StorageException) when (attempt < 10)
        {
            await Task.Delay(500);
        }
    }
}

/// <summary>All the service's state, in memory; every member takes the one lock.</summary>
class Store
{
    readonly object gate = new object();
    readonly List<Person> people = new List<Person>();
    readonly List<CommunityMeme> memes = new List<CommunityMeme>();
    readonly List<UserAction> actions = new List<UserAction>();
    int nextPersonId = 1, nextMemeId = 1, nextActionId = 1;

    public IResult LogIn(Person given)
    {
        lock (gate)
        {
            var person = people.FirstOrDefault(p => p.Username == given.Username);
            if (person == null)
            {
                // The app has no other sign-up: an unknown username makes the account.
                person = new Person
                {
                    Id = nextPersonId++,
                    Username = given.Username,
                    Password = given.Password,
                    DateCreated = DateTime.UtcNow,
                    Status = 0,
                    IpAddress = given.IpAddress,
                };
                people.Add(person);
                return Body.Json(person);
            }
            if (person.Password != given.Password) return Results.NotFound();
            person.IpAddress = given.IpAddress ?? person.IpAddress;
            return Body.Json(person);
        }
    }

    int PointsOf(int userId) => memes.Where(m => m.OwnerId == userId).Sum(m => m.Upvotes - m.Downvotes);

    /// <summary>Users by points, most first; ties by id.</summary>
    List<Person> Ranking() => people.OrderByDescending(p => PointsOf(p.Id)).ThenBy(p => p.Id).ToList();

    public IResult Profile(int id)
    {
        lock (gate)
        {
            var person = people.FirstOrDefault(p => p.Id == id);
            if (person == null) return Results.NotFound();
            var own = memes.Where(m => m.OwnerId == id).OrderByDescending(m => m.DateUploaded).ThenByDescending(m => m.Id).ToList();
            return Body.Json(new UserProfileWrapper
            {
                UserId = id,
                Points = PointsOf(id),
                Rank = Ranking().FindIndex(p => p.Id == id) + 1,
                TotalUpvotes = own.Sum(m => m.Upvotes),
                TotalDownvotes = own.Sum(m => m.Downvotes),
                UserName = person.Username,
                communityMemes = own,
            });
        }
    }

    public IResult Top10()
    {
        lock (gate)
        {
            return Body.Json(Ranking().Take(10).Select(p => new KeyValuePair<int, string>(p.Id, p.Username)).ToList());
        }
    }

    public IResult Insert(CommunityMeme given)
    {
        lock (gate)
        {
            var owner = people.FirstOrDefault(p => p.Id == given.OwnerId);
            if (owner == null || string.IsNullOrEmpty(given.FileName)) return Results.BadRequest();
            var meme = new CommunityMeme
            {
                Id = nextMemeId++,
                OwnerId = owner.Id,
                OwnerUsername = owner.Username,
                FileName = given.FileName,
                DateUploaded = DateTime.UtcNow,
                Visualizations = 0,
                Upvotes = 0,
                Downvotes = 0,
                Status = 0,
            };
            memes.Add(meme);
            return Body.Json(meme);
        }
    }

    public IResult Get(int id)
    {
        lock (gate)
        {
            var meme = memes.FirstOrDefault(m => m.Id == id);
            return meme == null ? Results.NotFound() : Body.Json(meme);
        }
    }

    public IResult Visualize(int id)
    {
        lock (gate)
        {
            var meme = memes.FirstOrDefault(m => m.Id == id);
            if (meme == null) return Results.NotFound();
            meme.Visualizations++;
            return Body.Json(meme);
        }
    }

    public IResult Page(string order, int page, int size)
    {
        if (page < 0 || size <= 0) return Results.BadRequest();
        lock (gate)
        {
            var now = DateTime.UtcNow;
            IOrderedEnumerable<CommunityMeme> sorted = order switch
            {
                // Points per hour since upload; a fresh meme counts as a minute old.
                "hot" => memes.OrderByDescending(m => (m.Upvotes - m.Downvotes) / Math.Max((now - m.DateUploaded).TotalHours, 1.0 / 60)),
                "best" => memes.OrderByDescending(m => m.Upvotes - m.Downvotes),
                _ => memes.OrderByDescending(m => m.DateUploaded),
            };
            var list = sorted
                .ThenByDescending(m => m.DateUploaded).ThenByDescending(m => m.Id)
                .Skip(page * size).Take(size).ToList();
            return Body.Json(list);
        }
    }

    public IResult Act(int memeId, int userId, string actionText)
    {
        lock (gate)
        {
            var meme = memes.FirstOrDefault(m => m.Id == memeId);
            var person = people.FirstOrDefault(p => p.Id == userId);
            if (meme == null || person == null) return Results.NotFound();

            // An earlier action of this user on this meme is undone first.
            foreach (var earlier in actions.Where(a => a.UserId == userId && a.CommunityMemeId == memeId).ToList())
            {
                if (earlier.ActionText == "upvote") meme.Upvotes--;
                else if (earlier.ActionText == "downvote") meme.Downvotes--;
                actions.Remove(earlier);
            }

            if (actionText == "upvote") meme.Upvotes++;
            else meme.Downvotes++;
            actions.Add(new UserAction
            {
                Id = nextActionId++,
                UserId = userId,
                ActionText = actionText,
                CommunityMemeId = memeId,
                DateAction = DateTime.UtcNow,
            });
            return Body.Json(meme);
        }
    }

    public IResult ActionsOn(int userId, List<int> memeIds)
    {
        lock (gate)
        {
            var wanted = new HashSet<int>(memeIds);
            return Body.Json(actions.Where(a => a.UserId == userId && wanted.Contains(a.CommunityMemeId)).ToList());
        }
    }
}

/// <summary>JSON in and out with Newtonsoft.Json, as the app writes and reads it.</summary>
static class Body
{
    public static async Task<(bool ok, T value)> ReadAsync<T>(HttpRequest request)
    {
        string text;
        using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return (true, default);
        try
        {
            return (true, JsonConvert.DeserializeObject<T>(text));
        }
        catch (JsonException)
        {
            return (false, default);
        }
    }

    public static IResult Json(object value) =>
        Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8);
}
