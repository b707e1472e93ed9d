using Briraria.Delo.Abstractions.ExtProt;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.License;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Blob.BlobApiProcessors;
using Briraria.Delo.Platform.Storage.Services.Blob.BusinessBlobApis;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Daemons;
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic;
using Briraria.Delo.Platform.Storage.Services.Logic.AspectLogic.Validation;
using Briraria.Delo.Platform.Storage.Services.Logic.Correctors;
using Briraria.Delo.Platform.Storage.Services.Logic.Registration;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Delo.Platform.Storage.Services.Prot;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using Briraria.Platform.AppCache;
using Briraria.Platform.Host.Module;
using Briraria.Platform.Licensing.Services;
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob.BlobApiProcessors;
using Briraria.Platform.Storage.Blob.BlobApiProcessors.DbProcessors;
using Briraria.Platform.Storage.Blob.Web.Services;
using Briraria.Platform.Storage.Middleware;
using CacheExtProt.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Npgsql;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// The module's start: registers its classes into the host.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        private static readonly Lazy<bool> Registries = new(() =>
        {
            AbsoluteRightDelo.Init();
            CardRightDelo.Init();
            TechRightDelo.Init();
            StreamScanRightDelo.Init();
            SubSystemDelo.Init();
            return true;
        });

        public static IServiceCollection AddDeloStorage(this IServiceCollection services, IConfiguration configuration)
        {
            // The registries throw on a second Init, and a process may build several providers.
            _ = Registries.Value;

            if (configuration.GetDbProvider() != HbmProviderType.PostgreSQL)
                throw new NotSupportedException("The module runs on PostgreSQL (Briraria:DbProvider).");
            var connectionString = configuration.GetConnectionString("Default");
            services.AddDbContext<DataContext>(DbContextOptionsHelper.DefaultOptionsAction((_, options) => options
                .UseNpgsql(connectionString)
                .AddInterceptors(Briraria.Platform.Storage.Blob.HandleEntityInterceptor.Instance)
                .ReplaceService<IModelCustomizer, DeloModelCustomizer>()));
            services.AddScoped<IDataContext>(sp => sp.GetRequiredService<DataContext>());
            services.AddScoped<IDataContextCaching>(sp => sp.GetRequiredService<DataContext>());
            services.AddScoped<IDbContext>(sp => sp.GetRequiredService<DataContext>());

            // the system parameters written through the operation's data context
            services.AddScoped<SysParmsHelperService>();
            AddCachingService<SysParmsCachingService>(services);
            AddCachingService<UserCachingService>(services);
            AddCachingService<ArDescriptCachingService>(services);
            AddCachingService<BrirariaObjectCachingService>(services);
            AddCachingService<CalendarCachingService>(services);
            AddCachingService<DocgroupCachingService>(services);
            AddCachingService<FileCategoryCachingService>(services);
            AddCachingService<LibLibraryCachingService>(services);
            AddCachingService<DepartmentCachingService>(services);
            AddCachingService<LinkedDepartmentsCachingService>(services);
            AddCachingService<OrganizContactCachingService>(services);
            AddCachingService<RegionCachingService>(services);
            AddCachingService<RubricCachingService>(services);
            AddCachingService<LicensedDeloOptionsCachingService>(services);
            services.AddSingleton<LicenseStatisticsBase, LicenseStatisticsDelo>();
            services.AddSingleton<RefFileTypeMap>();
            services.AddSingleton<Services.EventCache.EventCachingService>();
            services.AddSingleton<IEventCachingService>(sp => sp.GetRequiredService<Services.EventCache.EventCachingService>());
            services.AddSingleton<Services.EventCache.IEventCachingRefreshableService>(sp => sp.GetRequiredService<Services.EventCache.EventCachingService>());
            services.AddSingleton<Services.EventCache.EventCacheRefreshOptions>();
            services.AddHostedService<Services.EventCache.EventCacheRefreshDaemon>();
            // the shared cache dropped by the events of the feed (all of it while the feed does not work)
            services.AddSingleton<MemoryCacheInvalidatorOptions>();
            services.AddHostedService<MemoryCacheInvalidatorDaemon>();

            services.AddScoped<DataContextHelperService>();
            services.AddScoped<Services.Event.EvntQueueItemWriter>();
            // preview documents: the task passports of cards and projects
            services.AddScoped<Preview.IPassportBuilder<IDocRc>, Preview.DocRcPassportBuilder>();
            services.AddScoped<Preview.IPassportBuilder<IPrjRc>, Preview.PrjPassportBuilder>();
            // the corner stamp of a department or docgroup, put into the filled documents
            services.AddScoped<Preview.StampLoader>();
            // a project's main file: added from the docgroup's template, filled from the passport
            // and the stamp, and its clean copy (PDF) made
            services.AddScoped<Preview.MainCleanCopyCreator>();
            services.AddSingleton<ISystemIdentityCfgDelo, SystemIdentityCfgDeloBase>();
            services.AddSingleton<IDocRcSecurityServiceOverride, DocRcSecurityServiceOverrideDelo>();
            services.AddSingleton<IPosFunctionsOverride, PosFunctionOverrideDelo>();
            services.AddSingleton<IResolutionFunctionsOverride, ResolutionFunctionsOverrideDelo>();
            services.AddSingleton<ISstuFunctionsOverride, SstuFunctionsOverrideDelo>();
            services.AddSingleton<IUserClFunctionsOverride, UserClFunctionsOverrideDelo>();
            services.AddSingleton<IBpmFunctionsOverride, BpmFunctionsOverrideDelo>();
            services.AddSingleton<IClassifFunctionsOverride, ClassifFunctionsOverrideDelo>();
            services.AddScoped<IDocRcFunctionsOverride, DocRcFunctionsOverrideDelo>();
            services.AddScoped<IRefFileFunctionsOverride, RefFileFunctionsOverrideDelo>();
            services.AddScoped<IFdulzFunctionsOverride, FdulzFunctionsOverrideDelo>();
            services.AddSingleton<IProtocolFieldsGenerationLogicTypes, ProtocolFieldsGenerationLogicTypesDelo>();
            services.AddSingleton<MutationLogicOrderMap>();
            services.AddSingleton<SequenceMapRules>();

            // mutation logic: the registrations of the aspects, the map of entities to their logic,
            // the correctors and the helpers of one operation
            services.AddSingleton<IValidationLogicTypes, ValidationLogicTypesDelo>();
            services.AddSingleton<IGenerationLogicTypes, GenerationLogicTypesDelo>();
            services.AddSingleton<IGenerationLogicTypes, GenerationLogicTypesNtfy>();
            services.AddSingleton<IGenerationLogicTypes, GenerationLogicTypesDossier>();
            services.AddSingleton<IClassifDueLogicTypes, ClassifDueLogicTypesDelo>();
            services.AddSingleton<IWeightLogicTypes, WeightLogicTypesDelo>();
            services.AddSingleton<IWeightChangeTypes, WeightChangeTypesDelo>();
            services.AddSingleton<IDeleteChildListsLogicTypes, DeleteChildListsLogicTypesDelo>();
            services.AddSingleton<AspectLogicTypesMap>();
            services.AddSingleton<IMutationLogicAspectMapPart, MutationLogicAspectMapPartDelo>();
            services.AddSingleton<IMutationLogicMapPart, MutationLogicMapPartDelo>();
            // The report claims and results: a map part of their own.
            services.AddSingleton<IMutationLogicMapPart, MutationLogicMapPartReports>();
            // The settings rows: the module's settings types (also told to the host's type map)
            // are saved by the settings logic, any other type is refused.
            services.AddSingleton(new AppSettingsTypeMappingServicePartDelo(
                [typeof(Briraria.Delo.Settings.ExtendedProtocol.ProtocolCfg), typeof(Briraria.Platform.Settings.Abstractions.SmbCfg), typeof(Briraria.Delo.Settings.SchedRpt.ReportSchedulerCfg)]));
            services.AddSingleton<Briraria.Platform.AppSettings.AppSettingsTypeMappingServicePart>(sp => sp.GetRequiredService<AppSettingsTypeMappingServicePartDelo>());
            services.AddSingleton<IMutationLogicMapPart, MutationLogicMapPartAppSettings>();
            services.AddSingleton<MutationLogicMap>();
            services.AddSingleton<MutationLogicOrderMapPartBase, MutationLogicOrderMapPartDelo>();
            services.AddSingleton<ISequenceMapRulesPart, SequenceMapRulesPartDelo>();
            services.AddSingleton<IMutationLogicHeadMapPart, MutationLogicHeadMapPartDelo>();
            services.AddSingleton<MutationLogicHeadMap>();
            services.AddSingleton<DbLockTypesMap>();
            services.AddSingleton<IUnchangedEntitiesForLogicProcessor, UnchangedEntitiesForLogicProcessorDelo>();
            services.AddSingleton<IRefFileLogicDescriptor, RefFileLogicDescriptorDelo>();
            // the certificate checks of a file's signature (through the crypto server)
            services.AddSingleton<Cryptography.IEdsHelperService, Cryptography.EdsHelperService>();
            services.AddSingleton<IRefSendFunctionsOverride, RefSendFunctionsOverrideDelo>();
            services.AddScoped<IPrjVisaFunctionsOverride, PrjVisaFunctionsOverride>();
            services.AddSingleton<IPrjRcFunctionsOverride, PrjRcFunctionsOverrideDelo>();
            services.AddScoped<IPrjSignFunctionsOverride, PrjSignFunctionsOverride>();
            services.AddScoped<IPrjVisaSignFunctionsOverride, PrjVisaSignFunctionsOverrideDelo>();
            services.AddSingleton<LicenseQueryChecker>();
            services.AddScoped<MutationLogicAspectBase, GenerationLogic>();
            services.AddScoped<MutationLogicAspectBase, ValidationLogic>();
            services.AddScoped<MutationLogicAspectBase, CheckLengthLogic>();
            services.AddScoped<MutationLogicAspectBase, ClassifCheckDueLogic>();
            services.AddScoped<MutationLogicAspectBase, WeightLogic>();
            services.AddScoped<MutationLogicAspectBase, ClassifDeleteLogic>();
            services.AddScoped<MutationLogicAspectBase, ProtocolFieldsGenerationLogic>();
            services.AddScoped<MutationLogicAspectBase, DeleteChildListsLogic>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorAddress>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorCbPrintInfo>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorClassifItemTag>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorInventory>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorProcessTask>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorRefFile>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorSevAssociation>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorSevReport>();
            services.AddSingleton<IPolymorphicCorrector, PolymorphicCorrectorSevSubscribe>();
            services.AddScoped<MutationLogicFactory>();
            services.AddScoped<MutationHelperService>();
            services.AddScoped<ProtWrite>();
            services.AddScoped<DbLockHelperService>();
            // report files of deleted personal search requests, collected during an operation
            services.AddScoped<SrchRequestPathCleanerService>();
            // file contents: contents let go during an operation (removed after it), unseekable
            // streams copied to temporary files, and the temporary files that could not be deleted at
            // once, retried by their daemon
            services.AddScoped<Services.Blob.BlobApiCleaner>();
            services.AddScoped<Services.Blob.StreamWrapHelperService>();
            services.AddSingleton<Services.Daemons.FileDeleteHelperService>();
            services.AddSingleton<Services.Daemons.FileDeleteOptions>();
            services.AddHostedService<Services.Daemons.FileDeleteDaemon>();
            // file contents through the blob APIs: the chunked contents of files (FileContentsDbUri)
            // read and written by their own processor, the other addresses by the host's; the blob
            // database is the module's; the business blob APIs of the department photo and the
            // signature data, with the blob token that lets its holder past their rights check
            services.AddLocalization();
            services.AddOptions<BlobDbOptions>().Configure(options =>
            {
                options.ProviderType = HbmProviderType.PostgreSQL;
                options.ConnectionString = connectionString;
                options.ProviderFactory = NpgsqlFactory.Instance;
            });
            services.AddScoped<BlobApiFileContentsProcessor>();
            services.AddScoped<BlobApiProcessorFactory, DeloBlobApiProcessorFactory>();
            services.TryAddSingleton<IMimeMappingService, MimeMappingService>();
            services.AddSingleton<BlobApiJsonWebToken>();
            services.AddScoped<BaseBusinessBlobApi, DepartmentBusinessBlobApi>();
            services.AddScoped<BaseBusinessBlobApi, RefFileEdsBusinessBlobApi>();

            // the mutation pipeline, outermost first: the extended protocol of the change as the
            // caller made it (success, or failed with the error of any step); database errors
            // translated; after the save the finishing steps and the reset of the modified flags;
            // before it the database user, the targets that were not found, the split into one save
            // per head, the removal of deleted files from their owners and the temporary keys; the
            // keys pushed to the search index once the logic has succeeded; the business logic with
            // the licence check around the save
            services.AddTransient<IMiddleware<MutationContext>, ExtProtMutationWare>();
            services.AddTransient<IMiddleware<MutationContext>, DbExceptionWare>();
            // after everything else of the operation has succeeded: the file contents let go during
            // it and the report files of deleted search requests are removed
            services.AddTransient<IMiddleware<MutationContext>, BlobApiCleanerWare>();
            services.AddTransient<IMiddleware<MutationContext>, FinalizeWare>();
            services.AddTransient<IMiddleware<MutationContext>, ResetModifiedFlagsWare>();
            services.AddTransient<IMiddleware<MutationContext>, ImpersonateWare>();
            services.AddTransient<IMiddleware<MutationContext>, NotExistsEntityWare>();
            services.AddTransient<IMiddleware<MutationContext>, HeadMutationLogicWare>();
            services.AddTransient<IMiddleware<MutationContext>, ClearLocalCacheWare>();
            services.AddTransient<IMiddleware<MutationContext>, SequenceMapWare>();
            // the keys of what is saved, gathered once they are real, are pushed to the search index
            // after the logic, the save and the reverse logic have succeeded
            services.AddTransient<IMiddleware<MutationContext>, SearchIndexerMutationWare>();
            services.AddTransient<IMiddleware<MutationContext>, MutationLogicWare>();
            services.AddSingleton<ExtProtMap>();
            services.AddSingleton<ISystemNameService, DeloSystemNameService>();
            services.AddSingleton<ICultureSelectionService, CultureSelectionService>();
            services.AddScoped<IMiddlewareContextFactory, MiddlewareContextFactoryDelo>();

            // extended protocol
            // The settings service reads the host's configuration; a host without one gets this.
            services.TryAddSingleton(configuration);
            services.Configure<ApplicationInfo>(configuration.GetSection(ApplicationInfo.ApplicationInfoName));
            services.AddHttpContextAccessor();
            services.AddSingleton<Briraria.Delo.Abstractions.Cfg.IAppSettings, Briraria.Delo.Abstractions.Cfg.AppSettingsFromService>();
            services.AddScoped<IDataContextExtProt, DataContextExtProt>();
            services.AddSingleton<IExtProtOverride, ExtProtOverrideDelo>();
            services.AddScoped<IExtProtWrite, ExtProtWriteDelo>();
            services.AddScoped<ExtProtHelperService>();
            services.AddSingleton<ExtProtSemReloadOptions>();
            services.AddHostedService<ExtProtSemReloadDaemon>();
            // Outside the authorization, so that a refused read is protocolled as failed.
            services.AddQueryMiddleware(typeof(ExtProtQueryWare<>));

            services.AddSingleton<IVisitStoreCache, VisitStoreCache>();
            services.AddScoped<RefLinkVisitedNodesHelperService>();
            services.AddScoped<NumcreationDocRcHelperService>();
            services.AddScoped<DocRcBuilder>();
            services.AddScoped<NumcreationPrjRcHelperService>();
            services.AddScoped<PrjRcRepository>();
            services.AddScoped<PrjRcBuilder>();
            // host-facing services: group operations on marked cards, successor departments,
            // the report scheduler's file storage, the SSTU fields of a card (one helper per card)
            services.AddScoped<GroupOperationService>();
            services.AddScoped<DepartmentHelperService>();
            services.AddScoped<IReportStorageService, ReportStorageService>();
            services.AddScoped<Func<IDocRc, SstuHelperService>>(sp =>
                docRc => new SstuHelperService(sp.GetRequiredService<DataContextHelperService>(), docRc));
            services.AddScoped<IRefFileQueryRightsChecker, RefFileQueryRightsCheckerDelo>();
            services.AddSingleton<IQueryRightsCheckerMapPart, QueryRightsCheckerMapPartDelo>();
            services.AddSingleton<IQueryRightsCheckerMapPart, QueryRightsCheckerMapPartAppSettings>();
            services.AddSingleton<QueryRightsCheckerMap>();
            services.AddScoped<QueryRightsCheckerFactory>();
            services.AddQueryMiddleware(typeof(QueryAuthorizationWare<>));
            return services;
        }

        /// <summary>
        /// A caching service is one instance, asked by the invalidation for the entries that a
        /// changed row touches.
        /// </summary>
        private static void AddCachingService<T>(IServiceCollection services) where T : class, ICachingServiceInvalidator<IDataContext>
        {
            services.AddSingleton<T>();
            services.AddSingleton<ICachingServiceInvalidator<IDataContext>>(sp => sp.GetRequiredService<T>());
        }

        /// <summary>
        /// Applies the module's model defaults after the data context has built its model.
        /// </summary>
        private sealed class DeloModelCustomizer(ModelCustomizerDependencies dependencies) : RelationalModelCustomizer(dependencies)
        {
            public override void Customize(ModelBuilder modelBuilder, DbContext context)
            {
                base.Customize(modelBuilder, context);
                modelBuilder.DefaultModelBuilderAction(HbmProviderType.PostgreSQL);
            }
        }
    }
}
