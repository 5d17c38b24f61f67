// The data calls of the web-service stand-in, under the API base of its generation. Seed items
// carry neutral names; each is rendered with the names of the generation (classic PascalCase,
// ECS camelCase) that the app's VOs read.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class Api
{
    private static readonly JsonSerializerOptions Plain = new() { PropertyNamingPolicy = null };

    // neutral name -> (classic name, ECS name)
    private static readonly Dictionary<string, (string Classic, string Ecs)> BaseNames = new()
    {
        ["id"] = ("Key", "id"), ["from"] = ("From", "begin"), ["to"] = ("To", "end"), ["description"] = ("Description", "description")
    };

    private static readonly Dictionary<string, (string Classic, string Ecs)> EventNames = new()
    {
        ["lecturerId"] = ("LecturerEsId", "lecturerId"), ["lecturerPrefixTitle"] = ("LecturerPrefixTitle", "lecturerPrefixTitle"),
        ["lecturerPrename"] = ("LecturerFirstname", "lecturerPrename"), ["lecturerSurname"] = ("LecturerSurname", "lecturerSurname"),
        ["lecturerSuffixTitle"] = ("LecturerSuffixTitle", "lecturerSuffixTitle"), ["course"] = ("CourseTitle", "course"),
        ["roomId"] = ("RoomEsId", "roomId"), ["room"] = ("RoomDescription", "room"), ["tip"] = ("NoteParticipant", "tipParticipant"),
        ["contentOne"] = ("ContentOne", "contentOne"), ["contentTwo"] = ("ContentTwo", "contentTwo")
    };

    private static readonly Dictionary<string, (string Classic, string Ecs)> OperationNames = new()
    {
        ["course"] = ("CourseTitle", "course"), ["comment"] = ("Comment", "comment"), ["facilityId"] = ("FacilityEsId", "facilityId"),
        ["facility"] = ("FacilityDisplayname", "facility"), ["trainerId"] = ("TrainerEsId", "trainerId")
    };

    private static readonly Dictionary<string, (string Classic, string Ecs)> ContactNames = new()
    {
        ["prename"] = ("Name", "prename"), ["surname"] = ("Surname", "surname"), ["phone"] = ("Phone", "phone"), ["eMail"] = ("Mail", "eMail"),
        ["zip"] = ("Postalcode", "zip"), ["city"] = ("City", "city"), ["street"] = ("Street", "street"), ["country"] = ("Country", "country")
    };

    private static readonly Dictionary<string, (string Classic, string Ecs)> FacilityNames = new()
    {
        ["id"] = ("ESID", "id"), ["linkedSubstitutionId"] = ("AdresseESID", "linkedSubstitutionId"), ["street"] = ("StrasseDienstlich", "street"),
        ["zip"] = ("PLZDienstlich", "zip"), ["city"] = ("OrtDienstlich", "city"), ["phone"] = ("TelefonDienstlich", "phone"),
        ["country"] = ("LandDienstlich", "country"), ["eMail"] = ("EMailDienstlich", "eMail"), ["homepage"] = ("Internet", "homepage")
    };

    private static JsonArray Items(Store store, string name) => store.Data.Raw[name]?.AsArray() ?? new JsonArray();

    private static JsonObject Find(Store store, string name, string id) =>
        Items(store, name).Select(n => n.AsObject()).FirstOrDefault(o => string.Equals((string)o["id"], id, StringComparison.OrdinalIgnoreCase));

    /// <summary>A copy of the item with its names in the generation's form; names without a mapping stay as they are.</summary>
    private static JsonObject Render(Store store, JsonObject item, params Dictionary<string, (string Classic, string Ecs)>[] maps)
    {
        var result = new JsonObject();
        foreach (var (key, value) in item)
        {
            var map = maps.FirstOrDefault(m => m.ContainsKey(key));
            result[map == null ? key : store.Ecs ? map[key].Ecs : map[key].Classic] = value?.DeepClone();
        }
        return result;
    }

    private static string Date(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>Turns the seed's month (0 = this month), day, time or length into from and to.</summary>
    private static JsonObject WithDates(JsonObject item)
    {
        var copy = item.DeepClone().AsObject();
        var month = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths((int)item["month"]);
        var day = month.AddDays((int)item["day"] - 1);
        DateTime from, to;
        if (item["days"] != null)
        {
            from = day;
            to = day.AddDays((int)item["days"]);
        }
        else
        {
            from = day.Add(TimeSpan.Parse((string)item["from"]));
            to = day.Add(TimeSpan.Parse((string)item["to"]));
        }
        foreach (var key in new[] { "month", "day", "days" })
            copy.Remove(key);
        copy["from"] = Date(from);
        copy["to"] = Date(to);
        return copy;
    }

    private static bool InRange(JsonObject item, string from, string to)
    {
        var start = DateTime.Parse((string)item["from"], CultureInfo.InvariantCulture);
        var end = DateTime.Parse((string)item["to"], CultureInfo.InvariantCulture);
        return (from == null || end >= DateTime.Parse(from, CultureInfo.InvariantCulture))
               && (to == null || start <= DateTime.Parse(to, CultureInfo.InvariantCulture));
    }

    private static string DisplayName(JsonObject contact) =>
        string.Join(" ", new[] { "title", "prename", "surname", "titlePostponed" }.Select(k => (string)contact?[k]).Where(s => !string.IsNullOrEmpty(s)));

    private static JsonObject RenderEvent(Store store, JsonObject seedEvent)
    {
        var item = Render(store, WithDates(seedEvent), BaseNames, EventNames);
        var hasTip = !string.IsNullOrEmpty((string)seedEvent["tip"]);
        if (store.Ecs)
        {
            item["tipAvailable"] = hasTip;
            item["lecturer"] = DisplayName(Find(store, "contacts", (string)seedEvent["lecturerId"]));
        }
        else
            item["NoteAvailablen"] = hasTip ? "1" : "0";
        item[store.Ecs ? "isAllDay" : "IsAllDay"] = "0";
        return item;
    }

    private static JsonObject RenderOperation(Store store, JsonObject seedOperation)
    {
        var item = Render(store, WithDates(seedOperation), BaseNames, OperationNames);
        var trainer = Find(store, "contacts", (string)seedOperation["trainerId"]);
        if (store.Ecs)
        {
            item["trainerPrename"] = (string)trainer?["prename"];
            item["trainerSurname"] = (string)trainer?["surname"];
            item["trainer"] = DisplayName(trainer);
            item["trainerPhone"] = (string)trainer?["phone"];
            item["trainerMail"] = (string)trainer?["eMail"];
            item["isAllDay"] = "1";
        }
        else
        {
            item["TrainerPrefixTitle"] = (string)trainer?["title"];
            item["TrainerFirstname"] = (string)trainer?["prename"];
            item["TrainerSurname"] = (string)trainer?["surname"];
            item["TrainerSuffixTitle"] = (string)trainer?["titlePostponed"];
            item["TrainerPhone"] = (string)trainer?["phone"];
            item["TrainerMail"] = (string)trainer?["eMail"];
            item["IsAllDay"] = "1";
        }
        return item;
    }

    private static JsonObject RenderAbsence(Store store, JsonObject seedAbsence)
    {
        var item = Render(store, seedAbsence.ContainsKey("month") ? WithDates(seedAbsence) : seedAbsence, BaseNames);
        var reason = Items(store, "absenceReasons").FirstOrDefault(r => (int)r["reasonId"] == (int)seedAbsence["reasonId"]);
        item["reason"] = (string)reason?["reason"];
        return item;
    }

    private static IEnumerable<JsonObject> Absences(Store store, SeedUser user) =>
        Items(store, "absences").Select(n => n.AsObject())
            .Concat(store.NewAbsences.GetValueOrDefault(user.Id) ?? new List<JsonObject>());

    private static (string Name, Func<Store, JsonObject, JsonObject> Render)[] Lists(Store store) => new (string, Func<Store, JsonObject, JsonObject>)[]
    {
        ("events", RenderEvent), ("operations", RenderOperation),
        ("practicaltrainingunits", (s, o) => Render(s, WithDates(o), BaseNames)),
        ("vacations", (s, o) => Render(s, WithDates(o), BaseNames))
    };

    private static JsonObject RenderContact(Store store, JsonObject contact)
    {
        var item = Render(store, contact, ContactNames);
        item.Remove("image");
        if (!store.Ecs)
        {
            item["PrefixTitle"] = (string)contact["title"];
            item["SuffixTitle"] = (string)contact["titlePostponed"];
        }
        return item;
    }

    private static JsonObject RenderMessage(Store store, SeedUser user, JsonObject message)
    {
        var created = Date(DateTime.Today.AddDays(-(int)message["daysAgo"]).AddHours(8));
        var attachments = new JsonArray(message["attachments"].AsArray().Select(a => (JsonNode)(store.Ecs
            ? new JsonObject { ["fileSystemId"] = (string)a["id"], ["fileName"] = (string)a["fileName"], ["size"] = AttachmentBytes(a).Length, ["checksum"] = Checksum(AttachmentBytes(a)) }
            : new JsonObject { ["Key"] = (string)a["id"], ["Name"] = (string)a["fileName"], ["Size"] = AttachmentBytes(a).Length, ["Checksum"] = Checksum(AttachmentBytes(a)) })).ToArray());
        var read = store.ReadFlags.GetValueOrDefault(user.Id + "/" + (string)message["id"]);
        var e = store.Ecs;
        return new JsonObject
        {
            [e ? "id" : "Key"] = (string)message["id"], [e ? "subject" : "Subject"] = (string)message["subject"],
            [e ? "content" : "Content"] = (string)message["content"], [e ? "senderId" : "SenderId"] = (string)message["senderId"],
            [e ? "senderName" : "Sender"] = (string)message["senderName"], [e ? "isRead" : "IsRead"] = read,
            [e ? "hasAttachment" : "HasAttachment"] = attachments.Count > 0, [e ? "isPublic" : "IsPublic"] = (bool)message["isPublic"],
            [e ? "checksum" : "Checksum"] = Checksum(Encoding.UTF8.GetBytes(message.ToJsonString())),
            [e ? "dateCreation" : "CreationDate"] = created, [e ? "lastModified" : "ChangeDate"] = created,
            [e ? "attachments" : "Attachments"] = attachments
        };
    }

    private static byte[] AttachmentBytes(JsonNode attachment) => Encoding.UTF8.GetBytes((string)attachment["text"]);

    private static string Checksum(byte[] data) => Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

    private static byte[] Image(Store store, string contactId)
    {
        if (store.ProfileImages.TryGetValue(contactId, out var uploaded))
            return uploaded.Length == 0 ? null : uploaded;
        var image = (string)Find(store, "contacts", contactId)?["image"];
        return image == null ? null : Convert.FromBase64String(image);
    }

    private static IResult Json(JsonNode value) => Results.Content(value?.ToJsonString() ?? "null", "application/json");

    private static IResult Json(object value) => Results.Json(value, Plain);

    public static void Map(WebApplication app, RouteGroupBuilder api, Store store)
    {
        // Everything under the API base wants a valid token, except the password reset.
        app.MapPost((store.Ecs ? "/api" : "/wsv2") + "/account/passwordreset", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            var user = store.FindUser((string)body["userName"]);
            if (user == null || !string.Equals(store.Mails.GetValueOrDefault(user.Id, user.EMailVerification), (string)body["mail"], StringComparison.OrdinalIgnoreCase))
                return Results.BadRequest();
            store.PasswordResets.Enqueue(user.UserName);
            return Results.Ok();
        });

        var data = api.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var user = store.Authenticate(context.HttpContext.Request);
            if (user == null)
                return Results.Unauthorized();
            context.HttpContext.Items["user"] = user;
            return await next(context);
        });
        SeedUser User(HttpContext context) => (SeedUser)context.Items["user"];

        data.MapGet("/messages", (HttpContext c) =>
            Json(new JsonArray(Items(store, "messages").Select(m => (JsonNode)RenderMessage(store, User(c), m.AsObject())).ToArray())));
        data.MapPut("/messages/{id}/read", async (HttpContext c, string id) =>
        {
            var body = await JsonNode.ParseAsync(c.Request.Body);
            if (Find(store, "messages", id) == null)
                return Results.NotFound();
            store.ReadFlags[User(c).Id + "/" + id] = (bool)body["read"];
            return Results.Ok();
        });
        data.MapGet("/messages/{id}/attachments/{key}", (string id, string key) =>
        {
            var attachment = Find(store, "messages", id)?["attachments"].AsArray().FirstOrDefault(a => (string)a["id"] == key);
            return attachment == null ? Results.NotFound() : Results.Bytes(AttachmentBytes(attachment), "application/octet-stream");
        });

        foreach (var (name, render) in Lists(store))
        {
            var seedName = name == "practicaltrainingunits" ? "practicalTrainingUnits" : name;
            data.MapGet("/" + name, (string from, string to) =>
                Json(new JsonArray(Items(store, seedName).Select(n => render(store, n.AsObject()))
                    .Where(o => InRange(o, (string)o[store.Ecs ? "begin" : "From"], (string)o[store.Ecs ? "end" : "To"], from, to))
                    .Select(o => (JsonNode)o).ToArray())));
            data.MapGet("/" + name + "/{id:guid}", (Guid id) =>
                Find(store, seedName, id.ToString()) is { } item ? Json(render(store, item)) : Results.NotFound());
        }

        data.MapGet("/absences", (HttpContext c, string from, string to) =>
            Json(new JsonArray(Absences(store, User(c)).Select(a => RenderAbsence(store, a))
                .Where(o => InRange(o, (string)o[store.Ecs ? "begin" : "From"], (string)o[store.Ecs ? "end" : "To"], from, to))
                .Select(o => (JsonNode)o).ToArray())));
        data.MapGet("/absences/{id:guid}", (HttpContext c, Guid id) =>
            Absences(store, User(c)).FirstOrDefault(a => (string)a["id"] == id.ToString()) is { } item
                ? Json(RenderAbsence(store, item)) : Results.NotFound());
        data.MapGet("/absences/reasons", () => Json(Items(store, "absenceReasons")));
        data.MapGet("/absences/period", () => Json(store.Data.Raw["absencesPeriod"]));
        data.MapPost("/absences", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            if (!int.TryParse(form["reasonId"], out var reasonId)
                || !DateTime.TryParse(form["begin"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var begin)
                || !DateTime.TryParse(form["end"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                return Results.BadRequest();
            var absence = new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["from"] = Date(begin), ["to"] = Date(end),
                ["isAllDay"] = string.Equals(form["isAllDay"], "True", StringComparison.OrdinalIgnoreCase), ["reasonId"] = reasonId,
                ["comment"] = (string)form["comment"], ["certificateName"] = (string)form["certificateName"],
                ["certificate"] = (string)form["certificate"]
            };
            store.NewAbsences.GetOrAdd(User(c).Id, _ => new List<JsonObject>()).Add(absence);
            return Results.Ok();
        });

        data.MapPost("/events/{id:guid}/participation", (HttpContext c, Guid id) =>
        {
            // Result 0 without text confirms; otherwise the text tells why not.
            if (Find(store, "events", id.ToString()) == null)
                return Json(new { text = "Your participation could not be registered.", result = 2 });
            var first = store.Participations.TryAdd(User(c).Id + "/" + id, true);
            return Json(first
                ? new { text = "", result = 0 }
                : new { text = "Your participation has already been registered.", result = 1 });
        });
        data.MapGet("/options/showusercode", () => Json(store.Data.Raw["options"]["showUserCode"]));
        data.MapGet("/options/confirmparticipation", () => Json(store.Data.Raw["options"]["confirmParticipation"]));
        data.MapGet("/options/createabsences", () => Json(store.Data.Raw["options"]["createAbsences"]));

        data.MapGet("/contact", (HttpContext c) => Find(store, "contacts", User(c).ContactId) is { } contact
            ? Json(RenderContact(store, contact)) : Results.NotFound());
        data.MapGet("/contacts/{id}", (string id) => Find(store, "contacts", id) is { } contact
            ? Json(RenderContact(store, contact)) : Results.NotFound());
        data.MapGet("/facilities/{id}", (string id) => Find(store, "facilities", id) is { } facility
            ? Json(Render(store, facility, FacilityNames)) : Results.NotFound());

        // A contact without a picture: the ECS generation answers with an empty body, the classic
        // one with 404.
        IResult ImageOf(string contactId) => Image(store, contactId) is { } image ? Results.Bytes(image, "image/png")
            : store.Ecs ? Results.Bytes(Array.Empty<byte>(), "image/png") : Results.NotFound();
        data.MapGet("/contact/profileimage", (HttpContext c) => ImageOf(User(c).ContactId));
        data.MapGet("/contacts/{id}/profileimage", (string id) => ImageOf(id));
        data.MapGet("/Kontakt/{id}/Bild", (string id) => ImageOf(id));
        data.MapGet("/Kontakt/{id}/ProfilePicture", (string id) =>
            ImageOf(store.Data.Users.FirstOrDefault(u => u.Id == id)?.ContactId ?? id));
        data.MapPost("/contact/profileimage", async (HttpContext c) =>
        {
            using var memory = new MemoryStream();
            await c.Request.Body.CopyToAsync(memory);
            if (memory.Length == 0)
                return Results.BadRequest();
            store.ProfileImages[User(c).ContactId] = memory.ToArray();
            return Results.Ok();
        });
        data.MapDelete("/contact/profileimage", (HttpContext c) =>
        {
            store.ProfileImages[User(c).ContactId] = Array.Empty<byte>();
            return Results.Ok();
        });
        data.MapGet("/contact/profileimage/changeable", (HttpContext c) => Json(!User(c).IsAdUser));

        data.MapPost("/account/password", async (HttpContext c) =>
        {
            var body = await JsonNode.ParseAsync(c.Request.Body);
            var user = User(c);
            if (store.PasswordOf(user) != (string)body["oldPassword"] || string.IsNullOrEmpty((string)body["newPassword"]))
                return Results.BadRequest();
            store.Passwords[user.Id] = (string)body["newPassword"];
            user.ChangePassword = false;
            return Results.Ok();
        });
        data.MapPost("/account/mail", async (HttpContext c) =>
        {
            var body = await JsonNode.ParseAsync(c.Request.Body);
            var user = User(c);
            if (store.PasswordOf(user) != (string)body["password"] || !((string)body["mail"] ?? "").Contains('@'))
                return Results.BadRequest();
            store.Mails[user.Id] = (string)body["mail"];
            return Results.Ok();
        });

        data.MapGet("/push/behavior", () => Json(store.Data.Raw["pushBehavior"]));
        data.MapPost("/push/registrations", (HttpContext c, JsonObject body) => Register(store, User(c), body));
        data.MapPost("/push/registration", (HttpContext c, JsonObject body) => Register(store, User(c), body));
        data.MapDelete("/push/registration", (HttpContext c, string platform, string appId, string userId, string handle) =>
            store.PushRegistrations.TryRemove(User(c).Id + "/" + handle, out _) ? Results.Ok() : Results.NotFound());
        data.MapGet("/push/verification", (HttpContext c, string handle) =>
            Json(store.PushRegistrations.ContainsKey(User(c).Id + "/" + handle)));
        data.MapGet("/push/inspection", (HttpContext c, string handle) =>
            Json(store.PushRegistrations.ContainsKey(User(c).Id + "/" + handle) ? "S2000" : "E2101"));
        data.MapPost("/push/test", (HttpContext c) =>
            Json(store.PushRegistrations.Keys.Any(k => k.StartsWith(User(c).Id + "/")) ? "S2000" : "E2101"));
    }

    private static IResult Register(Store store, SeedUser user, JsonObject body)
    {
        if (string.IsNullOrEmpty((string)body["handle"]) || (string)body["userId"] != user.Id)
            return Results.BadRequest();
        store.PushRegistrations[user.Id + "/" + (string)body["handle"]] = body;
        return Results.Ok();
    }

    private static bool InRange(JsonObject item, string start, string end, string from, string to) =>
        InRange(new JsonObject { ["from"] = start, ["to"] = end }, from, to);
}
