// Stand-in for the app's back-end: the OAuth tokens it has handed out, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Telneria.Server
{
    /// <summary>
    /// Random access and refresh tokens, each tied to a user guid. An access token lives
    /// ExpiresIn seconds; a refresh token lives until it is used, and using it gives a new pair.
    /// </summary>
    public sealed class Tokens
    {
        public sealed record Grant(string AccessToken, string RefreshToken, string UserGuid, string Login, DateTimeOffset Expires);

        private readonly object _gate = new object();
        private readonly Dictionary<string, Grant> _byAccess = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _byRefresh = new Dictionary<string, Grant>();

        /// <summary>Lifetime of new access tokens, in seconds (the "expires_in" of the answer).</summary>
        public int ExpiresIn { get; set; } = 3600;

        public Grant Issue(string userGuid, string login)
        {
            var grant = new Grant(NewToken(), NewToken(), userGuid, login, DateTimeOffset.UtcNow.AddSeconds(ExpiresIn));
            lock (_gate)
            {
                _byAccess[grant.AccessToken] = grant;
                _byRefresh[grant.RefreshToken] = grant;
            }
            return grant;
        }

        /// <summary>A new pair for a known refresh token, which is then spent; null otherwise.</summary>
        public Grant Refresh(string refreshToken)
        {
            lock (_gate)
            {
                if (refreshToken == null || !_byRefresh.Remove(refreshToken, out var old))
                    return null;
                return Issue(old.UserGuid, old.Login);
            }
        }

        /// <summary>The grant of a known access token (expired or not), or null.</summary>
        public Grant Find(string accessToken)
        {
            lock (_gate)
                return accessToken != null && _byAccess.TryGetValue(accessToken, out var g) ? g : null;
        }

        /// <summary>Makes every access token of a user (all users when null) expire now.</summary>
        public void ExpireAll(string userGuid = null)
        {
            lock (_gate)
                foreach (var g in _byAccess.Values.Where(g => userGuid == null || g.UserGuid == userGuid).ToList())
                    _byAccess[g.AccessToken] = g with { Expires = DateTimeOffset.UtcNow };
        }

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
    }
}
