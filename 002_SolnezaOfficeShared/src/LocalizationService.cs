/*
 * Looks up user-interface text by key in a fixed table that holds a French and an English form for
 * each entry. It returns the form for the current language. That language is one static value
 * shared by every caller and defaults to French, so changing it affects all later Translate calls.
 */
using System.Collections.Generic;

namespace Solneza.Office.Shared;

public static class LocalizationService
{
    /// <summary>
    /// This is a plain settable property, so any caller can switch the language for the whole
    /// process.
    /// </summary>
    public static AppLanguage CurrentLanguage { get; set; } = AppLanguage.Fr;

    /// <summary>
    /// The dictionary uses the default string comparer, so keys are case-sensitive: "save" does not
    /// match "Save".
    /// </summary>
    private static readonly Dictionary<string, (string Fr, string En)> Strings = new()
    {
        ["AppTitle"] = ("SOLNEZA OFFICE STUDIO V1.0.0", "SOLNEZA OFFICE STUDIO V1.0.0"),
        ["Dashboard"] = ("Tableau de bord", "Dashboard"),
        ["NewDocument"] = ("Nouveau document", "New Document"),
        ["OpenFile"] = ("Ouvrir un fichier", "Open File"),
        ["RecentDocs"] = ("Documents récents", "Recent Documents"),
        ["Favorites"] = ("Favoris", "Favorites"),
        ["Templates"] = ("Modèles", "Templates"),
        ["Settings"] = ("Paramètres", "Settings"),
        ["About"] = ("À propos", "About"),
        ["WriterDesc"] = ("Traitement de texte professionnel (DOCX, ODT, RTF, TXT, PDF)", "Professional Word Processor (DOCX, ODT, RTF, TXT, PDF)"),
        ["CalcDesc"] = ("Tableur avancé avec formules & graphiques (XLSX, ODS, CSV, PDF)", "Advanced Spreadsheet with Formulas & Charts (XLSX, ODS, CSV, PDF)"),
        ["PresentationDesc"] = ("Éditeur de présentations & diaporama (PPTX, ODP, PDF)", "Presentation Editor & Slideshow (PPTX, ODP, PDF)"),
        ["PdfStudioDesc"] = ("Lecteur & éditeur PDF complet (Fusion, Division, Filigrane)", "Complete PDF Reader & Editor (Merge, Split, Watermark)"),
        ["NotesDesc"] = ("Gestionnaire de notes, carnets & tâches hors-ligne", "Offline Notes, Notebooks & Tasks Manager"),
        ["DocManagerDesc"] = ("Gestionnaire centralisé, historique & récupération", "Centralized Document Manager, History & Recovery"),
        ["ThemeLight"] = ("Thème clair", "Light Theme"),
        ["ThemeDark"] = ("Thème sombre", "Dark Theme"),
        ["Save"] = ("Enregistrer", "Save"),
        ["ExportPdf"] = ("Exporter PDF", "Export PDF"),
        ["Ready"] = ("Prêt — Mode hors-ligne sécurisé", "Ready — Secure Offline Mode"),
    };

    /// <summary>
    /// An unknown key is returned unchanged, so Translate("Cancel") returns "Cancel". Any language
    /// other than Fr gets the English text. A null key makes TryGetValue throw.
    /// </summary>
    public static string Translate(string key) => Strings.TryGetValue(key, out var val)
        ? (CurrentLanguage == AppLanguage.Fr ? val.Fr : val.En)
        : key;
}
