/*
 * Downloads single files from a web folder into a local cache folder, reusing the cached copy when
 * it appears current and extracting .zip archives into the same folder. The main overload sends a
 * GET and skips the copy when the local size matches Content-Length and Last-Modified is not later
 * than the file's last access time; otherwise it overwrites the local file. Status 404 maps to
 * DoesNotExist and other non-OK statuses to Error, while a request failure counts as Success when
 * a cached copy exists. The second overload splits a full URL into folder and file name and caches
 * into the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UtilityClasses
{
  public static class HttpHelper
  {
    public enum GetWebFileResult
    {
      Success,
      DoesNotExist,
      Error
    }

    /// <summary>
    /// A supplied HttpClient is left open, while one created here is disposed in finally.
    /// </summary>
    public static async Task<GetWebFileResult> GetWebFileToLocalFolderAsync(string webFolder, string localCacheFolder, string fileName, HttpClient httpClient = null)
    {
      string webFileUrl;
      // Adds a slash between folder and file name only when the folder does not already end with
      // one.
      if (webFolder.EndsWith("/"))
      {
        webFileUrl = (webFolder + fileName);
      }
      else
      {
        webFileUrl = (webFolder + "/" + fileName);
      }

      if (localCacheFolder == null)
        throw new ArgumentNullException(nameof(localCacheFolder));

      if (fileName == null)
        throw new ArgumentNullException(nameof(fileName));

      var localFile = Path.Combine(localCacheFolder, fileName);
      bool ownHttpClient = false;

      try
      {
        if (httpClient == null)
        {
          httpClient = new HttpClient();
          ownHttpClient = true;
        }
        using (var request = new HttpRequestMessage(HttpMethod.Get, webFileUrl))
        {
          // ResponseHeadersRead returns as soon as the headers arrive, so the freshness check can
          // run before the body is read.
          using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

          if (response.StatusCode == HttpStatusCode.OK)
          {
            async Task CopyToLocal()
            {
              using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
              using (Stream stream = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, false))
              {
                await contentStream.CopyToAsync(stream).ConfigureAwait(false);
              }
              // A freshly downloaded archive is always extracted, overwriting existing files.
              HandleZipFile(true);
            }

            void HandleZipFile(bool force)
            {
              if (fileName.EndsWith(".zip"))
              {
                using (var archive = System.IO.Compression.ZipFile.OpenRead(localFile))
                {
                  if (force)
                  {
                    archive.MyExtractToDirectory(localCacheFolder, true);
                  }
                  else
                  {
                    // Without force, the archive is extracted only when some entry's name is not
                    // yet present as a file in the cache folder; existsAtLeastOne is set at the
                    // first such name.
                    var fileNamesInZip = archive.Entries.Select(e => e.Name);
                    bool existsAtLeastOne = false;
                    foreach (var subFile in fileNamesInZip)
                    {
                      var localSubFile = Path.Combine(localCacheFolder, subFile);
                      if (!File.Exists(localSubFile))
                      {
                        existsAtLeastOne = true;
                        break;
                      }
                    }
                    if (existsAtLeastOne)
                    {
                      archive.MyExtractToDirectory(localCacheFolder, true);
                    }
                  }
                }
              }
            }

            // Without a Content-Length header, the file is always downloaded again. If the server
            // sends no Last-Modified, the lifted comparison below is false and the file is
            // downloaded too.
            if (File.Exists(localFile) && response.Content.Headers.ContentLength.HasValue)
            {
              var fi = new FileInfo(localFile);
              if (fi.Length == response.Content.Headers.ContentLength.Value &&
                response.Content.Headers.LastModified <= fi.LastAccessTimeUtc)
              {
                // no need to download from server -> return
                HandleZipFile(false);
                return GetWebFileResult.Success;
              }
            }

            await CopyToLocal().ConfigureAwait(false);
            return GetWebFileResult.Success;
          }
          else if (response.StatusCode == HttpStatusCode.NotFound)
          {
            return GetWebFileResult.DoesNotExist;
          }
          else
          {
            return GetWebFileResult.Error;
          }
        }
      }
      catch (HttpRequestException)
      {
        // Offline fallback: a previously cached file still counts as a success.
        if (File.Exists(localFile))
        {
          return GetWebFileResult.Success;
        }
        return GetWebFileResult.Error;
      }
      finally
      {
        if (ownHttpClient)
        {
          httpClient.Dispose();
        }
      }
    }

    public static async Task<GetWebFileResult> GetWebFileToLocalFolderAsync(string webFileUrl)
    {
      Uri uri = new Uri(webFileUrl);
      // For a URL whose path is /a/b/file.txt, fileName is file.txt and webFolder is the URL up to
      // and including /a/b/.
      string fileName = uri.LocalPath.Split('/').Last();
      // The folder is the escaped path up to its last segment, without a query string.
      string webFolder = uri.GetLeftPart(UriPartial.Path);
      webFolder = webFolder.Substring(0, webFolder.Length - uri.Segments.Last().Length);
      // Files fetched through this overload always land in the system temp folder.
      string localCacheFolder = Path.GetTempPath();

      return await GetWebFileToLocalFolderAsync(webFolder, localCacheFolder, fileName);
    }
  }
}
