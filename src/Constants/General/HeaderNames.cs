/*
 * Holds the HTTP Authorization header name as a shared string constant.
 */
namespace api.Constants.General;

public static class HeaderNames
{
    public const string Authorization = "Authorization";
}
