/*
 * Sends integration requests, adding a bearer token from TokenManager when asked. A 401 disposes
 * that answer, forces a token refresh, and sends a copy of the request once. Any other status, and
 * the second answer whatever its status, goes back to the caller unread.
 */
using System.Net;
using System.Net.Http.Headers;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.IntegrationClient.Internal;

/// <summary>
/// Sends requests, with the bearer token when asked; after a 401 it sends once more with a fresh
/// token.
/// </summary>
internal class HttpService
{
    private readonly HttpClient _client;
    private readonly TokenManager _tokenManager;

    public HttpService(HttpClient client, TokenManager tokenManager)
    {
        _client = client;
        _tokenManager = tokenManager;
    }

    public async Task<Result<HttpResponseMessage>> SendAsync(HttpRequestMessage request, bool withToken, CancellationToken cancellation = default)
    {
        // Without a token there is no retry, and exceptions from HttpClient reach the caller.
        if (!withToken)
            return await _client.SendAsync(request, cancellation);

        var token = await _tokenManager.GetAccessTokenAsync(false, cancellation);
        if (token.IsFailure)
            return Result.Failure<HttpResponseMessage>(token.Error);

        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Value);
        var response = await _client.SendAsync(request, cancellation);
        if (response.StatusCode != HttpStatusCode.Unauthorized)
            return response;

        response.Dispose();
        token = await _tokenManager.GetAccessTokenAsync(true, cancellation);
        if (token.IsFailure)
            return Result.Failure<HttpResponseMessage>(token.Error);

        // A copy is sent because HttpClient refuses to send the same HttpRequestMessage twice; the
        // copy is disposed after sending, while the response is not.
        using var retry = await CloneAsync(request);
        retry.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Value);
        return await _client.SendAsync(retry, cancellation);
    }

    private static async Task<HttpRequestMessage> CloneAsync(HttpRequestMessage request)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri);
        // This also copies the old Authorization header; SendAsync overwrites it before the retry.
        foreach (var header in request.Headers)
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

        if (request.Content is not null)
        {
            // The body is copied as raw bytes, and its content headers, such as Content-Type, are
            // carried over.
            clone.Content = new ByteArrayContent(await request.Content.ReadAsByteArrayAsync());
            foreach (var header in request.Content.Headers)
                clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        return clone;
    }
}
