/*
 * Data holders: Credentials is a login pair whose Empty is true when either part is blank, and
 * Registration adds device identity fields to it.
 */
namespace EnviroGuardRadar;

public class Credentials
{
	public string UserName { get; set; } = "";

	public string Password { get; set; } = "";

	public bool Empty => string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password);
}

public class Registration : Credentials
{
	public string Name { get; set; } = "";

	public string MAC { get; set; } = "";

	public string SerialNumber { get; set; } = "";
}
