using System;
using System.Linq;

using Briraria.Platform.Metadata;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Delo.Platform.Storage.Extensions
{
	/// <summary>
	/// Defines extension methods for <see cref="ModelBuilder"/>.
	/// </summary>
	public static class ModelBuilderExtensions
	{
		/// <summary>
		/// Применяет к модели настройки по умолчанию: именование, отключение триггеров и процедуру записи протокола.
		/// </summary>
		/// <remarks>
		/// Настройки по умолчанию.
		/// </remarks>
		/// <param name="modelBuilder">
		/// Помощник описания модели.
		/// </param>
		[Obsolete("Используйте метод с передачей HbmProviderType")]
		public static ModelBuilder DefaultModelBuilderAction(this ModelBuilder modelBuilder)
		{
			// определяем упрощенные именования, taken from EF Core PostgreSql provider
			// https://github.com/npgsql/efcore.pg
			modelBuilder.Model.SetAnnotation("UseProviderNaming", true);

			// Runs over every entity type already in the model; types added after this call get no
			// trigger entry.
			foreach (var entityType in modelBuilder.Model.GetEntityTypes())
			{
				// отключаем триггерные индексы
				((IConventionEntityType)entityType).Builder.HasTrigger("fake-trigger-name", false);
			}

			//Instead of using this directive, use the modelBuilder.Entity<Member>(eb => eb.InsertUsingStoredProcedure(...)) API.
#pragma warning disable CS0618 // Тип или член устарел
			modelBuilder.Entity(Type.GetType("Briraria.Delo.Platform.Storage.Model.ProtWrite, Briraria.Delo.Platform.Storage.Model.Impl"))
				.InsertUsingStoredProcedure("write_prot_internal", storedProcedureBuilder => storedProcedureBuilder.HasParameter("Id")
					.HasParameter("TableId")
					.HasParameter("OperId")
					.HasParameter("SuboperId")
					.HasParameter("OperDescribe")
					.HasParameter("RefIsn")
					.HasParameter("OperComment")
					.HasParameter("UserIsn")
					.HasParameter("IsnProtInfo"));
#pragma warning restore CS0618 // Тип или член устарел

			return modelBuilder;
		}

		/// <summary>
		/// Применяет к модели настройки по умолчанию: именование, отключение триггеров, процедуру записи протокола и связь адреса с организацией.
		/// </summary>
		/// <remarks>
		/// Настройки по умолчанию.
		/// </remarks>
		/// <param name="modelBuilder">
		/// Помощник описания модели.
		/// </param>
		/// <param name="providerType">
		/// Тип провайдера БД.
		/// </param>
		public static ModelBuilder DefaultModelBuilderAction(this ModelBuilder modelBuilder, HbmProviderType providerType)
		{
			// определяем упрощенные именования, taken from EF Core PostgreSql provider
			// https://github.com/npgsql/efcore.pg
			modelBuilder.Model.SetAnnotation("UseProviderNaming", true);

			foreach (var entityType in modelBuilder.Model.GetEntityTypes())
			{
				// отключаем триггерные индексы
				((IConventionEntityType)entityType).Builder.HasTrigger("fake-trigger-name", false);
			}

			// The audit-log insert maps to this procedure; only the parameter list below is fixed.
			var procName = "write_prot_internal";
			// For OraMda the procedure name is upper-cased; every other provider keeps the
			// lower-case name.
			if (providerType == HbmProviderType.OraMda)
			{
				procName = procName.ToUpper();
			}

			//Instead of using this directive, use the modelBuilder.Entity<Member>(eb => eb.InsertUsingStoredProcedure(...)) API.
#pragma warning disable CS0618
			modelBuilder.Entity(Type.GetType("Briraria.Delo.Platform.Storage.Model.ProtWrite, Briraria.Delo.Platform.Storage.Model.Impl"))
				.InsertUsingStoredProcedure(procName, storedProcedureBuilder => storedProcedureBuilder.HasParameter("Id")
					.HasParameter("TableId")
					.HasParameter("OperId")
					.HasParameter("SuboperId")
					.HasParameter("OperDescribe")
					.HasParameter("RefIsn")
					.HasParameter("OperComment")
					.HasParameter("UserIsn")
					.HasParameter("IsnProtInfo"));
#pragma warning restore CS0618

			// Address and OrganizCl are looked up by type name, so renaming either class breaks
			// this mapping at model build time.
			var addressBuilder = modelBuilder.Entity("Briraria.Delo.Platform.Storage.Model.Address");
			var orgBuilder = modelBuilder.Entity("Briraria.Delo.Platform.Storage.Model.OrganizCl");
			// Links Address.IsnOwner to OrganizCl.IsnNode instead of the primary key, and leaves
			// the owner optional so an address may have no organisation.
			addressBuilder.HasOne(orgBuilder.Metadata.ClrType).WithMany().HasForeignKey("IsnOwner")
				.HasPrincipalKey("IsnNode")
				.IsRequired(false);//ef2postgres subselect not supported in the index predicate https://github.com/npgsql/npgsql/issues/354
			// Finds the relationship just configured so its constraint name can be cleared.
			var fktoSetConstraintName = addressBuilder.Metadata.GetForeignKeys()
				.FirstOrDefault(f => f.PrincipalEntityType.ClrType == orgBuilder.Metadata.ClrType && f.Properties.Any(p => p.Name == "IsnOwner"));
			// With no matching foreign key the model is returned unchanged.
			if (fktoSetConstraintName is null)
			{
				return modelBuilder;
			}
			fktoSetConstraintName.SetConstraintName(null);

			return modelBuilder;
		}
	}
}
