// Stand-in: one web account of the stand-in web server, as accounts.json lists it.
namespace StandIn;

/// <summary>
/// A web account: Code is the selected Market character's code (lowercase hex or dots), or empty.
/// </summary>
public sealed class WebAccount
{
    public string User { get; set; } = "";
    public string Password { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Verified { get; set; }
    public string Code { get; set; } = "";
}
