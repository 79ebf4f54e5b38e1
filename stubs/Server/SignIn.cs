// Stand-in back end: sign-in and the account, in the shape of a library server (the app's ServerType
// "Library"): sign-in, the signed-in user's details, password reset, credits and the institutions.
// The users and institutions are those of data/accounts; a sign-in hands out a new token, and the
// other calls find the user by the token they carry (see Accounts.UserFrom).
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class SignIn
    {
        public static void MapSignIn(this WebApplication app, DataFolder data)
        {
            // Auth: user[login] and user[password] (or "user" as a JSON object with login and
            // password) give the user with a new token, else 401 with the error the app shows.
            app.MapPost("/users/sign_in.json", async (HttpContext context) =>
            {
                var form = await Form(context.Request);
                string login = form["user[login]"], password = form["user[password]"], user = form["user"];
                if (login == null && user != null)
                {
                    var json = JsonNode.Parse(user);
                    login = (string)json?["login"];
                    password = (string)json?["password"];
                }
                var account = Accounts.SignIn(data, login, password);
                return account == null
                    ? Error(StatusCodes.Status401Unauthorized, "Usuário ou senha inválidos.")
                    : User(data, account, Accounts.NewToken(account));
            });

            // UserInfo: the same answer as the sign-in, for the token sent.
            app.MapGet("/users/me.json", (HttpContext context) =>
            {
                var account = Accounts.UserFrom(context.Request);
                return account == null ? Unauthorized() : User(data, account, Accounts.TokenOf(context.Request));
            });

            // ResetPassword: answers only for the e-mail of a known user.
            app.MapPost("/users/password.json", async (HttpContext context) =>
            {
                var form = await Form(context.Request);
                var email = ((string)form["user[email]"] ?? (string)form["email"])?.Trim();
                var account = Accounts.Users(data).FirstOrDefault(u => string.Equals(u.Email, email, System.StringComparison.OrdinalIgnoreCase));
                return account == null
                    ? Error(StatusCodes.Status404NotFound, "E-mail não encontrado.")
                    : Json(new JsonObject { ["email"] = account.Email });
            });

            // UserCredits: the credits the token's user has left.
            app.MapGet("/users/credits.json", (HttpContext context) =>
            {
                var account = Accounts.UserFrom(context.Request);
                return account == null ? Unauthorized() : Json(new JsonObject { ["total"] = account.Credits });
            });

            // Institution: every institution.
            app.MapGet("/institutions.json", () =>
                Json(new JsonArray(Accounts.Institutions(data).Select(i => (JsonNode)InstitutionJson(i)).ToArray())));
        }

        private static async Task<IFormCollection> Form(HttpRequest request)
        {
            return request.HasFormContentType ? await request.ReadFormAsync() : new FormCollection(null);
        }

        /// <summary>
        /// The user as a library server describes it: id, name, e-mail, login, token, whether the
        /// user holds any level (subscriber), the levels, and the institution if the user has one.
        /// </summary>
        private static IResult User(DataFolder data, Account account, string token)
        {
            var user = new JsonObject
            {
                ["id"] = account.Id,
                ["name"] = account.Name,
                ["email"] = account.Email,
                ["login"] = account.Login,
                ["authentication_token"] = token,
                ["subscriber"] = account.Levels.Count > 0,
                ["levels"] = new JsonArray(account.Levels.Select(l => (JsonNode)l).ToArray()),
            };
            var institution = Accounts.Institutions(data).FirstOrDefault(i => i.Id == account.Institution);
            if (institution != null)
                user["institution"] = InstitutionJson(institution);
            return Json(user);
        }

        private static JsonObject InstitutionJson(Institution institution) => new JsonObject
        {
            ["id"] = institution.Id,
            ["system_id"] = institution.Id,
            ["name"] = institution.Name,
            ["locale"] = institution.Locale,
            ["subdomain"] = institution.Subdomain,
            ["b2c"] = institution.B2c,
        };

        private static IResult Unauthorized() => Error(StatusCodes.Status401Unauthorized, "Sessão inválida.");

        private static IResult Error(int status, string message) =>
            Results.Text(new JsonObject { ["error"] = message }.ToJsonString(), "application/json", statusCode: status);

        private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");
    }
}
