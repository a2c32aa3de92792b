namespace Solneza.Office.Tests;

/// <summary>
/// A fresh folder under the system temp directory for each test class instance, removed afterwards.
/// </summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("solneza-tests-").FullName;

    protected string PathOf(string name) => Path.Combine(Dir, name);

    public void Dispose() => Directory.Delete(Dir, true);
}
