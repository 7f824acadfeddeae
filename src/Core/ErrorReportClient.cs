namespace ZALRATEC.Next.Core;

/// <summary>Section libre jointe à un signalement d'erreur.</summary>
internal sealed record ReportSection(string Name, string Content);

/// <summary>Signalement d'erreur de lancement : consentement, versions installées, code d'erreur et sections.</summary>
internal sealed record ReportSubmission(
    bool Consent, string LauncherVersion, string ClientVersion, string ErrorCode, List<ReportSection> Sections);

/// <summary>Accusé après envoi : identifiant du rapport, date de création et date d'expiration.</summary>
internal sealed record ReportReceipt(string Id, DateTimeOffset CreatedAt, DateTimeOffset ExpiresAt);

/// <summary>Rapport d'erreur déjà envoyé.</summary>
internal sealed record ReceivedReport(
    string Id, string Username, string LauncherVersion, string ErrorCode, DateTimeOffset CreatedAt, DateTimeOffset ExpiresAt);

/// <summary>Liste des rapports d'erreur envoyés.</summary>
internal sealed record ReportList(List<ReceivedReport> Reports);
