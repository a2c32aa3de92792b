/*
 * Checks the translation lookup between French and English and the guard that keeps a resolved
 * path inside a base folder.
 */
using Solneza.Office.Shared;

namespace Solneza.Office.Tests;

public class SharedTests : TempFolder
{
    [Fact]
    public void Translate_FollowsLanguageAndReturnsUnknownKey()
    {
        // CurrentLanguage is static and shared by every test, so finally sets it back to French.
        try
        {
            LocalizationService.CurrentLanguage = AppLanguage.Fr;
            Assert.Equal("Prêt — Mode hors-ligne sécurisé", LocalizationService.Translate("Ready"));
            LocalizationService.CurrentLanguage = AppLanguage.En;
            Assert.Equal("Ready — Secure Offline Mode", LocalizationService.Translate("Ready"));
            // A key with no translation comes back unchanged.
            Assert.Equal("CléInconnue", LocalizationService.Translate("CléInconnue"));
        }
        finally
        {
            LocalizationService.CurrentLanguage = AppLanguage.Fr;
        }
    }

    [Fact]
    public void ValidateSafePath_AllowsInsideAndBlocksSibling()
    {
        var data = PathOf("Data");
        // sub/.. collapses back to data, so the normalised full path is returned. Data2 shares the
        // prefix Data but is a sibling folder, and data/.. leaves the folder, so both of those
        // paths are refused.
        Assert.Equal(Path.Combine(data, "f.txt"), SecurityGuard.ValidateSafePath(data, Path.Combine(data, "sub", "..", "f.txt")));
        Assert.Throws<UnauthorizedAccessException>(() => SecurityGuard.ValidateSafePath(data, PathOf(Path.Combine("Data2", "f.txt"))));
        Assert.Throws<UnauthorizedAccessException>(() => SecurityGuard.ValidateSafePath(data, Path.Combine(data, "..", "f.txt")));
    }
}
