/*
 * Contract to fetch the manifest asynchronously and flatten it into the ManifestFileEntry list
 * that ICrc32Service.VerifyFilesParallelAsync accepts.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Launcher.Models;

namespace Launcher.Services;

public interface IManifestService
{
    Task<Manifest> FetchManifestAsync(CancellationToken cancellationToken = default);
    IReadOnlyList<ManifestFileEntry> ToEntries(Manifest manifest);
}
