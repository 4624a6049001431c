/*
 * Summary of an integrity check: overall validity and the count of invalid files.
 */
namespace Launcher.Services;

public sealed class IntegrityCheckResult
{
    public bool IsValid { get; init; }
    public int InvalidFiles { get; init; }
}
