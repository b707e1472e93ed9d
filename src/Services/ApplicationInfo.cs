/*
 * Carries an application's name and version under a constant name.
 */
namespace Briraria.Delo.Platform.Storage.Services;

#nullable enable
public sealed class ApplicationInfo
{
	public const string ApplicationInfoName = "ApplicationInfo";

	public string? Name { get; set; }

	public string? AppVersion { get; set; }
}
