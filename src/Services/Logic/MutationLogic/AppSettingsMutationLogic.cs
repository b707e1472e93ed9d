/*
 * Mutation logic for application settings records, with extra handling when an SmbCfg record is
 * deleted. ApplyPreLogicAsync captures the entity and its state. For such a deletion it refuses
 * while any UseSmb setting targets the same instance, and while the cached library lacks TYPE
 * equal to FS. It also refuses while another library names this one in its LIBRARY parameter.
 * Rights require Admin plus SystemParms, or for one recognized session configuration either
 * SystemParms or Users. ApplyLogicReverseAsync then removes the matching LibLibrary row and its
 * parameters in its own save.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Settings.Abstractions;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика мутаций для <see cref="IAppSettings"/>.
    /// </summary>
    public class AppSettingsMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Captured in ApplyPreLogicAsync; CheckRightsAsync and ApplyLogicReverseAsync both read
        /// it.
        /// </summary>
        private IAppSettings _appSettings;
        /// <summary>
        /// Stored separately because ApplyLogicReverseAsync receives no entry and must still know
        /// whether the record was deleted.
        /// </summary>
        private EntityState _entityState;

        public AppSettingsMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            _appSettings = (IAppSettings)entityEntry.Entity;
            _entityState = entityEntry.State;

            var smbCfgType = typeof(SmbCfg);
            // A record counts as SMB configuration only when both Typename and Namespace equal
            // those of SmbCfg. Other deletions skip every check here.
            if (entityEntry.State == EntityState.Deleted &&
                _appSettings.Typename == smbCfgType.Name && _appSettings.Namespace == smbCfgType.Namespace)
            {
                var appSettingsService = ServiceProvider.GetRequiredService<IAppSettingsService>();
                // Collects UseSmb settings whose InstanceId equals the deleted instance. Each
                // blocking setting is reported by the second segment of its key: a key "a;b" is
                // listed as "b".
                var appSettings =
                    (await appSettingsService.GetListByChildTypeAsync<UseSmb>(cancellationToken: cancellationToken))
                    .Where(p => p.Value.InstanceId == _appSettings.Instance).ToList();
                if (appSettings.Any())
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LIBRARY_USE_IN_USE_SMB",
                        string.Join(", ", appSettings.Select(p => p.Key.Split(';')[1])));
                }

                // Library data comes from the caching service, so the checks use its cached name
                // and parameter maps.
                var cachingService = ServiceProvider.GetRequiredService<LibLibraryCachingService>();

                var obj = await cachingService.GetOrAddAsync(cancellationToken);

                // An instance with no cached library passes without the library checks.
                if (obj.LibrariesByName.TryGetValue(_appSettings.Instance, out var library))
                {
                    const string type = "TYPE";
                    string volumeType;
                    // Deletion proceeds only if the library's TYPE parameter exists and equals FS.
                    // Otherwise an InvalidOperationException is thrown, not a business error.
                    if (!obj.LibrariesParamsByName[_appSettings.Instance].TryGetValue(type, out volumeType) ||
                        volumeType != "FS")
                    {
                        throw new InvalidOperationException("Cannot delete LibLibrary without FS Type.");
                    }

                    const string library2 = "LIBRARY";
                    // Finds other libraries whose LIBRARY parameter names this instance, excluding
                    // the library itself. The error lists their descriptions taken from
                    // obj.Libraries.
                    var libraryNames = obj.LibrariesParamsByName
                        .Where(p => p.Key != _appSettings.Instance &&p.Value
                            .TryGetValue(library2, out var libraryName) && libraryName == _appSettings.Instance)
                        .Select(p => p.Key).Distinct().ToList();
                    if (libraryNames.Any())
                    {
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LIBRARY_USE_VOLUME",
                            string.Join(", ", obj.Libraries.Where(p => libraryNames.Contains(p.Name))
                                .Select(p => p.Description)));
                    }
                }
            }
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw ErrorHelper.NoRight(AbsoluteRightNames.Admin);
            }

            // Reads _appSettings, which only ApplyPreLogicAsync assigns. For the record matched by
            // IsAppSettingsAppSessionCfgMrScan, SystemParms or Users suffices; every other record
            // needs SystemParms.
            if (LicenseQueryChecker.IsAppSettingsAppSessionCfgMrScan(_appSettings))
            {
                if (!User.HasTechRight(TechRightDelo.SystemParms) && !User.HasTechRight(TechRightDelo.Users))
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT_DOUBLE",
                        TechRightNames.SystemParms, TechRightNames.Users);
                }
            }
            else if (!User.HasTechRight(TechRightDelo.SystemParms))
            {
                throw ErrorHelper.NoRight(TechRightNames.SystemParms);
            }

            return Task.CompletedTask;
        }

        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            var smbCfgType = typeof(SmbCfg);
            // Acts only after an SmbCfg deletion, using the state and entity captured in
            // ApplyPreLogicAsync.
            if (_entityState == EntityState.Deleted &&
                _appSettings.Typename == smbCfgType.Name && _appSettings.Namespace == smbCfgType.Namespace)
            {
                // Reads the library untracked with its parameters, marks each parameter and then
                // the library as deleted, and saves once. A missing library means nothing is
                // saved. Two libraries with the same name make SingleOrDefaultAsync throw.
                var library = await DataContext.LibLibraries
                    .Where(p => p.Name == _appSettings.Instance)
                    .Include(p => p.LibParams)
                    .AsSplitQuery()
                    .AsNoTracking()
                    .SingleOrDefaultAsync(cancellationToken);
                if (library != null)
                {
                    foreach (var libParam in library.LibParams)
                    {
                        DataContext.SetDeletedState(libParam);
                    }

                    DataContext.SetDeletedState(library);

                    await DataContext.SaveChangesAsync(cancellationToken);
                }
            }
        }
    }
}
