/*
 * Validates changes to IFormatCl records and applies their follow-up effects. ApplyPreLogicAsync
 * stores the entity and the cached SysParms in fields and records a MutationEntry.
 * CheckRightsAsync then requires StreamScan functions to be enabled in SysParms, plus the admin,
 * FormatCl technical and StreamScan Adm rights. ApplyPostLogicAsync checks the priority, the
 * graphic and text format codes and the Color and Compr values that depend on them.
 * ApplyLogicReverseAsync works from the recorded entry: it requires exactly one Prioritet 1 row,
 * makes that row the system save format, and removes user SAVEFORMAT settings that point at a
 * deleted row.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Constants;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Properties;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
public class FormatClMutationLogic : BaseMutationLogic
{
    /// <summary>
    /// Set in ApplyPreLogicAsync and read by every later stage, including ApplyLogicReverseAsync.
    /// </summary>
    protected IFormatCl FormatCl;

    /// <summary>
    /// Set only in ApplyPreLogicAsync, so CheckRightsAsync needs pre-logic to have run first or it
    /// dereferences null.
    /// </summary>
    protected SysParms SysParms;

    public FormatClMutationLogic(IServiceProvider provider, IMiddlewareContext context)
        : base(provider, context)
    { }

    protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        // cast to reference type for driving properties
        FormatCl = (IFormatCl)entityEntry.Entity;

        SysParms = await ServiceProvider.GetRequiredService<SysParmsCachingService>().GetOrAddAsync(cancellationToken);

        // ApplyLogicReverseAsync later reads this recorded entry's state and changed fields from
        // Entries instead of the EntityEntry.
        Entries.Add(new MutationEntry(entityEntry.Entity, entityEntry.State, true, entityEntry.OriginalValues, entityEntry.CurrentValues, false));
    }

    protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        // Checked before any user right, so with StreamScan functions off even a fully privileged
        // user is refused.
        if (!SysParms.StreamscanFunctions())
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FORMAT_CL_STREAMSCAN_FUNCTIONS_DISABLED");
        }

        if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.Admin);
        }

        if (!User.HasTechRight(TechRightDelo.FormatCl))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", TechRightNames.FormatCl);
        }

        if (!User.HasStreamScanRight(StreamScanRightDelo.Adm))
        {
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("CLASSIF_NO_RIGHT", Resources.FormatCl_name);
        }

        return Task.CompletedTask;
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = new())
    {
        // проверка по типу файла для создаваемой записи таблицы
        if (entityEntry.State.IsAddOrUpdate())
        {
            // Prioritet may only be 0 or 1; ApplyLogicReverseAsync relies on this to count the
            // single priority row.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IFormatCl, long?>(FormatCl.Prioritet, nameof(FormatCl.Prioritet), 0L, 1L);

            // если заполнены не все поля - прекратить выполнение
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IFormatCl, string>(FormatCl.FormatGname, nameof(FormatCl.FormatGname));
            // FormatGname takes one of the listed graphic codes, and "no" stands for no graphic
            // format. Its value later selects the allowed Color and Compr sets.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IFormatCl, string>(FormatCl.FormatGname, nameof(FormatCl.FormatGname), "no", "bmp", "jpg", "tif", "png", "pdf");

            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IFormatCl, string>(FormatCl.FormatTname, nameof(FormatCl.FormatTname));
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IFormatCl, string>(FormatCl.FormatTname, nameof(FormatCl.FormatTname), "no", "txt", "rtf", "doc", "htm", "xls", "pdf");

            // Each code may be "no" on its own, but not both: at least one graphic or text format
            // must be chosen.
            if (FormatCl.FormatGname == "no" && FormatCl.FormatTname == "no")
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FORMAT_CL_GNAME_TNAME_REQUIRED");
            }

            // Null Color and Compr are replaced with 0 before validation. For "jpg", for example,
            // a missing Color becomes 0, which is not in {1, 2, 3}.
            FormatCl.Color ??= 0;
            FormatCl.Compr ??= 0;

            // Allowed colors depend on the graphic format: "no" and "pdf" allow only 0, "tif"
            // allows 2 or 3, and any other code allows 1 to 3. For example, "png" with Color 3
            // passes.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IFormatCl, long?>(FormatCl.Color, nameof(FormatCl.Color), FormatCl.FormatGname switch
            {
                "no" or "pdf" => new long?[] { 0L },
                "tif" => new long?[] { 2L, 3L },
                _ => new long?[] { 1L, 2L, 3L },
            });

            // Compr must be 0 unless the format is "tif". Then Color selects the set: Color 1
            // gives 1 to 4, Color 2 gives {1, 4, 5} and any other value gives {1, 5}. For example,
            // tif with Color 2 and Compr 3 fails.
            ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum<IFormatCl, long?>(FormatCl.Compr, nameof(FormatCl.Compr), FormatCl.FormatGname == "tif" ? FormatCl.Color switch
                {
                    1 => new long?[] { 1L, 2L, 3L, 4L },
                    2 => new long?[] { 1L, 4L, 5L },
                    _ => new long?[] { 1L, 5L },
                } : new long?[] { 0L });
        }

        // если запись удаляется, то сначала необходимо проверить не удаляются ли примечания к ней в результате
        if (FormatCl.Deleted == 0 && entityEntry.IsAddedOrAnyFieldsChanged(nameof(FormatCl.Note)) && await DataContextHelper.EntityHasDoubleValueAsync<IFormatCl>(entityEntry, nameof(FormatCl.Deleted), 0L, cancellationToken, nameof(FormatCl.Note)))
        {
            // Reached only for a live row (Deleted 0) whose Note was added or changed, when
            // EntityHasDoubleValueAsync, given Deleted 0 and Note, returns true. The cheap change
            // check runs first, so the query is skipped when Note is untouched.
            throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FORMAT_CL_NOTE_EXISTS");
        }
    }

    public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = new())
    {
        var entry = Entries.FirstOrDefault(p => p.IsBase);
        // Operator precedence groups this as Added or (Modified and Prioritet changed).
        if (entry.State == EntityState.Added || entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(FormatCl.Prioritet)))
        {
            // The state key belongs to DeloContext, so the count runs once across all FormatCl
            // rows handled in that context. The key is set only after both checks pass.
            if (DeloContext.GetLogicState("FormatClMutationLogic_PrioritetValidation", null) == default)
            {
                // только если ранее не было выполнено
                var prioritetCount = await DataContext.FormatCls.Where(f => f.Prioritet == 1).CountAsync(cancellationToken);
                if (prioritetCount == 0)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FORMAT_CL_PRIORITY_RECORD_MISSING");
                }

                if (prioritetCount > 1)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("FORMAT_CL_PRIORITY_RECORD_EXCEED");
                }

                DeloContext.SetLogicState("FormatClMutationLogic_PrioritetValidation", null, LogicState.ReversePassed);
            }

            // Only a row that has just become the priority row (added, or Prioritet changed, and
            // now 1) updates the system save format.
            if ((entry.State == EntityState.Added || entry.AnyFieldsChanged(nameof(FormatCl.Prioritet))) && FormatCl.Prioritet == 1L)
            {
                var sysParmsHelper = ServiceProvider.GetRequiredService<SysParmsHelperService>();
                await sysParmsHelper.LoadAsync(cancellationToken);

                // если текущий формат сохранения по умолчанию отличен от загружаемого - назначить его новым
                if (sysParmsHelper.GetSaveFormat() != FormatCl.IsnLclassif)
                {
                    // The extra SaveChangesAsync runs only when the stored save format differs,
                    // which avoids a needless write.
                    sysParmsHelper.SetSaveFormat(FormatCl.IsnLclassif);
                    await SaveChangesAsync(cancellationToken: cancellationToken);
                }
            }
        }

        // Groups as Deleted, or (Modified, Deleted changed and Deleted now 1), so both hard
        // deletion and marking as deleted trigger the cleanup.
        if (entry.State == EntityState.Deleted || entry.State == EntityState.Modified && entry.AnyFieldsChanged(nameof(FormatCl.Deleted)) && FormatCl.Deleted == 1)
        {
            // если запись помечается на удаление, то все записи в настройках пользователей, связанные с ней следует тоже удалить
            var userParms = await DataContext.UserParms.Where(p => p.ParmName == "SAVEFORMAT" && p.ParmValue == FormatCl.IsnLclassif.ToString() && p.IsnUserOwner != -99).ToListAsync(cancellationToken);
            if (userParms.Any())
            {
                foreach (var userParm in userParms)
                {
                    DataContext.SetDeletedState(userParm);
                }

                // Saves only when at least one setting was removed.
                await SaveChangesAsync(cancellationToken: cancellationToken);
            }
        }
    }
}
