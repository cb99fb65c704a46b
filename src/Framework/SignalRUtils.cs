/*
 * Adds only endpoint routing to the pipeline as shared SignalR setup.
 */
namespace GALREVAN.Framework.SignalRUtils;
public static class SignalRExtensions
{
    public static IApplicationBuilder UseSignalRCommonConfig(this IApplicationBuilder app) => app.UseRouting();
}
