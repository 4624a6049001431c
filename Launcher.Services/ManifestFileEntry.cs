/*
 * One manifest entry holding a relative path, CRC-32 and SHA-256 strings, a byte size and an
 * InstallOnly flag; every property except InstallOnly must be set at creation.
 */
namespace Launcher.Services;

public sealed class ManifestFileEntry
{
    public required string RelativePath { get; init; }
    public required string Crc32 { get; init; }
    public required string Sha256 { get; init; }
    public required long FileSize { get; init; }
    public bool InstallOnly { get; init; }
}
