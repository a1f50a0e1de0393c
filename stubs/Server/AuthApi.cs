// Stand-in for the app's backend: login, confirmation codes, passwords, profile, address lookup, resume and the NDA page.
using System.Text.Json.Nodes;

namespace CATI.Server
{
    /// <summary>
    /// Auth and profile routes. The e-mail check answers a number the app casts to RequestEnumeratorIdCodes:
    /// 1 UserFound, 2 UserDoesNotHaveAccess, 3 UserExistsButNotInvited, 4 UserNotFound, 5 UserInactive, 6 UserBlocked.
    /// </summary>
    public static class AuthApi
    {
        /// <summary>Maps the routes; <paramref name="open"/> needs no token, <paramref name="api"/> does.</summary>
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder api, Store store)
        {
            open.MapGet("api/enumerator/idcheck", (string email) =>
            {
                lock (store)
                {
                    var user = store.UserByEmail(email);
                    var code = user?.State switch
                    {
                        null => 4,
                        "NoAccess" => 2,
                        "NotInvited" => 3,
                        "Inactive" => 5,
                        "Blocked" => 6,
                        _ => 1
                    };
                    return Results.Ok(new { code, needPWReset = user != null && (user.NeedPWReset || user.Password == null) });
                }
            });

            open.MapPost("api/enumerator/confirmationcode", (JsonObject body) =>
            {
                lock (store)
                {
                    var user = store.UserByEmail(Store.Str(body, "email"));
                    if (user == null)
                    {
                        // A volunteer registering: a new interviewer account that sets its password with this code.
                        var id = store.Users.Max(u => u.Id) + 1;
                        user = new Store.User { Id = id, UserId = "U" + id, Email = Store.Str(body, "email").Trim(), State = "Invited", Roles = { "Interviewer" }, NeedGatherInfo = true, Currency = "KES" };
                        store.Users.Add(user);
                    }
                    var code = Random.Shared.Next(100000, 1000000).ToString();
                    store.Codes[user.Email] = code;
                    // This stub only writes the code to the server console and still answers "Code
                    // sent"; nothing is delivered to the address, so whoever tests the sign-up or
                    // password flow has to read the code from the console output.
                    Console.WriteLine($"Confirmation code for {user.Email}: {code}");
                    return Results.Ok(new { code = 0, message = "Code sent" });
                }
            });

            open.MapPost("api/enumerator/updatepassword", (JsonObject body) =>
            {
                lock (store)
                {
                    var user = store.UserByEmail(Store.Str(body, "email"));
                    var password = Store.Str(body, "password");
                    var given = Store.Str(body, "confirmationCode");
                    if (user == null || (!store.Codes.TryGetValue(user.Email, out var code) || code != given) && (user.RegistrationCode == null || user.RegistrationCode != given))
                    {
                        return Results.BadRequest(new { message = "Invalid ConfirmationCode" });
                    }
                    if (string.IsNullOrEmpty(password))
                    {
                        return Results.BadRequest(new { message = "Password required" });
                    }
                    store.Codes.Remove(user.Email);
                    user.RegistrationCode = null;
                    user.Password = password;
                    user.NeedPWReset = false;
                    if (user.State == "Invited" || user.State == "NotInvited")
                    {
                        user.State = "Active";
                    }
                    return Results.Ok(new { sessionToken = store.IssueToken(user), userId = user.UserId, message = "Password updated" });
                }
            });

            // Side door: a supervisor's own e-mail and password, acting as the interviewer named by backdoorEmail.
            open.MapPost("api/enumerator/login", (JsonObject body) =>
            {
                lock (store)
                {
                    var user = store.UserByEmail(Store.Str(body, "email"));
                    if (user?.Password == null || user.Password != Store.Str(body, "password"))
                    {
                        return Results.Json(new { message = "Invalid email or password" }, statusCode: 401);
                    }
                    if (user.State != "Active")
                    {
                        return Results.Json(new { message = "Account is " + user.State }, statusCode: 403);
                    }
                    var backdoor = Store.Str(body, "backdoorEmail");
                    if (!string.IsNullOrEmpty(backdoor))
                    {
                        var target = store.UserByEmail(backdoor);
                        if (!user.Roles.Contains("Interview Supervisor") || target == null)
                        {
                            return Results.Json(new { message = "Side door not allowed" }, statusCode: 403);
                        }
                        user = target;
                    }
                    return Results.Ok(new { sessionToken = store.IssueToken(user), userId = user.UserId });
                }
            });

            api.MapGet("api/enumerator/info", (HttpContext c) =>
            {
                lock (store)
                {
                    var user = Program.Me(c);
                    var info = (JsonObject)user.Profile.DeepClone();
                    info["email"] = user.Email;
                    info["userId"] = user.UserId;
                    info["id"] = user.Id;
                    info["roles"] = new JsonArray(user.Roles.Select(r => (JsonNode)r).ToArray());
                    info["currency"] = user.Currency;
                    info["needPWReset"] = user.NeedPWReset;
                    info["needGatherInfo"] = user.NeedGatherInfo;
                    info["needsNda"] = !user.NdaAccepted;
                    info["canSeeBilling"] = user.CanSeeBilling;
                    return Results.Ok(info);
                }
            });

            api.MapPost("api/enumerator/saveprofile", (HttpContext c, JsonObject body) =>
            {
                lock (store)
                {
                    var user = Program.Me(c);
                    // The app sends its EnumeratorInfo with PascalCase names; the server's own fields are dropped whatever their case.
                    var own = new[] { "email", "userId", "id", "roles", "needPWReset", "needGatherInfo", "needsNda", "canSeeBilling", "sessionToken", "isActive", "isBlacklisted" };
                    foreach (var key in body.Select(p => p.Key).Where(k => own.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList())
                    {
                        body.Remove(key);
                    }
                    user.Profile = body;
                    user.NeedGatherInfo = false;
                    return Results.Ok(new { sessionToken = store.IssueToken(user), userId = user.UserId });
                }
            });

            api.MapPost("api/enumerator/uploadresume", async (HttpContext c) =>
            {
                var (fields, fileName, data) = await UploadsApi.ReadMultipartAsync(c.Request);
                lock (store)
                {
                    var name = $"resume-{Program.Me(c).UserId}-{fileName}";
                    store.Files[name] = data;
                    Program.Me(c).Profile["resume"] = name;
                    return Results.Ok(new { code = 0, message = "Resume stored", uploadAddress = UploadsApi.Address(store, name) });
                }
            });

            // The address lookup of the profile: the places within the radius of the point, nearest first, as a map
            // service's fuzzy search answers.
            api.MapGet("api/maps/search/fuzzy", (double lat, double lon, double? radius) =>
            {
                lock (store)
                {
                    var results = store.Places
                        .Select(p => (place: p, dist: Meters(lat, lon, (double)p["lat"], (double)p["lon"])))
                        .Where(r => r.dist <= (radius ?? 5000))
                        .OrderBy(r => r.dist)
                        .Select(r => new
                        {
                            type = "Geography",
                            dist = r.dist,
                            address = new
                            {
                                country = Store.Str(r.place, "country"),
                                countryCode = Store.Str(r.place, "countryCode"),
                                countryCodeISO3 = Store.Str(r.place, "countryCodeISO3"),
                                countrySubdivision = Store.Str(r.place, "countrySubdivision"),
                                municipality = Store.Str(r.place, "municipality"),
                                freeformAddress = Store.Str(r.place, "municipality") + ", " + Store.Str(r.place, "country")
                            },
                            position = new { lat = (double)r.place["lat"], lon = (double)r.place["lon"] }
                        })
                        .ToList();
                    return Results.Ok(new { summary = new { query = $"{lat},{lon}", numResults = results.Count, totalResults = results.Count, geoBias = new { lat, lon } }, results });
                }
            });

            // The NDA page the app's web view opens; its accept link records the acceptance and shows the continue:loadApp link.
            open.MapGet("non-disclosure/acceptance/{lang}/{version}", (string lang, string enumeratorID) =>
                Results.Content($"<html><body><h1>Non-disclosure agreement ({lang})</h1><p>Survey content, respondents' answers and "
                    + "personal data stay confidential.</p><a href=\"/non-disclosure/accept?enumeratorID="
                    + Uri.EscapeDataString(enumeratorID ?? "") + "\">I accept</a></body></html>", "text/html"));
            open.MapGet("non-disclosure/accept", (string enumeratorID) =>
            {
                lock (store)
                {
                    var user = store.Users.FirstOrDefault(u => u.UserId == enumeratorID);
                    if (user == null)
                    {
                        return Results.NotFound();
                    }
                    user.NdaAccepted = true;
                    return Results.Content("<html><body><p>Accepted.</p><a href=\"continue:loadApp\">Continue</a></body></html>", "text/html");
                }
            });
            open.MapGet("privacypolicy/{lang}/{version}", (string lang) =>
                Results.Content($"<html><body><h1>Privacy policy ({lang})</h1><p>Data is used only to run surveys.</p></body></html>", "text/html"));
        }

        /// <summary>The great-circle distance in meters between two points.</summary>
        private static double Meters(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }
    }
}
