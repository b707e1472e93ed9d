/*
 * Guards classifier changes. The rights check requires the admin right first and then the given
 * technical right, and throws a business error naming the missing one. CheckForNotEmptyChanging
 * decides from the Entity Framework entry state whether to rethrow the exception the caller passes
 * in, so deletes and edits of filled fields are refused while new rows pass.
 */
using System;
using System.Linq;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Helpers;

public static class ClassifHelper
{
  #region Методы

  /// Проверка права доступа на изменение классификатора.
  [Obsolete("Используйте TechRightBase")]
  public static void ClassifCheckRights(IMiddlewareContext context, TechRight right)
  {
    // Gets the right's display name from resources in the TechRightNames culture.
    ClassifCheckRights(context, (int)right, TechRightNames.ResourceManager.GetString(right.ToString(), TechRightNames.Culture));
  }

  public static void ClassifCheckRights(IMiddlewareContext context, TechRightBase right)
  {
    ClassifCheckRights(context, (int)right, right.Name);
  }

  /// <summary>
  /// The admin check runs first, so a non-admin gets NO_RIGHT even if the technical right is also
  /// missing.
  /// </summary>
  private static void ClassifCheckRights(IMiddlewareContext context, int right, string name)
  {
    var user = context.GetDeloContext().User;
    if (!user.HasDeloRight(AbsoluteRightDelo.Admin))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
        "NO_RIGHT", AbsoluteRightNames.Admin);
    }

    if (!user.HasTechRight(TechRightBase.GetInstance(right)))
    {
      throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
        "CLASSIF_NO_RIGHT", name);
    }
  }

  /// Проверка редактирования записей классификатора на предмет отсутствия зависимостей.
  /// Если проходит - ссылочная целостность:
  /// - удаление элементов -> CASCADE
  /// - редактирование элементов:
  ///     если есть ссылки - обновление запрещается, если ссылок нет - обновление разрешается
  /// excludeFields - не проверяемые на сущности поля
  public static void CheckForNotEmptyChanging(EntityEntry entry, Exception ex, string[] excludeFields = null)
  {
    // New rows have no references, so they always pass.
    if (entry.State == EntityState.Added)
    {
      return;
    }

    excludeFields ??= Array.Empty<string>();

    switch (entry.State)
    {
      case EntityState.Deleted:
        // Every delete rethrows the caller's exception.
        throw ex;

      case EntityState.Modified:
      {
        foreach (var prop in entry.OriginalValues.Properties)
        {
          // Throws only when a property that is not excluded has changed and its original value
          // was non-empty, so filling an empty field, such as null to "A", passes.
          if (!excludeFields.Contains(prop.Name) &&
              entry.AnyFieldsChanged(prop) &&
              entry.OriginalValues[prop] != null && !string.IsNullOrEmpty(entry.OriginalValues[prop].ToString()))
          {
            throw ex;
          }
        }
      }
    // Other states, such as Unchanged, leave without throwing.
    break;
    }
  }
}
#endregion Методы
