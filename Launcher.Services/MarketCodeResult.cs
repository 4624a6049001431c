namespace Launcher.Services;

/// <summary>
/// Answer of MarketSession.GetCodeAsync: Code is null when no character is selected or on any
/// error.
/// </summary>
public sealed record MarketCodeResult(MarketWebError Error, string? Code);
