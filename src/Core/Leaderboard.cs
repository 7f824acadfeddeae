namespace ZALRATEC.Next.Core;

/// <summary>Classement saisonnier.</summary>
internal sealed record Leaderboard(List<LeaderEntry> Entries, string Season);
