namespace ZALRATEC.Next.Core;

/// <summary>Paliers de rang. L'index est le tier.</summary>
internal static class Tiers
{
    /// <summary>
    /// Index 0 is the fallback name for any tier outside 0 to 6, so the order of this array must
    /// match the tier numbers used by RankMath.
    /// </summary>
    public static readonly string[] Names = ["Non classé", "Bronze", "Argent", "Or", "Platine", "Diamant", "Royauté"];
    public static string Display(int tier) => tier is < 0 or > 6 ? Names[0] : Names[tier];
}

/// <summary>Calculs de progression de rang.</summary>
internal static class RankMath
{
    /// <summary>
    /// Avancement du classement saisonnier sur une barre découpée en 5 segments égaux, un par palier (Bronze,
    /// Argent, Or, Platine, Diamant→Royauté). Chaque palier vaut 20 % de barre, quel que soit l'écart réel entre
    /// les seuils. Vaut 0 tant que le nombre minimal de matchs classés n'est pas atteint, 1 une fois Royauté atteint.
    /// </summary>
    public static double TrackFraction(long score, int rankedMatches, RankThresholds t)
    {
        // Too few ranked matches keeps the bar empty whatever the score.
        if (rankedMatches < t.MinMatch) return 0;
        // The Bronze floor is 0, so segment i spans ladder[i] to ladder[i+1]; e.g. score 150
        // between Silver 100 and Gold 200 gives (1 + 0.5) / 5 = 0.3.
        long[] ladder = [0, t.Silver, t.Gold, t.Platinum, t.Diamond, t.Royalty];
        if (score >= t.Royalty) return 1; // Royauté : cible atteinte, barre pleine
        for (int i = 0; i < 5; i++)
        {
            if (score >= ladder[i + 1]) continue;
            // Un écart d'au moins 1 évite la division par zéro quand deux seuils sont égaux.
            long span = Math.Max(1, ladder[i + 1] - ladder[i]);
            double within = Math.Clamp((double)(score - ladder[i]) / span, 0, 1);
            return (i + within) / 5;
        }
        return 1;
    }

    /// <summary>Prochain palier à atteindre et score restant (null si déjà Royauté ou non classé).</summary>
    public static (int Tier, string Name, long Remaining)? Next(long score, int tier, RankThresholds t)
    {
        // Tier 0 and Royalty (6) have no next step; out-of-range tiers also return null.
        if (tier is < 1 or >= 6) return null;
        int next = tier + 1;
        // Remaining is floored at 0 when the score already passes the next line.
        return (next, Tiers.Display(next), Math.Max(0, t.LineFor(next) - score));
    }
}
