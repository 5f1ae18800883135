/*
 * Entity Framework Core context over a local SQLite file: it exposes the sets, declares the
 * relationships, pulls seed data from DataPresets and stamps Created and Modified on BaseEntity
 * rows before saving. OnModelCreating runs SetRelationships and then
 * DataPresets.StaticDictionaryData. Both SaveChanges overrides call AddCreatedAndModifiedDates
 * before handing over to the base save, and StorageSaveChangesAsync reaches the same path through
 * SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;
using Desktop.Model;
using Desktop.Model.Abstract;
using Desktop.Utilities.Logging;
using Desktop.Storage.ModelBuilderActions;
using Desktop.Model.Dictionaries;
using Microsoft.Extensions.Logging;

namespace Desktop.Storage;

public class StorageContext : DbContext
{
    #region Dbsets

    /// <summary>
    /// Each set is an expression-bodied call to Set&lt;T&gt;(), so the property is never null and
    /// needs no setter or constructor assignment.
    /// </summary>
    public DbSet<UserSession> UserSessions => Set<UserSession>();
    
    public DbSet<Material> Materials => Set<Material>();
    
    public DbSet<DigitalImage> DigitalImages => Set<DigitalImage>();

    public DbSet<Customer> Customers => Set<Customer>();
    
    /// <summary>
    /// The campaign, commission and SubjectRF sets are not seeded by DataPresets; the five
    /// dictionary sets after them are.
    /// </summary>
    public DbSet<Campaign> CampaignDictionary => Set<Campaign>();

    public DbSet<Commission> CommissionDictionary => Set<Commission>();

    public DbSet<SubjectRF> SubjectRFDictionary => Set<SubjectRF>();

    public DbSet<MaterialShape> MaterialShapeDictionary => Set<MaterialShape>();

    public DbSet<MaterialType> MaterialTypeDictionary => Set<MaterialType>();

    public DbSet<MaterialSubtype> MaterialSubtypeDictionary => Set<MaterialSubtype>();

    public DbSet<ProducerType> ProducerTypeDictionary => Set<ProducerType>();

    public DbSet<CustomerType> CustomerTypeDictionary => Set<CustomerType>();

    #endregion

    /// <summary>
    /// Настройки подключения к бд
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The file name is relative, so the database file is resolved against the process's
        // current directory. "foreign keys=true" turns on SQLite foreign key enforcement, which
        // the SetNull and Cascade delete rules below rely on in the database.
        optionsBuilder.UseSqlite("Filename=Data.db;foreign keys=true");
        // EF logging is attached only when the logging manager reports the Database module as
        // logged. Sensitive data logging then also writes parameter values to the Debug log.
        if (LoggingManager.IsModuleLogged("Database"))
        {
            optionsBuilder
                .LogTo(Serilog.Log.Debug, LogLevel.Debug)
                .EnableSensitiveDataLogging();
        }
    }

    /// <summary>
    /// Последовательное создание моделей
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        SetRelationships(modelBuilder);
        // The seed rows for the join types go onto the entity types that SetRelationships has just
        // mapped through UsingEntity.
        DataPresets.StaticDictionaryData(modelBuilder);
    }

    #region Appending Dates Overrides

    public override int SaveChanges()
    {
        AddCreatedAndModifiedDates();
        return base.SaveChanges();
    }

    /// <summary>
    /// Returns true on success; a failure is logged and rethrown, so false is never returned.
    /// </summary>
    public async Task<bool> StorageSaveChangesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Goes through the overridden SaveChangesAsync, so dates are stamped on this path too.
            await SaveChangesAsync(cancellationToken);
            return true;
        }
        catch (Exception e)
        {
            Serilog.Log.Error($"Ошибка загрузки справочника:\nMessage = {e.Message}\nStackTrace = {e.StackTrace}");
            // A bare throw passes the original exception and its stack trace on to the caller.
            throw;
        }
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        AddCreatedAndModifiedDates();
        return base.SaveChangesAsync(cancellationToken);
    }

    #endregion
    /// <summary>
    /// Инициализация связей между сущностями
    /// </summary>
    private void SetRelationships(ModelBuilder modelBuilder)
    {
        //Compaign 1:M UserSession, N:1
        modelBuilder.Entity<Campaign>()
            .HasOne(c => c.UserSession)
            .WithMany();
        //UserSession 1:1 Campaign
        modelBuilder.Entity<UserSession>()
            .HasOne(u => u.CandidateCampaign)
            .WithOne()
            .HasForeignKey<UserSession>(e => e.CandidateCampaignId)
            .OnDelete(DeleteBehavior.SetNull);
        //Commission 1:M UserSession, N:1
        modelBuilder.Entity<Commission>()
            .HasOne(c => c.UserSession)
            .WithMany();
        //UserSession 1:1 Commission
        modelBuilder.Entity<UserSession>()
            .HasOne(u => u.CandidateCommission)
            .WithOne()
            .HasForeignKey<UserSession>(e => e.CandidateCommissionId)
            .OnDelete(DeleteBehavior.SetNull);
        //MaterialType M:N MaterialSubtype
        modelBuilder.Entity<MaterialType>()
            .HasMany(mt => mt.MaterialSubtypes)
            .WithMany(mst => mst.MaterialTypes)
            .UsingEntity<Model.CrossEntities.MaterialTypeMaterialSubtype>();
        //MaterialType M:N ProducerType
        modelBuilder.Entity<MaterialType>()
            .HasMany(mt => mt.ProducerTypes)
            .WithMany(pt => pt.MaterialTypes)
            .UsingEntity<Model.CrossEntities.MaterialTypeProducerType>();
        //UserSession 1:1 SubjectRF
        modelBuilder.Entity<UserSession>()
            .HasOne(u => u.ParticipantRegion)
            .WithOne()
            .HasForeignKey<UserSession>(e => e.ParticipantRegionId)
            .OnDelete(DeleteBehavior.SetNull);
        //Material 1:M Customer, N:1
        modelBuilder.Entity<Customer>()
            .HasOne(c => c.Material)
            .WithMany(u => u.Customers)
            .HasForeignKey(c => c.MaterialId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    /// <summary>
    /// Вычисление и добавление дат создания и модификации сущностей
    /// </summary>
    private void AddCreatedAndModifiedDates()
    {
        // Entries() runs change detection first when automatic detection is on, so entities edited
        // in place are seen as Modified. Unchanged, Deleted and non-BaseEntity entries are
        // skipped.
        var entries = ChangeTracker.Entries()
            .Where(e => e.Entity is BaseEntity &&
                        (e.State == EntityState.Added
                         || e.State == EntityState.Modified));
        // One local-time timestamp is taken for the whole save, so every entity in the batch gets
        // the same value.
        var date = DateTime.Now;
        foreach (var entry in entries)
        {
            BaseEntity entity = (BaseEntity)entry.Entity;
            entity.Modified = date;
            // New rows get Created as well, while an edited row keeps its stored Created. For
            // example, saving one new and one edited entity at 10:00 gives the new one Created =
            // Modified = 10:00 and the edited one only Modified = 10:00.
            if (entry.State == EntityState.Added)
            {
                entity.Created = date;
            }
        }
    }
}
