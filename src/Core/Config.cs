using System.Reflection;

namespace ZALRATEC.Next.Core;

/// <summary>Version of the launcher and addresses of the services it talks to.</summary>
internal static class Config
{
    /// <summary>The informational version without the source revision that the SDK appends after '+'.</summary>
    public static string Version { get; } = typeof(Config).Assembly
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? "0.0.0";

    /// <summary>ZALRATEC_API_URL points the launcher at another API, such as the local stand-in.</summary>
    public static string ApiUrl => Environment.GetEnvironmentVariable("ZALRATEC_API_URL") is { Length: > 0 } url
        ? url
        : "https://api.zalratec.fr";

    public static bool IsLocalApi => Uri.TryCreate(ApiUrl, UriKind.Absolute, out var uri) && uri.IsLoopback;

    public static bool IsLocalGameServer => Environment.GetEnvironmentVariable("ZALRATEC_LOCAL_GAME_SERVER") == "1";
}
