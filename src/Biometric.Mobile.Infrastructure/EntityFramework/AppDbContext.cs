/*
 * Maps attendance records, work points and roles to tables for Entity Framework Core, with the
 * provider and connection coming from the injected options. Attendances and roles use their Id as
 * key, while work points are keyed by their terminal group id.
 */
using Biometric.Mobile.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

public class AppDbContext : DbContext
{
    public DbSet<Attendance> Attendances { get; set; } = null!;
    public DbSet<WorkPoint> WorkPoints { get; set; } = null!;
    public DbSet<Role> Roles { get; set; } = null!;
    
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Attendance>()
            .HasKey(attencance => attencance.Id);

        modelBuilder.Entity<WorkPoint>()
            .HasKey(wp => wp.TerminalGroupId);

        // DeviceMode is written to the table as text and converted back to its type when read.
        modelBuilder.Entity<WorkPoint>()
            .Property(wp => wp.DeviceMode)
            .HasConversion<string>();
        
        modelBuilder.Entity<Role>()
            .HasKey(r => r.Id);

        base.OnModelCreating(modelBuilder);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        base.OnConfiguring(optionsBuilder);
    }
}
