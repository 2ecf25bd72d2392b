/*
 * Body formats for an HTTP request; Json is 0 and so the default.
 */
namespace ClassControl.Domain.Enums.Http;

public enum HttpContentType
{
    Json,
    Xml,
    FormUrlEncoded,
    MultipartFormData,
    TextPlain,
    Html,
    Binary
}
