/*
 * Result of checking one manifest entry: validity plus an optional reason.
 */
namespace Launcher.Services;

public sealed class FileVerificationResult
{
    public required ManifestFileEntry File { get; init; }
    public bool IsValid { get; init; }
    public string? Reason { get; init; }
}
