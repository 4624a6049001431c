namespace Launcher.Services;

/// <summary>Error de la web, clasificado por tipo.</summary>
public enum MarketWebError { None, BadLogin, NotVerified, Wait, SessionExpired, Server, Network }
