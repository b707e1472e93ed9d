/*
 * Registers mutation logic selectors for application settings and user settings. The app-settings
 * selector picks a logic type for each entity when it is called. The extended protocol
 * configuration gets its own logic. Any settings type listed by an injected Delo part gets the
 * general app-settings logic. Every other type gets the deny logic. User settings always map to a
 * single logic type.
 */
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Delo.Platform.Storage.Services.Logic.Registration;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using GraphQLParser.AST;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public class MutationLogicMapPartAppSettings : IMutationLogicMapPart
    {
        private readonly List<MutationLogicMapPartItem> _supportedTypes;
        public MutationLogicMapPartAppSettings(IEnumerable<AppSettingsTypeMappingServicePartDelo> parts)
        {
            List<MutationLogicMapPartItem> list = [];
            list.Add(
                new MutationLogicMapPartItem(
                    (obj) =>
                    {
                        // The cast relies on this selector being registered only for IAppSettings,
                        // and matching compares namespace and type-name strings, not Type objects.
                        IAppSettings appSettings = (IAppSettings)obj;
                        if (appSettings.Namespace == typeof(Briraria.Delo.Settings.ExtendedProtocol.ProtocolCfg).Namespace
                            && appSettings.Typename == typeof(Briraria.Delo.Settings.ExtendedProtocol.ProtocolCfg).Name)
                        {
                            return typeof(ExtendedProtocolCfgMutationLogic);
                        }
                        else if (parts.Any(p => p.SupportedTypes.Any(t => t.Namespace == appSettings.Namespace && t.Name == appSettings.Typename)))
                        {
                            return typeof(AppSettingsMutationLogic);
                        }
                        else
                        {
                            // Settings types that no part lists fall through to the deny logic.
                            return typeof(DeniedMutationLogic);
                        }

                    },
                     types: [typeof(IAppSettings)]));

            list.Add(
               new MutationLogicMapPartItem(
                   (obj) => typeof(UserSettingMutationLogic),
                    types: [typeof(IUserSetting)]));
            _supportedTypes = list;
        }

        public IReadOnlyList<MutationLogicMapPartItem> SupportedTypes => _supportedTypes;
    }
}
