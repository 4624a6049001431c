namespace Launcher.Services;

/// <summary>Error de la web, clasificado por tipo.</summary>
public enum MarketWebError { None, BadLogin, NotVerified, RateLimited, SessionExpired, ServerError, Network }
