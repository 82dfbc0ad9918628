/*
 * Reduces one integration API call to a Result. HttpService sends the request, and a non-success
 * status fails with the server's error message or the status line. A success body is parsed with
 * source-generated JSON metadata, checked by the optional error predicate, and passed to the
 * caller's map.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Biometric.Mobile.IntegrationClient.Internal;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.IntegrationClient.Helpers;

/// <summary>
/// Sends a request and turns the answer into a Result: a non-success answer fails with the
/// server's message, a body that the error predicate flags fails with the error mapper's text.
/// </summary>
internal class ApiResultHandler
{
    private readonly HttpService _httpService;

    public ApiResultHandler(HttpService httpService) => _httpService = httpService;

    public async Task<Result<TResult>> Handle<TResponse, TResult>(HttpRequestMessage request,
        Func<TResponse, TResult> map,
        Func<TResponse, bool>? isError,
        Func<TResponse, string>? errorMapper,
        bool withToken,
        JsonTypeInfo<TResponse> jsonTypeInfo,
        CancellationToken cancellation = default)
    {
        try
        {
            var sendResult = await _httpService.SendAsync(request, withToken, cancellation);
            if (sendResult.IsFailure)
                return Result.Failure<TResult>(sendResult.Error);

            // Disposed on every exit from here, since the body is fully read before returning.
            using var response = sendResult.Value;
            if (!response.IsSuccessStatusCode)
                return Result.Failure<TResult>(await ReadErrorAsync(response));

            var body = await response.Content.ReadFromJsonAsync(jsonTypeInfo, cancellation);
            // A JSON null body deserializes to null and fails here.
            if (body is null)
                return Result.Failure<TResult>("Empty response");

            // A success status can still carry an error; with no errorMapper, the generic text is
            // used.
            if (isError is not null && isError(body))
                return Result.Failure<TResult>(errorMapper?.Invoke(body) ?? "Server returned an error");

            return map(body);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            return Result.Failure<TResult>(ex.Message);
        }
    }

    private static async Task<string> ReadErrorAsync(HttpResponseMessage response)
    {
        try
        {
            var error = await response.Content.ReadFromJsonAsync(IntegrationJsonContext.Default.ErrorResponse);
            if (!string.IsNullOrEmpty(error?.Message))
                return error.Message;
        }
        catch (JsonException)
        {
        }

        // Fallback when the body has no message or is not JSON, for example "500 Internal Server
        // Error".
        return $"{(int)response.StatusCode} {response.ReasonPhrase}";
    }
}
