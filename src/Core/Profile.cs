using System;
using System.Collections.Generic;
using System.Linq;
namespace ZALRATEC.Next.Core;

internal sealed record RankMatch(DateTimeOffset EndedAt, int Score, int Placement, int Kills);

// One competitive player's rank completion.
internal sealed record RankingSummary(
    long Top10Total, int Tier, string TierName, int RankedMatches,
    DateTimeOffset? LastMatch, List<RankMatch> Recent)
{
    /// <summary>
    /// Tier 0 maps to a line of 0 in LineFor, so an empty summary sits below every threshold.
    /// </summary>
    public static RankingSummary Empty { get; } = new(0, 0, "Unranked", 0, null, new());

    /// <summary>
    /// Wins, BestPlacement and Kills are derived only from Recent, not from RankedMatches, so they
    /// cover just the matches kept in the list.
    /// </summary>
    public int Wins => Recent.Count(m => m.Placement == 1);
    /// <summary>
    /// With no recent matches this is 0, which no real placement can be, so 0 means no best yet;
    /// Min would throw on an empty list.
    /// </summary>
    public int BestPlacement => Recent.Count == 0 ? 0 : Recent.Min(m => m.Placement);
    public int Kills => Recent.Sum(m => m.Kills);
}

// Tier boundaries for the rank-completion board.
// Silver 450,000 — Gold 700,000 — Platinum 1,125,000 — Diamond 1,500,000 —
// Royalty 2,065,000.
internal sealed record RankThresholds(
    long Silver, long Gold, long Platinum, long Diamond, long Royalty,
    long MinMatch)
{
    /// <summary>
    /// Every tier at 6 or above shares the Royalty line of 2,065,000.
    /// </summary>
    public static RankThresholds Default { get; } = new(
        Silver: 450_000, Gold: 700_000, Platinum: 1_125_000,
        Diamond: 1_500_000, Royalty: 2_065_000, MinMatch: 10);

    // Points needed to *reach* the given tier (2 and up); 0 below that.
    public long LineFor(int tier) => tier switch
    {
        2 => Silver,
        3 => Gold,
        4 => Platinum,
        5 => Diamond,
        >= 6 => Royalty,
        _ => 0,
    };
}

// Everything the launcher knows about the signed-in player: profile and
// ranking in one shape.
internal sealed record Profile(
    string Username,
    string? Role,
    string Season,
    RankingSummary Ranking,
    RankThresholds Thresholds);

internal sealed record LeaderEntry(
    int Rank, string AccountId, string Username, string? CharacterName,
    long Top10Total, int Tier, string TierName, int RankedMatches,
    DateTimeOffset? LastMatch);
