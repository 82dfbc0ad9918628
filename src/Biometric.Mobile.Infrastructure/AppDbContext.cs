/*
 * Defines the EF Core model for the stored tables: attendances and roles keyed by Id, and work
 * points keyed by their terminal group id rather than a separate Id.
 */
using Biometric.Mobile.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence;

public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    public DbSet<Attendance> Attendances { get; set; }

    public DbSet<WorkPoint> WorkPoints { get; set; }
    
    public DbSet<Role> Roles { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Attendance>().HasKey(attencance => attencance.Id);

        modelBuilder.Entity<WorkPoint>().HasKey(wp => wp.TerminalGroupId);
        // DeviceMode is persisted as text through EF Core's built-in conversion to string.
        modelBuilder.Entity<WorkPoint>().Property(wp => wp.DeviceMode)
            .HasConversion<string>();

        modelBuilder.Entity<Role>().HasKey(r => r.Id);
        base.OnModelCreating(modelBuilder);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        base.OnConfiguring(optionsBuilder);
    }
}
