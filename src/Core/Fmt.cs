using System;
using System.Globalization;

namespace ZALRATEC.Next.Core;

/// <summary>Français — formatage centralisé des valeurs affichées.</summary>
internal static class Fmt
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    /// <summary>Taille en octets lisible : 512 o, 1,4 Mo, 2,1 Go.</summary>
    public static string Size(long bytes)
    {
        // Binary units with a French decimal comma: 1,572,864 bytes gives "1,5 Mo", while
        // kilobytes drop the decimal.
        return bytes >= 1024L * 1024 * 1024
            ? (bytes / (1024.0 * 1024 * 1024)).ToString("0.0", Fr) + " Go"
            : bytes >= 1024 * 1024
                ? (bytes / (1024.0 * 1024)).ToString("0.0", Fr) + " Mo"
                : bytes >= 1024
                    ? (bytes / 1024.0).ToString("0", Fr) + " Ko"
                    : bytes + " o";
    }

    /// <summary>Débit lisible : "12,4 Mo/s", ou "—" si inconnu.</summary>
    public static string Speed(double bytesPerSecond)
        => bytesPerSecond > 0 ? Size((long)bytesPerSecond) + "/s" : "—";

    /// <summary>Temps restant lisible : "2 min 13 s", "45 s", "—".</summary>
    public static string Eta(TimeSpan? eta)
    {
        // Null or negative durations show a dash.
        if (eta is not { } t || t < TimeSpan.Zero) return "—";
        // Hours are not capped at a day, so 26 h 5 min shows "26 h 05 min".
        if (t.TotalHours >= 1)
            return $"{(int)t.TotalHours} h {t.Minutes:00} min";
        if (t.TotalMinutes >= 1)
            return $"{(int)t.TotalMinutes} min {t.Seconds:00} s";
        // Never shows "0 s".
        return $"{Math.Max(1, (int)t.TotalSeconds)} s";
    }

    /// <summary>Nombre avec séparateurs de milliers : "1 284".</summary>
    public static string Number(long value)
        => value.ToString("N0", Fr).Replace('\u202F', ' ').Replace('\u00A0', ' ');

    /// <summary>Date relative : "À l'instant", "Il y a 5 min", "Il y a 2 h", "Hier", "Il y a 3 jours", "14 juin 2024".</summary>
    public static string Relative(DateTimeOffset when, DateTimeOffset? now = null)
    {
        TimeSpan d = (now ?? DateTimeOffset.UtcNow) - when;
        // Future times also land here, since the difference is negative.
        if (d.TotalMinutes < 2) return "À l'instant";
        if (d.TotalHours < 1) return $"Il y a {(int)d.TotalMinutes} min";
        if (d.TotalDays < 1) return $"Il y a {(int)d.TotalHours} h";
        // Means 24 to 48 hours ago, not the previous calendar day.
        if (d.TotalDays < 2) return "Hier";
        if (d.TotalDays < 30) return $"Il y a {(int)d.TotalDays} jours";
        return when.ToLocalTime().ToString("d MMM yyyy", Fr);
    }
}
