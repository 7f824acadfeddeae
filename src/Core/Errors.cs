using System.IO;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.RegularExpressions;

namespace ZALRATEC.Next.Core;

/// <summary>Erreur présentée à l'utilisateur : code E-DOMAINE-NNN, titre, message, conseil.</summary>
internal sealed record LauncherError(string Code, string Title, string Message, string? Hint, bool Retryable, string? Detail)
{
    public string Report() => $"[{Code}] {Title} — {Message}";
}

internal sealed class LauncherException(LauncherError error, Exception? inner = null)
    : Exception(error.Report(), inner)
{
    public LauncherError Error { get; } = error;
}

/// <summary>Erreurs connues du launcher ; les textes viennent du catalogue du Localizer.</summary>
internal static class Errors
{
    private static LauncherError E(string code, string title, string message, string? hint, bool retryable = true, string? detail = null)
        => new(code, title, message, hint, retryable, detail);

    public static LauncherError NoConnection() => E("E-NET-001", "Pas de connexion",
        "Impossible de joindre les serveurs ZALRATEC.",
        "Vérifiez votre connexion Internet (ou un pare-feu / VPN), puis réessayez.");

    public static LauncherError Timeout() => E("E-NET-002", "Le serveur met trop de temps à répondre",
        "La requête a expiré.", "Votre connexion est peut-être instable. Réessayez dans un instant.");

    public static LauncherError Tls() => E("E-NET-003", "Connexion sécurisée impossible",
        "Le certificat du serveur n'a pas pu être vérifié.",
        "Vérifiez la date et l'heure de votre PC (un décalage invalide les certificats), puis réessayez.");

    public static LauncherError TooManyRequests() => E("E-NET-004", "Trop de tentatives",
        "Patientez une minute avant de réessayer.", null);

    public static LauncherError ServerError(int status) => E("E-NET-005", "Les serveurs ZALRATEC rencontrent un problème",
        $"Le service a répondu par une erreur (HTTP {status}).",
        "Ce n'est pas de votre côté. Réessayez dans quelques minutes.");

    public static LauncherError UnexpectedResponse(string? detail = null) => E("E-NET-006", "Réponse inattendue du serveur",
        "Le serveur a renvoyé une réponse que le launcher ne comprend pas.",
        "Mettez à jour le launcher ou réessayez plus tard.", detail: detail);

    public static LauncherError BadCredentials() => E("E-AUTH-001", "Identifiants incorrects",
        "Le pseudo (ou l'e-mail) ou le mot de passe est faux.",
        "Mot de passe oublié ? Réinitialisez-le sur zalratec.fr.", retryable: false);

    public static LauncherError SessionExpired() => E("E-AUTH-002", "Session expirée",
        "Votre session a expiré ou a été révoquée.", "Reconnectez-vous.", retryable: false);

    public static LauncherError Forbidden() => E("E-AUTH-003", "Compte suspendu",
        "Ce compte n'a pas le droit de jouer actuellement.",
        "Contactez l'équipe ZALRATEC sur Discord avec ce code.", retryable: false);

    public static LauncherError CodeExpired() => E("E-AUTH-004", "Code expiré",
        "Le code de connexion n'est plus valide.",
        "Relancez la connexion pour obtenir un nouveau code.");

    public static LauncherError AlreadyRunning() => E("E-GAME-001", "Le jeu est déjà ouvert",
        "Une instance de H1Z1 tourne déjà.", "Fermez-la avant de relancer.");

    public static LauncherError ExeMissing(string path) => E("E-GAME-002", "H1Z1.exe introuvable",
        $"Le fichier est absent : {path}", "Lancez Vérifier les fichiers dans Bibliothèque.");

    public static LauncherError ServerDown() => E("E-GAME-003", "Serveur de jeu hors ligne",
        "Les serveurs de ZALRATEC ne répondent pas pour le moment.",
        "Réessayez dans quelques minutes (l'état est affiché en haut à droite).");

    public static LauncherError ClientCrashedAtStart(int times, string? exitHex) => E("E-GAME-004",
        "Le jeu se ferme au démarrage",
        $"Le client a planté {times} fois de suite{(exitHex is null ? "" : $" (code {exitHex})")}.",
        "1) Bibliothèque › Vérifier les fichiers · 2) Ajoutez le dossier du jeu aux exclusions de votre antivirus · 3) Mettez à jour vos pilotes graphiques. Joignez le rapport si le problème persiste.");

    public static LauncherError TicketRejected() => E("E-GAME-005", "Session de jeu refusée",
        "Le serveur de jeu a refusé votre session de connexion.",
        "Reconnectez-vous au launcher puis relancez. Si cela persiste, exportez le rapport.");

    public static LauncherError LoadTimeout() => E("E-GAME-006", "Le chargement du monde ne se termine pas",
        "Le jeu est resté bloqué sur l'écran de chargement.",
        "Réessayez. Si le serveur est chargé, patientez quelques minutes.");

    public static LauncherError LaunchFailed(string message) => E("E-GAME-007", "Impossible de démarrer le jeu",
        "Windows a refusé de lancer le client.",
        "Vérifiez que l'antivirus n'a pas mis H1Z1.exe en quarantaine.", detail: message);

    public static LauncherError NotInstalled() => E("E-GAME-008", "Jeu non installé",
        "Le client du jeu n'est pas installé (ou pas à jour).", "Ouvrez Bibliothèque pour l'installer.", retryable: false);

    public static LauncherError InstallIncomplete(string file) => E("E-GAME-009", "Installation incomplète",
        $"Un fichier essentiel manque : {file}.", "Lancez Vérifier les fichiers dans Bibliothèque.");

    public static LauncherError ClientInsideLauncher(string dir) => E("E-GAME-011", "Dossier non adapté",
        $"Le dossier du jeu ne doit pas être dans celui du launcher : {dir}",
        "Choisissez un dossier dédié ou videz-le.", retryable: false);

    public static LauncherError VersionsUnavailable() => E("E-UPD-001", "Informations de version indisponibles",
        "Le launcher n'a pas pu lire la liste des versions publiées.", "Réessayez dans un instant.");

    public static LauncherError CorruptFile(string file) => E("E-UPD-002", "Fichier corrompu",
        $"La vérification d'intégrité a échoué pour : {file}.",
        "Le téléchargement sera refait. Si cela persiste, lancez Vérifier les fichiers.");

    public static LauncherError FileMissingOnServer(string file) => E("E-UPD-003", "Fichier introuvable sur le serveur",
        $"Un fichier annoncé par le catalogue est absent du serveur de téléchargement : {file}.",
        "Une mise à jour est probablement en cours de publication. Réessayez dans quelques minutes.");

    public static LauncherError UnsafeCatalog(string path) => E("E-UPD-004", "Mise à jour refusée par sécurité",
        $"Chemin hors du dossier du jeu : {path}",
        "Cette mise à jour ne sera pas appliquée. Prévenez l'équipe ZALRATEC avec ce code.", retryable: false);

    public static LauncherError ConsoleInvalid(string message) => E("E-UPD-005", "Installation de la console F8 impossible",
        message, "Réessayez dans un instant.");

    public static LauncherError UninstallUnrecognized() => E("E-UNI-001", "Installation non reconnue",
        "Le dossier ne contient pas un client ZALRATEC identifié. Aucun fichier ne sera supprimé.", null, retryable: false);

    public static LauncherError UninstallFailed(string file) => E("E-UNI-002", "Désinstallation interrompue",
        $"Impossible de supprimer : {file}.",
        "Fermez le programme qui verrouille ce fichier puis relancez la désinstallation. Vos données conservées sont intactes.");

    public static LauncherError AccessDenied(string path) => E("E-FILE-001", "Accès refusé à un fichier",
        $"Windows ou un antivirus bloque l'accès à : {path}",
        "Fermez le jeu, ajoutez le dossier du jeu aux exclusions de votre antivirus, puis réessayez.");

    public static LauncherError PathTooLong(string path) => E("E-FILE-002", "Chemin trop long",
        $"Le chemin est trop long pour Windows : {path}",
        "Choisissez un dossier plus court (par exemple D:\\Games\\ZALRATEC).", retryable: false);

    public static LauncherError DiskFull() => E("E-FILE-003", "Espace disque insuffisant",
        "Le disque est plein.", "Libérez de l'espace ou choisissez un autre disque dans Paramètres.");

    public static LauncherError Unexpected(Exception ex) => E("E-APP-001", "Erreur inattendue",
        "Quelque chose s'est mal passé dans le launcher.",
        "Réessayez. Si cela se reproduit, exportez le rapport et envoyez-le au support.", detail: ex.ToString());

    /// <summary>Traduit une exception en erreur affichable.</summary>
    public static LauncherError From(Exception ex) => ex switch
    {
        LauncherException le => le.Error,
        HttpRequestException { StatusCode: null, InnerException: AuthenticationException } => Tls(),
        HttpRequestException { StatusCode: null } => NoConnection(),
        TaskCanceledException or TimeoutException => Timeout(),
        AuthenticationException => Tls(),
        UnauthorizedAccessException => AccessDenied(QuotedPath(ex)),
        PathTooLongException => PathTooLong(QuotedPath(ex)),
        // ERROR_HANDLE_DISK_FULL / ERROR_DISK_FULL on Windows, ENOSPC elsewhere.
        IOException when (ex.HResult & 0xFFFF) is 0x27 or 0x70 || ex.HResult == 28 => DiskFull(),
        _ => Unexpected(ex),
    };

    /// <summary>The path that .NET puts between quotes in its message, else the whole message.</summary>
    private static string QuotedPath(Exception ex)
        => Regex.Match(ex.Message, "'([^']+)'") is { Success: true } m ? m.Groups[1].Value : ex.Message;
}
