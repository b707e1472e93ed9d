/*
 * Reports BusinessNames.DeloSystemName as the system name for any caller going through
 * ISystemNameService.
 */
using Briraria.Delo.Platform.Storage.Model.Localization;

namespace Briraria.Delo.Platform.Storage.Services;

internal sealed class DeloSystemNameService : ISystemNameService
{
	public string SystemName => BusinessNames.DeloSystemName;
}
