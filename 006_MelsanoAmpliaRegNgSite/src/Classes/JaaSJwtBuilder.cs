/*
 * Builds and signs a Jitsi meeting JWT. Builder creates the instance and fixes aud to "jitsi" and
 * iss to the given issuer. The fluent With methods then add top-level claims to the payload, or
 * entries to the user, features and room dictionaries. SignWith nests those dictionaries under a
 * context claim and signs the token with RS256, using the API key as kid. Every claim is added
 * with Dictionary.Add, so setting a key twice throws ArgumentException; this includes calling
 * WithDefaults and then an individual method that sets the same claim.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Melsano.AmpliaRegNg.Site.Classes;

internal class JaaSJwtBuilder
{
    /// <summary>
    /// Token lifetime used by WithDefaults: 7,200 seconds, so exp falls two hours after the current
    /// UTC time.
    /// </summary>
    public const double EXP_TIME_DELAY_SEC = 7_200D;
    /// <summary>
    /// Backdating nbf lets the token be accepted at once even by a verifier whose clock is slightly
    /// behind.
    /// </summary>
    public const double NBF_TIME_DELAY_SEC = 10D; //use 10 secs before now

    /// <summary>
    /// Claims gathered for context.user, context.features and context.room; they reach the payload
    /// only when SignWith runs.
    /// </summary>
    private readonly IDictionary<string, object> userClaims = new Dictionary<string, object>();
    private readonly IDictionary<string, object> featureClaims = new Dictionary<string, object>();
    private readonly IDictionary<string, object> roomClaims = new Dictionary<string, object>();

    private readonly JwtPayload payload = new JwtPayload();
    /// <summary>
    /// Becomes the kid header in SignWith and stays empty if WithApiKey is never called.
    /// </summary>
    private string apiKey = string.Empty;

    /**
     * Private ctor.
     */
    private JaaSJwtBuilder()
    {
    }

    /**
     * Get the builder instance.
     * @return The builder instance.
     */
    public static JaaSJwtBuilder Builder(string issuer)
    {
        // The constructor is private, so this is the only way to get a builder. aud and iss are
        // set only here.
        JaaSJwtBuilder instance = new JaaSJwtBuilder();
        instance.payload.Add("aud", "jitsi");
        instance.payload.Add("iss", issuer);
        return instance;
    }

    public JaaSJwtBuilder WithApiKey(string apiKey)
    {
        this.apiKey = apiKey;
        return this;
    }

    public JaaSJwtBuilder WithUserAvatar(string url)
    {
        userClaims.Add("avatar", url);
        return this;
    }

    public JaaSJwtBuilder WithModerator(bool isModerator)
    {
        // Moderator and feature flags are stored as the strings "true" and "false", not as JSON
        // booleans.
        userClaims.Add("moderator", isModerator ? "true" : "false");
        return this;
    }

    public JaaSJwtBuilder WithUserName(string userName)
    {
        userClaims.Add("name", userName);
        return this;
    }

    public JaaSJwtBuilder WithUserEmail(string userEmail)
    {
        userClaims.Add("email", userEmail);
        return this;
    }

    public JaaSJwtBuilder WithLiveStreamingEnabled(bool isEnabled)
    {
        featureClaims.Add("livestreaming", isEnabled ? "true" : "false");
        return this;
    }

    public JaaSJwtBuilder WithRecordingEnabled(bool isEnabled)
    {
        featureClaims.Add("recording", isEnabled ? "true" : "false");
        return this;
    }

    public JaaSJwtBuilder WithOutboundCallEnabled(bool isEnabled)
    {
        featureClaims.Add("outbound-call", isEnabled ? "true" : "false");
        return this;
    }

    public JaaSJwtBuilder WithTranscriptionEnabled(bool isEnabled)
    {
        featureClaims.Add("transcription", isEnabled ? "true" : "false");
        return this;
    }

    public JaaSJwtBuilder WithExpTime(DateTime expTime)
    {
        // A Utc DateTime converts directly, while a Local or Unspecified one is read as local time
        // before becoming Unix seconds.
        payload.Add("exp", new DateTimeOffset(expTime).ToUnixTimeSeconds());
        return this;
    }

    public JaaSJwtBuilder WithNbfTime(DateTime nbfTime)
    {
        payload.Add("nbf", new DateTimeOffset(nbfTime).ToUnixTimeSeconds());
        return this;
    }

    public JaaSJwtBuilder WithRoomName(string roomName, bool regex = false)
    {
        payload.Add("room", roomName);
        // Unlike the feature flags, regex is stored as a real boolean in the room context.
        roomClaims.Add("regex", regex);
        return this;
    }

    public JaaSJwtBuilder WithAppID(string appId)
    {
        payload.Add("sub", appId);
        return this;
    }

    public JaaSJwtBuilder WithUserId(string id)
    {
        userClaims.Add("id", id);
        return this;
    }

    /// <summary>
    /// Sets exp to now plus two hours and nbf to ten seconds ago. Every feature flag and the
    /// moderator flag are "true" only when moderator is true. Avatar, name, email, app id and API
    /// key must still be added separately. None of the claims set here can be set again on the same
    /// builder.
    /// </summary>
    public JaaSJwtBuilder WithDefaults(bool moderator, string roomName, Guid userId)
    {
        return WithExpTime(DateTime.UtcNow.AddSeconds(EXP_TIME_DELAY_SEC))
             .WithNbfTime(DateTime.UtcNow.AddSeconds(-NBF_TIME_DELAY_SEC))
             .WithLiveStreamingEnabled(moderator)
             .WithRecordingEnabled(moderator)
             .WithOutboundCallEnabled(moderator)
             .WithTranscriptionEnabled(moderator)
             .WithModerator(moderator)
             .WithRoomName(roomName)
             .WithUserId(userId.ToString());
    }

    /// <summary>
    /// Adds the context claim to the payload itself, so a second call on the same builder throws on
    /// the duplicate key. The RSA key must hold private parameters for signing to succeed.
    /// </summary>
    public string SignWith(RSA privateKey)
    {
        RsaSecurityKey key = new RsaSecurityKey(privateKey);
        // The key is converted to a JsonWebKey so it can carry the API key as KeyId, which
        // JwtHeader writes into the header as kid.
        JsonWebKey publicKey = JsonWebKeyConverter.ConvertFromRSASecurityKey(key);
        publicKey.KeyId = this.apiKey;

        var context = new Dictionary<string, object>
        {
            { "user", this.userClaims },
            { "features", this.featureClaims },
            { "room", this.roomClaims }
        };
        payload.Add("context", context);

        SigningCredentials signingCredentials = new SigningCredentials(publicKey, SecurityAlgorithms.RsaSha256);
        // The header gets alg RS256 and kid. WriteToken returns the compact
        // header.payload.signature string.
        JwtSecurityToken token = new JwtSecurityToken(new JwtHeader(signingCredentials), payload);
        var tokenHandler = new JwtSecurityTokenHandler();
        return tokenHandler.WriteToken(token);
    }
}
