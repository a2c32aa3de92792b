/*
 * Gathers the product's fixed identity text as compile-time constants for other code to read.
 * Because they are const, calling assemblies embed the values when they are built.
 */
namespace Solneza.Office.Shared;

public static class OfficialIdentity
{
    public const string ProductName = "SOLNEZA OFFICE STUDIO";
    public const string Version = "V1.0.0";
    public const string Publisher = "SOLNEZA";
    public const string Author = "LANLELIA.M";
    public const string Platform = "MELLAVIK";
    public const string AndroidPackageId = "com.solneza.officestudio";
    public const string Copyright = "© 2026 SOLNEZA & LANLELIA.M — Tous droits réservés pour les composants propriétaires.";
    public const string ThirdPartyNotice = "Les composants tiers conservent leurs licences respectives.";
}
