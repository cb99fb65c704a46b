/*
 * Adds ASP.NET Core authentication to the pipeline through one framework extension.
 */
namespace GALREVAN.Framework.ApiUtils.Middlewares;
public static class AuthenticationMiddlewareExtensions
{
    public static IApplicationBuilder UseAuthenticationMiddleware(this IApplicationBuilder app) => app.UseAuthentication();
}
