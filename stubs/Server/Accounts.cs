// Stand-in back end: the accounts. The users (with their access levels) are read from
// data/accounts/users.json; a sign-in hands out a token, and every area finds the user a request
// comes from through UserFrom.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public class Account
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// The access levels the user holds (the editions' levels decide what the user may read).
        /// </summary>
        public List<string> Levels { get; set; } = new List<string>();

        /// <summary>
        /// The id of the user's institution (data/accounts/institutions.json), if any.
        /// </summary>
        public int? Institution { get; set; }

        /// <summary>
        /// The download credits the user has left.
        /// </summary>
        public int Credits { get; set; }
    }

    public class Institution
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Locale { get; set; }
        public string Subdomain { get; set; }
        public bool B2c { get; set; }
    }

    public static class Accounts
    {
        private static List<Account> users;
        private static List<Institution> institutions;
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private static readonly ConcurrentDictionary<string, Account> tokens = new ConcurrentDictionary<string, Account>();

        public static IReadOnlyList<Account> Users(DataFolder data)
        {
            return users ??= JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(data.File(Path.Combine("accounts", "users.json"))), options);
        }

        public static IReadOnlyList<Institution> Institutions(DataFolder data)
        {
            return institutions ??= JsonSerializer.Deserialize<List<Institution>>(File.ReadAllText(data.File(Path.Combine("accounts", "institutions.json"))), options);
        }

        /// <summary>
        /// The user with this login (case aside) and password; null for a wrong one.
        /// </summary>
        public static Account SignIn(DataFolder data, string login, string password)
        {
            return Users(data).FirstOrDefault(u => string.Equals(u.Login, login?.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }

        /// <summary>
        /// A new token for the user.
        /// </summary>
        public static string NewToken(Account user)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return token;
        }

        public static void Revoke(string token) => tokens.TryRemove(token, out _);

        /// <summary>
        /// The signed-in user of a request: its token travels in the Authorization header ("Token
        /// token=…", "Bearer …" or the bare token) or in a "token" query or form value. Null when
        /// none is known.
        /// </summary>
        public static Account UserFrom(HttpRequest request)
        {
            var token = TokenOf(request);
            return token != null && tokens.TryGetValue(token, out var user) ? user : null;
        }

        public static string TokenOf(HttpRequest request)
        {
            string header = request.Headers.Authorization;
            if (!string.IsNullOrEmpty(header))
                return header.Split(new[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries).Last().Trim('"');
            if (request.Query.TryGetValue("token", out var query))
                return query;
            return request.HasFormContentType && request.Form.TryGetValue("token", out var form) ? (string)form : null;
        }
    }
}
