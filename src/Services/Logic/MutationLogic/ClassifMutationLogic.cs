/*
 * Applies the save rules for the classifier entities listed in SupportedTypes: a rights check per
 * entity type, a uniqueness check on extended-description API names, protocol records for dossier
 * status classifiers, and follow-up work after saving. ApplyPreLogicAsync inspects each entry
 * before the save and records what must happen later in the private fields at the end of the
 * class. ApplyLogicReverseAsync reads those fields after the save to add or remove dossier folder
 * items and to rewrite region full paths. Each field holds one entity, so a later matching entry
 * replaces an earlier one.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model.Helpers;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;

/// <summary>
/// Описание класса логики модификации для любого классифайра 
/// </summary> 
public class ClassifMutationLogic : BaseMutationLogic
{
  /// <summary>
  /// Поддерживаемые классифайры
  /// </summary> 
  public static readonly Dictionary<Type, TechRightBase> SupportedTypes = new()
  {
    { typeof(IAddrCategoryCl), TechRightDelo.AdresatCategories },
    { typeof(IArCategory), TechRightDelo.ArrDescripts },
    { typeof(IArCls), TechRightDelo.ArrDescripts },
    { typeof(IArClsControl), TechRightDelo.ArrDescripts },
    { typeof(IArClsField), TechRightDelo.ArrDescripts },
    { typeof(IArValueList), TechRightDelo.ArrDescripts },
    { typeof(ICalendarCl), TechRightDelo.CalendarSettings },
    { typeof(ICitstatusCl), TechRightDelo.Citstatuses },
    { typeof(IDeliveryCl), TechRightDelo.DeliveryTypes },
    { typeof(IDocgroupCl), TechRightDelo.Docgroups },
    { typeof(IDocvidCl), TechRightDelo.DocVid },
    { typeof(IEdsCategoryCl), TechRightDelo.EdsCategory },
    { typeof(IFileTypeCl), TechRightDelo.FileTypes },
    { typeof(IAddressVidCl), TechRightDelo.AdresatCategories },
    { typeof(INotifyCl), TechRightDelo.NotificationManage },
    { typeof(IOrgTypeCl), TechRightDelo.OrganizTypes },
    { typeof(IReestrtypeCl), TechRightDelo.ReestrTypes },
    { typeof(IRegionCl), TechRightDelo.Regions },
    { typeof(IResolutionCategoryCl), TechRightDelo.ResCategories },
    { typeof(IResprjPriorityCl), TechRightDelo.ResPriority },
    { typeof(IResprjStatusCl), TechRightDelo.ResPrjStatus },
    { typeof(ISecurityCl), TechRightDelo.SecurGrifs },
    // InteDoc
    { typeof(ISevChannel), TechRightDelo.SevCL },
    { typeof(ISevCollision), TechRightDelo.SevCL },
    { typeof(ISevParticipant), TechRightDelo.SevCL },
    { typeof(ISevSyncReport), TechRightDelo.SevCL },
    { typeof(ISevParticipantRule), TechRightDelo.SevCL },
    { typeof(ISevRule), TechRightDelo.SevCL },
    // Классификаторы
    { typeof(ISignKindCl), TechRightDelo.VisaTypes },
    { typeof(IStatusExecCl), TechRightDelo.ExecStatuses },
    { typeof(IStatusReplyCl), TechRightDelo.ReplyStatuses },
    { typeof(IVisaTypeCl), TechRightDelo.VisaTypes },
    { typeof(IFileCategoryCl), TechRightDelo.FileCategory },
    { typeof(IPrjStageCl), TechRightDelo.PrjStage },
    { typeof(IMedoNodeCl), TechRightDelo.MedoCL },
    { typeof(ISrchGroup), TechRightDelo.SrchGroup },
    { typeof(ISrchGroupItem), TechRightDelo.SrchGroup},
    { typeof(IDosStatusCl), TechRightDelo.DosStatusCl},
    {typeof(IProlongationReasonCl),TechRightDelo.ProlongationReasons}
  };

  /// <summary>
  /// Passes provider and context to the base class; all per-save state lives in the private fields
  /// at the end of the class.
  /// </summary>
  public ClassifMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
  {
  }

  /// <summary>
  /// Проверка уникальности значения колонки из расширенного описания 
  /// </summary>
  public static async Task CheckArDescriptAsync(EntityEntry entityEntry, IDataContext db, DataContextHelperService dataContextHelper, CancellationToken cancellationToken = default)
  {
    // The uniqueness check runs for added and modified entries.
    if (entityEntry.State.IsAddOrUpdate())
    {
      // The cast requires the entity to implement IArDescript; any other entity throws
      // InvalidCastException here.
      var arDescript = (IArDescript)entityEntry.Entity;

      // Names match when they are equal after dropping underscores and ignoring case, within the
      // same Owner, so "Doc_Name" and "docname" collide.
      var arDescripts = db.ArDescripts.Where(p => p.ApiName.Replace("_", "").ToLower() == arDescript.ApiName.Replace("_", "").ToLower()
                                                  && p.Owner == arDescript.Owner);
      if (entityEntry.State == EntityState.Modified)
      {
        // A modified row must not count itself, so its own key is excluded; otherwise saving an
        // unchanged name would always fail.
        arDescripts = arDescripts.Where(p => p.IsnArDescript != arDescript.IsnArDescript);
      }

      // Also checks tracked, not-deleted entities that are not yet in the database, so two new
      // rows with the same name in one save are caught; ReferenceEquals keeps the entity from
      // matching itself.
      var arDescriptInChangeTracker = db.ChangeTracker.Get<IArDescript>(p => p.State != EntityState.Deleted).Where(p => ReferenceEquals(p, arDescript) == false
                                                                                              && p.ApiName.Replace("_", "").Equals(arDescript.ApiName.Replace("_", ""), StringComparison.OrdinalIgnoreCase)
                                                                                              && p.Owner == arDescript.Owner).Any();

      bool anyArDescript = arDescriptInChangeTracker;
      // The database query runs only when the change tracker found no duplicate.
      if (!arDescriptInChangeTracker)
      {
        anyArDescript = await arDescripts.AnyAsync(cancellationToken);
      }

      if (anyArDescript)
      {
        var apiName = arDescript.ApiName;
        // The error carries the duplicate name plus the localized names of the ApiName column and
        // of the entity.
        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("COLUMN_HAS_DOUBLE_VALUE", apiName, ResourceHelper<ResourceManagerWrapperDelo>.GetResource<IArDescript>("ApiName", "_name"), ResourceHelper<ResourceManagerWrapperDelo>.GetResource<IArDescript>(null, "_name"));
      }
    }
  }

  /// <summary>
  /// Логика выполняемая до сохранения
  /// </summary>
  protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    // Only a modification that actually changes ClearCabinet schedules the post-save folder item
    // work.
    if (entityEntry.Entity is IDosStatusCl dosStatusCl && entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("ClearCabinet"))
    {
      _updateDosStatusClClearCabinet = true;
      _dosStatusCl = dosStatusCl;
    }
    else if (entityEntry.Entity is IRegionCl regionCl)
    {
      if (entityEntry.State == EntityState.Added)
      {
        // A new region gets its path from its ancestors right away, e.g. "Moscow" under "Russia"
        // becomes "Russia/Moscow".
        regionCl.FullPath = await GetRegionFullPathAsync(regionCl, regionCl.ClassifName, cancellationToken);
      }
      else if (entityEntry.State == EntityState.Modified && entityEntry.AnyFieldsChanged("ClassifName"))
      {
        _updateRegionClFullPath = true;
        // The old path is built from the original name so that the post-save SQL can find and
        // replace that prefix in descendant rows.
        _originalFullPath = await GetRegionFullPathAsync(regionCl, (string)entityEntry.OriginalValues["ClassifName"], cancellationToken);
        _fullPath = await GetRegionFullPathAsync(regionCl, regionCl.ClassifName, cancellationToken);
        _regionCl = regionCl;

        // The UserData flag makes the region lock request happen only once per context, however
        // many regions are renamed.
        if (Context.UserData.ContainsKey("Briraria.Delo.DbLock.Briraria.Delo.Platform.Storage.Model.IRegionCl") == false)
        {
          Context.UserData.Add("Briraria.Delo.DbLock.Briraria.Delo.Platform.Storage.Model.IRegionCl", true);
          await DbLock.GetAsync(DataContext.Database, "Briraria.Delo.DbLock.Briraria.Delo.Platform.Storage.Model.IRegionCl", cancellationToken);
        }
      }
    }
  }

  /// <summary>
  /// Climbs the ParentNode chain, prepending each ancestor's name and a slash, e.g. Moscow →
  /// Central → Russia gives "Russia/Central/Moscow". Climbing stops at a missing parent or at one
  /// whose name is blank, even if that parent has its own parent.
  /// </summary>
  private async Task<string> GetRegionFullPathAsync(IRegionCl region, string fullPath, CancellationToken cancellationToken = default)
  {
    var parentRegion = await DataContextHelper.GetEntityFromReferenceAsync(region, p => p.ParentNode, cancellationToken);
    if (parentRegion != null && string.IsNullOrWhiteSpace(parentRegion.ClassifName) == false)
    {
      fullPath = parentRegion.ClassifName + @"/" + fullPath;
      fullPath = await GetRegionFullPathAsync(parentRegion, fullPath, cancellationToken);
    }
    return fullPath;
  }

  /// <summary>
  /// Проверка прав вставки или изменения
  /// </summary>
  protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    // The indexer throws KeyNotFoundException when the entity's main interface is not a key of
    // SupportedTypes.
    var iface = entityEntry.Entity.GetDataContextMainInterface();
    ClassifHelper.ClassifCheckRights(Context, SupportedTypes[iface]);
    return Task.CompletedTask;
  }

  /// <summary>
  /// Запись в protocol write
  /// </summary>
  protected override Task WriteProtAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
  {
    // Only dossier status classifiers write a protocol record here; other classifier types write
    // nothing.
    if (entityEntry.Entity is IDosStatusCl dosStatusCl)
    {
      if (entityEntry.State == EntityState.Added)
      {
        ProtWrite.Write(dosStatusCl, "DSC", "I", "I", "BAS", dosStatusCl.IsnLclassif, null);
      }
      else if (entityEntry.State == EntityState.Modified)
      {
        // Modifications record a comment built from these five fields only.
        ProtWrite.Write(dosStatusCl, "DSC", "U", "U", "BAS", dosStatusCl.IsnLclassif, null, entityEntry.GetModifiedComment("ClassifName", "ClearCabinet", "Note", "Protected", "Deleted"));
      }
    }
    return Task.CompletedTask;
  }

  /// <summary>
  /// Создание или удаление элемента dos_folder_item
  /// </summary>
  private async Task CreateOrDeleteDosFolderItemAsync(CancellationToken cancellationToken = default)
  {
    if (_updateDosStatusClClearCabinet)
    {
      // A value of 1 removes the folder items of every dossier whose latest journal entry has this
      // status. Any other value adds such items to the cabinet folders of the departments whose
      // access rows file the dossier (FolderFlag 1) instead.
      if (_dosStatusCl.ClearCabinet == 1)
      {
        // For each dossier the latest journal entry is the one with the highest IsnDosJournal;
        // dossiers whose latest entry has this status supply their access rows, and the folder
        // items pointing to those rows are loaded for deletion.
        List<IDosFolderItem> dosFolderItems = await DataContext.DosFolderItems
          .Where(dfi => DataContext.DosJournals
            .GroupBy(p => p.IsnDossier)
            .Select(p => new { IsnDosJournal = p.Max(m => m.IsnDosJournal) })
            .Join(DataContext.DosJournals.Where(j => j.IsnDosStatus == _dosStatusCl.IsnLclassif),
                  gj => gj.IsnDosJournal,
                  j => j.IsnDosJournal,
                  (gj, j) => j)
            .Join(DataContext.DosAcls,
                  j => j.IsnDossier,
                  a => a.IsnDossier,
                  (j, a) => a)
            .Where(p => p.IsnDosAcl == dfi.IsnDosAcl)
            .Any()).AsNoTracking().ToListAsync(cancellationToken);
        // Skips the extra save when nothing matched.
        if (dosFolderItems.Count > 0)
        {
          foreach (var item in dosFolderItems)
          {
            // The items were read with AsNoTracking, so they are attached in the deleted state
            // explicitly.
            DataContext.SetDeletedState(item);
          }
          // This save runs inside the post-save step, as a second save.
          await SaveChangesAsync(cancellationToken: cancellationToken);
        }
      }
      else
      {
        // Находим папки
        var prj = DataContext.DosJournals
          .GroupBy(p => p.IsnDossier)
          .Select(p => new { IsnDosJournal = p.Max(m => m.IsnDosJournal) })
          .Join(DataContext.DosJournals.Where(j => j.IsnDosStatus == _dosStatusCl.IsnLclassif),
                gj => gj.IsnDosJournal,
                j => j.IsnDosJournal,
                (gj, j) => j)
          .Join(DataContext.DosAcls.Where(a => a.FolderFlag == 1), j => j.IsnDossier, a => a.IsnDossier, (j, a) => a)
          .Join(DataContext.Departments.Where(d => d.IsnCabinet != null), a => a.DueDep, d => d.Due, (a, d) => new { IsnDosAcl = a.IsnDosAcl, IsnCabinet = d.IsnCabinet })
          .Join(DataContext.Folders.Where(f => (int)f.FolderKind == 10 && f.UserCount > 0), d => d.IsnCabinet, f => f.IsnCabinet, (d, f) => new
          {
            IsnDosAcl = d.IsnDosAcl,
            IsnFolder = f.IsnFolder
          });
        // Drops folder and access row pairs that already have an item, so repeated runs add no
        // duplicates.
        prj = prj.Where(p => !DataContext.DosFolderItems.Any(dfi => dfi.IsnFolder == p.IsnFolder && dfi.IsnDosAcl == p.IsnDosAcl));
        // Each result pairs an access row with a folder of kind 10 that has users, in the cabinet
        // of the access row's department.
        var createListItems = await prj.ToListAsync(cancellationToken);

        if (createListItems.Count > 0)
        {
          foreach(var item in createListItems)
          {
            var newItem = DataContext.CreateDosFolderItem();
            newItem.IsnDosAcl = item.IsnDosAcl;
            newItem.IsnFolder = item.IsnFolder;
            newItem.GreenFlag = 1;
            // New items are staged and written together by the single save below.
            DataContext.SetAddedState(newItem);
          }
          await SaveChangesAsync(cancellationToken: cancellationToken);
        }
      }
    }

  }

  /// <summary>
  /// Обновляем некоторые атрибуты в регионах из-за смены 'ClassifName'
  /// </summary>
  private async Task UpdateRegionClFullPathAsync(CancellationToken cancellationToken = default)
  {
    // Nothing to do unless a region name changed before the save.
    if (_updateRegionClFullPath == false)
    {
      return;
    }

    // Replaces the old path prefix with the new one on every row whose Due starts with the renamed
    // region's Due. E.g. old "Russia/Moscow" (13 characters), new "Russia/Moskva", row
    // "Russia/Moscow/Center" (20 characters): the substring from position 14 of length 7 is
    // "/Center", giving "Russia/Moskva/Center". The three statements are the same update in three
    // SQL dialects.
    await DataContextHelper.ExecuteAsync(
      $"update region_cl set full_path = {_fullPath} + substring(full_path, len({_originalFullPath}) + 1, len(full_path) - len({_originalFullPath})) where due like {_regionCl.Due} + '%'",
      $"update region_cl set full_path = {_fullPath} || substring(full_path, length({_originalFullPath}) + 1, length(full_path) - length({_originalFullPath})) where due like {_regionCl.Due} || '%'",
      $"update region_cl set full_path = {_fullPath} || substr(full_path, length({_originalFullPath}) + 1, length(full_path) - length({_originalFullPath})) where due like {_regionCl.Due} || '%'",
      cancellationToken);
  }


  /// <summary>  
  /// Логика выполняемая после сохранения
  /// </summary>  
  public async override Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
  {
    // Both steps check their own flags, so each is skipped when the pre-save step set nothing.
    await CreateOrDeleteDosFolderItemAsync(cancellationToken);
    await UpdateRegionClFullPathAsync(cancellationToken);
  }

  /// <summary>
  /// Set by ApplyPreLogicAsync when ClearCabinet changes; _dosStatusCl holds the status it applies
  /// to.
  /// </summary>
  private bool _updateDosStatusClClearCabinet = false;
  private IDosStatusCl _dosStatusCl;

  /// <summary>
  /// Set by ApplyPreLogicAsync when a region is renamed; the paths and _regionCl feed the SQL
  /// update after the save.
  /// </summary>
  private bool _updateRegionClFullPath = false;
  private IRegionCl _regionCl;
  private string _originalFullPath;
  private string _fullPath;
}
