/*
 * Checks and authorizes adding, changing and deleting an electronic-signature attachment
 * (IRefFileEds) of a reference file. ApplyPreLogicAsync runs first. It allows an edit only when
 * every changed field is in _modifiedFields, and it can block deletion through system parameters.
 * It then loads the parent RefFile with its tracking state and initializes the parent card chosen
 * by KindDoc. CheckRightsAsync and ApplyPostLogicAsync read the fields it sets: RefFileEds,
 * RefFile, RefFileState and Handle. CheckRightsAsync applies read, sign, copy and delete rules for
 * that card. ApplyLogicReverseAsync saves the parent card that matches the file.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Cryptography;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.HandleSources;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Constants;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
	/// Класс, описывающий бизнес-логику создания и редактирования вложения сертификата ЭП.
	/// </summary>
	public class RefFileEdsMutationLogic : BaseRefFileMutationLogic
    {
        /// <summary>
        /// Вложение сертификата ЭП.
        /// </summary>
        protected IRefFileEds RefFileEds;

        /// <summary>
        /// Массив полей, представляющих бизнес-атрибуты сертификата ЭП. Эти атрибуты редактируются безопасно и независимо.
        /// </summary>
        private readonly string[] _modifiedFields =
        {
            nameof(IRefFileEds.EdsCertStatus),
            nameof(IRefFileEds.EdsHashStatus),
            nameof(IRefFileEds.EdsStatusTime),
            nameof(IRefFileEds.MipaAuthority),
            nameof(IRefFileEds.MipaAuthorityChecker),
            nameof(IRefFileEds.MipaAuthorityTime),
            nameof(IRefFileEds.MipaDigestId),
            nameof(IRefFileEds.MipaValidity)
        };

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RefFileEdsMutationLogic"/>.
        /// </summary>
        /// <param name="provider">Поставщик сервисов.</param>
        /// <param name="context">Контекст выполнения операции создания или редактирования сущности.</param>
        public RefFileEdsMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <inheritdoc/>
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // An edit passes only if all changed properties are in _modifiedFields. For example,
            // changing only EdsCertStatus and EdsStatusTime passes, but changing EdsData as well
            // throws.
            if (entityEntry.State == EntityState.Modified
                && entityEntry.AnyFieldsChangedExceptOf(_modifiedFields))
            {
                //Исключение внесения изменений кроме бизнес-полей ЭП не документе
                throw new InvalidOperationException(SystemErrors.REF_FILE_EDS_NO_MODIFY);
            }

            // The delete ban comes from system parameters. Putting
            // CustomArgumentIgnoreEdsDeleteDenied in the middleware context bypasses it.
            if (entityEntry.State == EntityState.Deleted)
            {
                SysParms sysParms = await DataContextHelper.GetSysParmsAsync(cancellationToken);
                if (!Context.ContainsKey<CustomArgumentIgnoreEdsDeleteDenied>()
                    && sysParms.EdsDeleteDenied())
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("REF_FILE_EDS_NO_DELETE");
                }
            }

            // Stored in a field because CheckRightsAsync, CheckDeleteRightsAsync and
            // ApplyPostLogicAsync read it later, so this method must run before them.
            RefFileEds = (IRefFileEds)entityEntry.Entity;

            // Loads the owning file through the navigation reference, allowing the normal cache.
            IRefFile refFile = await DataContextHelper.GetEntityFromReferenceAsync(
                RefFileEds,
                p => p.RefFile,
                cancellationToken: cancellationToken,
                cacheUse: CacheUse.Normal
            );

            RefFile = refFile;
            // Keeps the parent file's own tracking state. Later checks use it to tell whether the
            // parent is also being changed or deleted in the same save.
            RefFileState = DataContext.Entry(RefFile).State;
            
            // Невалидная версионность
            if (RefFile.RefFileType == 8)
            {
                // Thrown when the parent file's RefFileType is 8. The message fills the
                // COLUMN_FILLED_INVALID format with the resource names of the signature attachment
                // and of the file.
                throw new InvalidOperationException(string.Format(
                        SystemErrors.COLUMN_FILLED_INVALID,
                        Model.Properties.Resources.RefFile_RefFileEds_name,
                        Model.Properties.Resources.RefFile_name)
                    );
            }
            
            // Only one parent card is initialized, chosen by KindDoc: Prj, a document card kind,
            // or Resolution. For any other kind none of these initializers is called.
            if (RefFile.KindDoc == BaseDocKindDoc.Prj) await InitPrjRcByPrimaryKeyAsync(RefFile.IsnRefDoc, cancellationToken);
            else if (DocPrjHelper.IsDocRcKindDoc(RefFile.KindDoc)) await InitDocRcByPrimaryKeyAsync(RefFile.IsnRefDoc, cancellationToken);
            else if (RefFile.KindDoc == BaseDocKindDoc.Resolution) await InitResolutionByPrimaryKeyAsync(RefFile.IsnRefDoc, cancellationToken);
            
            // Handle points at the signature data. CheckCopyRightsAsync later resolves its source
            // to detect data copied from another signature record.
            Handle = RefFileEds.EdsData;

            if (entityEntry.State == EntityState.Added && RefFileEds.IdCertificate == null)
            {
                // A new record with no IdCertificate gets "-1", so the column is not left null.
                RefFileEds.IdCertificate = "-1";
            }
        }

        /// <inheritdoc/>
        protected override async Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            // For a Prj card, every check in this branch runs only when neither the card nor the
            // file has pending changes. If either is being changed in the same save, the whole
            // branch is skipped.
            if (RefFile.KindDoc == BaseDocKindDoc.Prj)
            {
                // Проверки на проектной карточке
                if (!PrjRcState.HasAnyChange() && !RefFileState.HasAnyChange())
                {
                    // Fails with OTHER_76 when the current user cannot read the Prj card.
                    if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("OTHER_76");
                    }

                    // Хотя бы одно поле из списка менялось AnyFieldsChanged - в дальнейшем не влиет, т.к. сохранение (обновление) в любом случае доступно
                    if (entityEntry.State == EntityState.Modified &&
                        entityEntry.AnyFieldsChanged(_modifiedFields))
                    {
                        // An edit that touches the listed fields needs only file-read rights on
                        // the original card. An add, a delete, or an edit that touches none of the
                        // listed fields needs the sign right instead.
                        if (!await OriginalPrjRcSecurityService.CanReadFileAsync(RefFile, cancellationToken))
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_READ_RIGHT");
                        }

                        //Сохранение (обновление) доступно.	
                    }
                    else
                    {
                        // Снимать и ставить новую ЭП могут:
                        if (!await OriginalPrjRcSecurityService.CanSignFileAsync(RefFile, cancellationToken))
                        {
                            // Raised when the user may not remove or place a signature on this
                            // file.
                            throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_EDS_NO_RIGHT");
                        }
                    }
                }
            }
            else if (DocPrjHelper.IsDocRcKindDoc(RefFile.KindDoc))
            {
                // Проверки на карточке документа
                if (!DocRcState.HasAnyChange() && !RefFileState.HasAnyChange())
                {
                    // The card-read check runs only when neither card nor file changed. Unlike the
                    // Prj branch, the read-file and sign checks below run in every case.
                    if (!await DocRcSecurityService.CanReadAsync(cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("DOC_RC_NO_READ_RIGHT");
                    }
                }

                // Хотя бы одно поле из списка менялось AnyFieldsChanged - в дальнейшем не влиет, т.к. сохранение (обновление) в любом случае доступно
                if (entityEntry.State == EntityState.Modified &&
                    entityEntry.AnyFieldsChanged(_modifiedFields))
                {
                    // Same rule as the Prj branch: an edit touching the listed fields needs only
                    // file-read rights on the original card.
                    if (!await OriginalDocRcSecurityService.CanReadFileAsync(RefFile, cancellationToken))
                    {
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_NO_READ_RIGHT");
                    }

                    //Сохранение (обновление) доступно.	
                }
                else
                {
                    // Снимать и ставить новую ЭП могут:
                    if (!await OriginalDocRcSecurityService.CanSignFileAsync(RefFile, cancellationToken))
                    {
                        // Any other operation on a document card's file needs the sign right.
                        throw BusinessErrorLoc<BusinessLogicException>("REF_FILE_EDS_NO_RIGHT");
                    }
                }
            }
            else if (RefFile.KindDoc == BaseDocKindDoc.Resolution)
            {

                // Resolution files use the shared resolution rights check from the base class.
                await CheckBaseResolutionRightsAsync(cancellationToken);
            }
            else if (RefFile.RefFileType == BaseRefFileType.BufMessage)
            {
                // A file whose RefFileType is BufMessage uses the base class buffer-message check,
                // whatever its KindDoc.
                await CheckBufMessageRightsAsync(cancellationToken);
            }
            else if (RefFile.RefFileType != BaseRefFileType.Control) throw new NotSupportedException($"{RefFile.KindDoc} is not supported for now.");

            // Copy and delete checks run for every kind that reaches here. That includes a Control
            // RefFileType, which gets no kind-specific check above.
            await CheckCopyRightsAsync(cancellationToken);
            // Does nothing unless this record itself is being deleted.
            await CheckDeleteRightsAsync(entityEntry, cancellationToken);
        }

        /// <summary>
        /// Выполняет бизнес-операции и контроли при удалении вложения сертификата ЭП, не подходящие для Model.OnDelete.
        /// На тот случай, если уже выполнилась операция OnDelete, сохраняем состояние родительских сущностей.
        /// </summary>
        /// <param name="entityEntry">Экземпляр <see cref="EntityEntry"/>, в котором содержится информация о сущности.</param>
        /// <param name="cancellationToken">Токен отмены.</param>
        private async Task CheckDeleteRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Delete rules apply only when the signature record is deleted on its own.
            if (entityEntry.State != EntityState.Deleted) return;
            // When the parent file is deleted in the same save, the signature goes with it and
            // these rules are skipped.
            if (RefFileState == EntityState.Deleted) return;
            // The same skip applies when the parent resolution is being deleted.
            if (ResolutionEntry != null && ResolutionEntry.State == EntityState.Deleted) return;

            // On a Prj card, a signature with DuePerson is matched to the card's visa or sign
            // entry for that person. SingleOrDefault throws if two entries share that DuePerson.
            if (!string.IsNullOrEmpty(RefFileEds.DuePerson) &&
                RefFile.KindDoc == BaseDocKindDoc.Prj)
            {
                IPrjVisaSign prjVisaSign = (await DataContextHelper.GetCollectionAsync(
                    PrjRc,
                    p => p.PrjVisaSigns,
                    cancellationToken
                )).SingleOrDefault(p => p.DuePerson == RefFileEds.DuePerson);

                if (prjVisaSign != null)
                {
                    // For a visa entry, deletion passes if the user holds VisaProject for
                    // DuePerson or CanManageEndorseAsync returns true.
                    if (prjVisaSign.Kind == VisaSignKind.Visa)
                    {
                        bool canVisa = await UserRightsHelperService.HasDeloRightForAsync(
                            AbsoluteRightDelo.VisaProject,
                            RefFileEds.DuePerson,
                            cancellationToken);

                        bool canNotVisaAnotherPerson = await PrjRcSecurityService.CanManageEndorseAsync(cancellationToken);

                        if (!canVisa && !canNotVisaAnotherPerson)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_60");
                        }
                        
                        // Returning here skips the admin and certificate checks below.
                        return;

                    }
                    else
                    {
                        // For any other entry kind, the same test uses SignProject and
                        // CanManageSignAsync.
                        bool canSign = await UserRightsHelperService.HasDeloRightForAsync(
                            AbsoluteRightDelo.SignProject,
                            RefFileEds.DuePerson,
                            cancellationToken);

                        bool canNotSignAnotherPerson = await PrjRcSecurityService.CanManageSignAsync(cancellationToken);

                        if (!canSign && !canNotSignAnotherPerson)
                        {
                            throw BusinessErrorLoc<BusinessLogicException>("TASK_76");
                        }

                        // Ends the check, again skipping certificate verification.
                        return;
                    }
                }
            }

            // This is reached when DuePerson is empty, the card is not Prj, or no entry matches.
            // An administrator may then delete without proof.
            if (User.HasDeloRight(AbsoluteRightDelo.Admin)) return;

            IEdsHelperService edsHelper = ServiceProvider.GetRequiredService<IEdsHelperService>();

            // Other users must pass CustomArgumentRemoveRefFileEds with content and a signature.
            // They are checked against the stored record in a new base context that has
            // ExtProtOperationType.None.
            if (Context.TryGetValue(out CustomArgumentRemoveRefFileEds customArgment))
            {
                CheckCertResult checkCertResult = await edsHelper.CheckCertAsync(
                    RefFileEds, 
                    customArgment.content, 
                    customArgment.signature, 
                    MiddlewareHelper.CreateBaseContext(
                        DataContext, 
                        User, 
                        false, 
                        cancellationToken: cancellationToken, 
                        extProtOperationType: ExtProtOperationType.None)
                    );

                if (checkCertResult.IsFail())
                {
                    // The failed result's own exception is rethrown unchanged.
                    throw checkCertResult.Exception;
                }
            }
            else
            {
                // Without the removal argument there is nothing to verify, so deletion is refused.
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("EDS_CERT_UNABLE_TO_CHECK");
            }

        }

        /// <summary>
        /// Checks that the user may read the source file when the signature data was copied from
        /// another signature record.
        /// </summary>
        private async Task CheckCopyRightsAsync(CancellationToken cancellationToken = default)
        {
            // Проверка прав для сохранения копии файла
            if (HasBlobDataWithContentsHandle())
            {
                // When the blob handle's root is IRefFileEds, the data belongs to an existing
                // record. Its first key value is taken as that record's id, and the rights of that
                // record's file are checked.
                Handle handle = Handle.GetSource<HandleSource>().Value;
                if (handle.Root == nameof(IRefFileEds))
                {
                    var id = (long?)handle.KeyValues[0];
                    IRefFileEds refFileEds = await DataContextHelper.GetEntityByPrimaryKeyAsync<IRefFileEds>(id, cancellationToken);
                    IRefFile refFile = await DataContextHelper.GetEntityFromReferenceAsync(refFileEds, p => p.RefFile, cancellationToken: cancellationToken);

                    await CheckCopyRightsInnerAsync(refFile, cancellationToken);
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // A new record gets its key from the seq_ref_file_eds sequence.
                RefFileEds.IsnRefFileEds = await DataContextHelper.GetSeqAsync("seq_ref_file_eds", cancellationToken);
            }
            
            // A new signature must carry data: if EdsData was never set, the insert is refused.
            if (entityEntry.State == EntityState.Added && !RefFileEds.EdsData.IsModified())
            {
                throw new InvalidOperationException(SystemErrors.REF_FILE_EDS_NO_CONTENTS);
            }

            // Card-level checks run only for a loaded Prj card. They are skipped when the only
            // change is an edit limited to the listed fields.
            if (PrjRc != null)
            {
                if (entityEntry.State != EntityState.Modified ||
                    entityEntry.AnyFieldsChangedExceptOf(_modifiedFields))
                {
                    CheckPrjRcCurrentFlag();
                    CheckPrjStage(entityEntry);
                }
            }
        }

        /// <inheritdoc/>
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // Saves the parent card, tested in this order: Prj, then RefFileType 1, then
            // Resolution. A resolution file whose RefFileType is 1 therefore takes the RcSaveAsync
            // branch.
            if (RefFile.KindDoc == BaseDocKindDoc.Prj)
            {
                await PrjSaveAsync(cancellationToken);
            }
            else if (RefFile.RefFileType == 1)
            {
                await RcSaveAsync(cancellationToken);
            }
            else if (RefFile.KindDoc == BaseDocKindDoc.Resolution)
            {
                await ResolutionSaveAsync(cancellationToken);
            }
        }
    }
}
