using System.Text.RegularExpressions;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The EF Core context of the module's tables. Tables and columns are named in lower-case snake
/// case (DocRc.IsnDoc -> doc_rc.isn_doc) unless a class names its table.
/// </summary>
public partial class DataContext : DbContext, IDataContext, IDataContextCaching
{
    /// <summary>
    /// Dates are stored without time zone, whatever the kind of the DateTime, as the module's code
    /// expects of its databases.
    /// </summary>
    static DataContext() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

    public DataContext(DbContextOptions<DataContext> options) : base(options)
    {
    }

    /// <summary>
    /// Text columns may be empty unless a key or the schema says otherwise.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Conventions.Remove<NonNullableReferencePropertyConvention>();
        // Contents are stored as bytes; a handle counts as changed when it gets other contents.
        configurationBuilder.Properties<Handle>().HaveConversion<HandleConverter, HandleComparer>();
        // A project's text is kept in one column as JSON (its text and its version's number).
        configurationBuilder.Properties<PrjTextRtf>().HaveConversion<PrjTextRtfConverter, PrjTextRtfComparer>();
    }

    private class PrjTextRtfConverter() : ValueConverter<PrjTextRtf, string>(
        p => System.Text.Json.JsonSerializer.Serialize(p, (System.Text.Json.JsonSerializerOptions)null),
        p => System.Text.Json.JsonSerializer.Deserialize<PrjTextRtf>(p, (System.Text.Json.JsonSerializerOptions)null));

    private class PrjTextRtfComparer() : ValueComparer<PrjTextRtf>(
        (a, b) => System.Text.Json.JsonSerializer.Serialize(a, (System.Text.Json.JsonSerializerOptions)null) == System.Text.Json.JsonSerializer.Serialize(b, (System.Text.Json.JsonSerializerOptions)null),
        p => System.Text.Json.JsonSerializer.Serialize(p, (System.Text.Json.JsonSerializerOptions)null).GetHashCode(),
        p => System.Text.Json.JsonSerializer.Deserialize<PrjTextRtf>(System.Text.Json.JsonSerializer.Serialize(p, (System.Text.Json.JsonSerializerOptions)null), (System.Text.Json.JsonSerializerOptions)null));

    private class HandleConverter() : ValueConverter<Handle, byte[]>(p => p.Data, p => new Handle(p));

    private class HandleComparer() : ValueComparer<Handle>((a, b) => a == b || (a != null && b != null && a.Data == b.Data),
        p => p == null || p.Data == null ? 0 : p.Data.GetHashCode(), p => p == null ? null : new Handle(p.Data));

    /// <summary>
    /// The host's own entities that the module's changes and queries reach: the settings rows.
    /// </summary>
    private static readonly Type[] HostEntityTypes = [typeof(Briraria.Platform.AppSettings.AppSettings), typeof(UserSetting)];

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        foreach (var type in EntityTypes.Concat(HostEntityTypes))
            modelBuilder.Entity(type);

        // A department is linked to its organization by the organization's code, not its key.
        modelBuilder.Entity<Department>().HasOne(p => p.LinkOrganizCl).WithMany()
            .HasForeignKey(p => p.DueLinkOrganiz).HasPrincipalKey(p => p.Due);
        // The extra attributes of a record are the one row of its attribute table with its key.
        modelBuilder.Entity<Citizen>().HasOne(p => p.ArCitizenValue).WithOne(p => p.Citizen).HasForeignKey<ArCitizenValue>(p => p.IsnCitizen);
        modelBuilder.Entity<DocRc>().HasOne(p => p.ArRcValue).WithOne(p => p.DocRc).HasForeignKey<ArRcValue>(p => p.IsnRc);
        modelBuilder.Entity<OrganizCl>().HasOne(p => p.ArOrganizValue).WithOne(p => p.OrganizCl).HasForeignKey<ArOrganizValue>(p => p.IsnNode);
        modelBuilder.Entity<PrjRc>().HasOne(p => p.ArPrjValue).WithOne(p => p.PrjRc).HasForeignKey<ArPrjValue>(p => p.IsnPrj);
        modelBuilder.Entity<RefRubric>().HasOne(p => p.ArRubricValue).WithOne(p => p.RefRubric).HasForeignKey<ArRubricValue>(p => p.IsnRefRubric);
        // A file kept in a library is linked to it by the link's row of the file.
        modelBuilder.Entity<RefFile>().HasOne(p => p.LibFilelink).WithOne().HasForeignKey<LibFilelink>(p => p.IsnRefFile);
        // Docgroups and rubrics are named by their codes.
        modelBuilder.Entity<DocRc>().HasOne(p => p.DocgroupCl).WithMany().HasForeignKey(p => p.DueDocgroup).HasPrincipalKey(p => p.Due);
        modelBuilder.Entity<RefRubric>().HasOne(p => p.RubricCl).WithMany().HasForeignKey(p => p.DueRubric).HasPrincipalKey(p => p.Due);
        modelBuilder.Entity<PrjRefRubric>().HasOne(p => p.RubricCl).WithMany().HasForeignKey(p => p.DueRubric).HasPrincipalKey(p => p.Due);
        // A project's place in a dossier is the dossier's row of the project.
        modelBuilder.Entity<PrjRc>().HasOne(p => p.DosPrj).WithOne(p => p.PrjRc).HasForeignKey<DosPrj>(p => p.IsnPrj);
        // The history of a department's substitutions is kept to its column's length (the logic cuts it there).
        modelBuilder.Entity<DepReplace>().Property(p => p.History).HasMaxLength(2000);
        // A department's parent is found by the parent's number, not by its code.
        modelBuilder.Entity<Department>().HasOne(p => p.ParentNode).WithMany(p => p.ChildNodes)
            .HasForeignKey(p => p.IsnHighNode).HasPrincipalKey(p => p.IsnNode);
        // A competitor of a process task names its executor department by the department's number.
        modelBuilder.Entity<ProcessTaskCompetitor>().HasOne(p => p.Exec).WithMany()
            .HasForeignKey(p => p.IsnExec).HasPrincipalKey(p => p.IsnNode);
        // The kinds of a process task (endorse, sign, prepare task) are process tasks, each in a
        // table of its own that holds the process task's columns too.
        modelBuilder.Entity<ProcessTask>().UseTpcMappingStrategy();

        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            if (entityType.FindPrimaryKey() == null)
                entityType.IsKeyless = true;
            if (entityType.FindAnnotation(RelationalAnnotationNames.TableName) == null)
                entityType.SetTableName(SnakeCase(entityType.ClrType.Name));
            foreach (var property in entityType.GetProperties())
                property.SetColumnName(SnakeCase(property.Name));
            foreach (var key in entityType.GetKeys())
                foreach (var property in key.Properties)
                    property.ValueGenerated = ValueGenerated.Never;
            // A row added without its number gets it from the module's sequences before the save;
            // until then the context holds it by a temporary number. The database numbers nothing.
            if (entityType.FindPrimaryKey() is { Properties: [var number] } && (Nullable.GetUnderlyingType(number.ClrType) ?? number.ClrType) == typeof(long))
            {
                number.ValueGenerated = ValueGenerated.OnAdd;
                number.SetValueGenerationStrategy(NpgsqlValueGenerationStrategy.None);
            }
        }
        // The event queue is written by many sessions at once: its rows are numbered by the database.
        modelBuilder.Entity<EvntQueueItem>().Property(p => p.IsnEvntQueueItem).ValueGeneratedOnAdd().UseIdentityByDefaultColumn();
        // The host numbers the users' settings in the database.
        modelBuilder.Entity<UserSetting>().Property(p => p.Id).ValueGeneratedOnAdd().UseIdentityByDefaultColumn();
        // A user's folder is numbered by the database too: neither its logic nor the generation aspect
        // numbers it, so its temporary key is marked temporary (the "Generator" annotation that
        // SequenceMapWare reads) and not written.
        modelBuilder.Entity<Ufolder>().Property(p => p.IsnRefUfolder).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        // So is a temporary card (no sequence names it).
        modelBuilder.Entity<TempRc>().Property(p => p.IsnTempRc).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        // So are the rows that no sequence or generation list of the module names.
        foreach (var (type, key) in new[] { (typeof(RefUfolder), "Isn"), (typeof(WapiSession), "IslSid"), (typeof(PackItems), "IsnPackitem"),
                     (typeof(SupportInfo), "IsnSupportInfo"), (typeof(SevReport), "IsnSevReport"), (typeof(BrirariaJob), "IsnBrirariaJob"),
                     (typeof(UserCertificate), "IsnUserCertificate"), (typeof(UserEditOrgType), "IsnUserEditOrgType"), (typeof(UserHistory), "IsnUserHistory"),
                     (typeof(NtfyMsgText), "IsnNtfyMsgText"), (typeof(SevParticipantRule), "IsnSevParticipantRule"), (typeof(SevSyncReport), "IsnSevSyncReport"),
                     (typeof(DepReestrType), "IsnDepReestrType"), (typeof(RdsExport), "IsnRdsExport"), (typeof(AppHost), "IsnAppHost"),
                     (typeof(MedoDispatcherProt), "IsnMedoDispatcherProt") })
            modelBuilder.Entity(type).Property(key).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        // So are the rows that no sequence and no generation list names: classifier tags, stop
        // lists, personal subscriptions, pass requests and MIPA digests (the protocol of a new tag
        // or digest reads its key after the save).
        modelBuilder.Entity<ClassifTagCl>().Property(p => p.IsnClassifTag).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        modelBuilder.Entity<PassStopList>().Property(p => p.IsnPassStopList).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        modelBuilder.Entity<NtfyIndSubscription>().Property(p => p.IsnNtfyIndSubscription).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        modelBuilder.Entity<RefAccessCard>().Property(p => p.IsnRefAccessCard).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
        modelBuilder.Entity<MipaDigest>().Property(p => p.Id).ValueGeneratedOnAdd().HasAnnotation("Generator", "identity").UseIdentityByDefaultColumn();
    }

    /// <summary>
    /// Creates the tables of the model and the objects of schema.sql, when the database has none.
    /// </summary>
    public async Task<bool> EnsureSchemaCreatedAsync(CancellationToken cancellationToken = default)
    {
        if (!await Database.EnsureCreatedAsync(cancellationToken))
            return false;
        using var reader = new StreamReader(typeof(DataContext).Assembly.GetManifestResourceStream("schema.sql")!);
        var connection = Database.GetDbConnection();
        await Database.OpenConnectionAsync(cancellationToken);
        try
        {
            // A column that names rows of several tables (the row's kind says which, as a file's or
            // a link's owner does) links none of them in the database.
            var polymorphic = Model.GetEntityTypes().SelectMany(p => p.GetForeignKeys())
                .GroupBy(p => (p.DeclaringEntityType.GetTableName(), string.Join(",", p.Properties.Select(c => c.GetColumnName()))))
                .Where(p => p.Select(f => f.PrincipalEntityType).Distinct().Count() > 1)
                .SelectMany(p => p);
            await using var command = connection.CreateCommand();
            command.CommandText = string.Concat(polymorphic.Select(p => $"alter table \"{p.DeclaringEntityType.GetTableName()}\" drop constraint if exists \"{p.GetConstraintName()}\";\n"))
                + await reader.ReadToEndAsync(cancellationToken);
            await command.ExecuteNonQueryAsync(cancellationToken);
        }
        finally
        {
            await Database.CloseConnectionAsync();
        }
        return true;
    }

    // An entity that is a kind of another (IPrjEndorseTask : IProcessTask) also implements the
    // other's interface: the class of the interface itself is the one that no kind of it implements.
    // A new row whose number cannot be left empty (a long key) is held by a provisional key until the
    // sequences number it; the factory's ones lie far below those that callers choose from -10000 down.
    public IKeyedEntity Create(Type entityInterface)
    {
        var entity = (IKeyedEntity)Activator.CreateInstance(EntityTypes.Concat(HostEntityTypes).Where(entityInterface.IsAssignableFrom)
            .Single(t => !t.GetInterfaces().Any(i => i != entityInterface && entityInterface.IsAssignableFrom(i))), nonPublic: true);
        if (Model.FindEntityType(entity.GetType())?.FindPrimaryKey() is { Properties: [var number] } && number.ClrType == typeof(long)
            && number.GetValueGenerationStrategy() == NpgsqlValueGenerationStrategy.None)
            number.PropertyInfo!.SetValue(entity, _provisionalKey--);
        return entity;
    }

    private long _provisionalKey = -1_000_000_000;

    private static string SnakeCase(string name)
        => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", "_").ToLowerInvariant();
}

/// <summary>
/// The context that the caching services read through, in a scope of their own.
/// </summary>
public interface IDataContextCaching : IDataContext
{
}
