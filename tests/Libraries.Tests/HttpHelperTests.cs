/*
 * Checks `GetWebFileToLocalFolderAsync` against a local web folder server. It downloads into a
 * cache folder, keeps the cached copy when the length matches and the remote file is not newer,
 * unpacks downloaded zips, and falls back to the cache when no server answers. It also checks that
 * `MyExtractToDirectory` overwrites existing files and refuses entries whose paths leave the
 * target folder. Each test gets its own temporary root, which `Dispose` deletes.
 */
using System.IO.Compression;
using UtilityClasses;
using static UtilityClasses.HttpHelper;

namespace Libraries.Tests;

public class HttpHelperTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("httphelper").FullName;
    /// <summary>
    /// Both folders are created on each access, so they always exist.
    /// </summary>
    private string Web => Directory.CreateDirectory(Path.Combine(_root, "web")).FullName;
    private string Cache => Directory.CreateDirectory(Path.Combine(_root, "cache")).FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task DownloadsAndKeepsAMatchingCachedCopy()
    {
        File.WriteAllText(Path.Combine(Web, "a.txt"), "first");
        // The remote file is dated two days back, so the copy cached now counts as newer.
        File.SetLastWriteTimeUtc(Path.Combine(Web, "a.txt"), DateTime.UtcNow.AddDays(-2));
        using var server = new WebFolderServer(Web);

        Assert.Equal(GetWebFileResult.Success, await GetWebFileToLocalFolderAsync(server.Url, Cache, "a.txt"));
        Assert.Equal("first", File.ReadAllText(Path.Combine(Cache, "a.txt")));

        // Same length, not newer than the cached copy: the cached copy stays.
        File.WriteAllText(Path.Combine(Web, "a.txt"), "other");
        // "other" has the same 5 characters as "first" and is again dated back. The comparison
        // looks at length and date, not content, so the cached copy stays.
        File.SetLastWriteTimeUtc(Path.Combine(Web, "a.txt"), DateTime.UtcNow.AddDays(-2));
        Assert.Equal(GetWebFileResult.Success, await GetWebFileToLocalFolderAsync(server.Url, Cache, "a.txt"));
        Assert.Equal("first", File.ReadAllText(Path.Combine(Cache, "a.txt")));

        // Another length: downloaded again.
        File.WriteAllText(Path.Combine(Web, "a.txt"), "changed");
        // "changed" is 7 characters against 5, so the file is fetched again.
        Assert.Equal(GetWebFileResult.Success, await GetWebFileToLocalFolderAsync(server.Url, Cache, "a.txt"));
        Assert.Equal("changed", File.ReadAllText(Path.Combine(Cache, "a.txt")));

        // A file the server does not have gives `DoesNotExist`, not `Error`.
        Assert.Equal(GetWebFileResult.DoesNotExist, await GetWebFileToLocalFolderAsync(server.Url, Cache, "missing.txt"));

        // A whole address with a query string: the file's own folder and name are used.
        var name = Path.GetFileName(_root) + ".txt";
        // The folder name of the test root keeps the file name unique in the shared system temp
        // folder.
        File.WriteAllText(Path.Combine(Web, name), "whole");
        // The one-argument form saves under the system temp folder and drops the query string from
        // the file name. The test then deletes the file itself.
        Assert.Equal(GetWebFileResult.Success, await GetWebFileToLocalFolderAsync(server.Url + name + "?v=1"));
        Assert.Equal("whole", File.ReadAllText(Path.Combine(Path.GetTempPath(), name)));
        File.Delete(Path.Combine(Path.GetTempPath(), name));
    }

    [Fact]
    public async Task ExtractsADownloadedZip()
    {
        var content = Directory.CreateDirectory(Path.Combine(_root, "content")).FullName;
        File.WriteAllText(Path.Combine(content, "inner.txt"), "inside");
        ZipFile.CreateFromDirectory(content, Path.Combine(Web, "r.zip"));
        using var server = new WebFolderServer(Web);

        // A base URL without a trailing slash also works.
        Assert.Equal(GetWebFileResult.Success, await GetWebFileToLocalFolderAsync(server.Url.TrimEnd('/'), Cache, "r.zip"));
        Assert.Equal("inside", File.ReadAllText(Path.Combine(Cache, "inner.txt")));
    }

    [Fact]
    public async Task WithoutAServerOnlyACachedCopyCounts()
    {
        // Nothing listens on a free port, so the request fails.
        var url = $"http://127.0.0.1:{WebFolderServer.FreePort()}/";
        // With no cached copy the result is `Error`.
        Assert.Equal(GetWebFileResult.Error, await GetWebFileToLocalFolderAsync(url, Cache, "a.txt"));
        File.WriteAllText(Path.Combine(Cache, "a.txt"), "cached");
        // With a cached copy, the unreachable server still gives `Success`.
        Assert.Equal(GetWebFileResult.Success, await GetWebFileToLocalFolderAsync(url, Cache, "a.txt"));
    }

    [Fact]
    public void ExtractOverwritesAndRefusesEntriesOutsideTheFolder()
    {
        var zipPath = Path.Combine(_root, "z.zip");
        // The writer is disposed inside the archive's `using`, so the entry is complete before the
        // archive is closed.
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            using (var w = new StreamWriter(zip.CreateEntry("sub/f.txt").Open())) w.Write("new");
        Directory.CreateDirectory(Path.Combine(Cache, "sub"));
        File.WriteAllText(Path.Combine(Cache, "sub", "f.txt"), "old");
        // With overwrite on, the entry replaces the existing "old" file.
        using (var zip = ZipFile.OpenRead(zipPath)) zip.MyExtractToDirectory(Cache, true);
        Assert.Equal("new", File.ReadAllText(Path.Combine(Cache, "sub", "f.txt")));

        var evilPath = Path.Combine(_root, "evil.zip");
        // The entry name climbs one folder above the target.
        using (var zip = ZipFile.Open(evilPath, ZipArchiveMode.Create)) zip.CreateEntry("../evil.txt");
        using (var zip = ZipFile.OpenRead(evilPath))
            Assert.Throws<IOException>(() => zip.MyExtractToDirectory(Cache, true));
        // Extraction throws before anything is written outside the target folder.
        Assert.False(File.Exists(Path.Combine(_root, "evil.txt")));
    }
}
