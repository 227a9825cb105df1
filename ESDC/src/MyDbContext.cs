/*
 * Models TaxCore's tax-rate command. RootObject wraps a list of MyObject rate groups, each group
 * holds tax categories, and each category holds rates. MyDbContext stores these three levels as
 * tables in TaxRates.db. Each List property links a parent to its child rows.
 */
using System;
using System.Collections.Generic;
using ESDC.TaxCoreApi;
using Microsoft.EntityFrameworkCore;

// Tax rates set by TaxCore's command 0: the payload deserializes into List<MyObject>
public class MyObject
{
    public int id { get; set; }
    public int groupId { get; set; }
    public DateTime validFrom { get; set; }
    public List<TaxCategory> taxCategories { get; set; }
}

public class TaxCategory
{
    public int id { get; set; }
    public string name { get; set; }
    public int categoryType { get; set; }
    public int orderId { get; set; }
    public DateTime validFrom { get; set; }
    public int myObjectId { get; set; }
    public List<TaxRate> taxRates { get; set; }
}

public class TaxRate
{
    public int id { get; set; }
    public double rate { get; set; }
    public string label { get; set; }
    public int orderId { get; set; }
    public int myObjectId { get; set; }
    public DateTime validFrom { get; set; }
    public int groupId { get; set; }
    public int taxCategoryId { get; set; }
    public int categoryType { get; set; }
    public string name { get; set; }
}

/// <summary>
/// The command envelope. It is not a DbSet, so only the MyObject list in its payload maps to
/// tables.
/// </summary>
public class RootObject
{
    public Guid commandId { get; set; }
    public int type { get; set; }
    public List<MyObject> payload { get; set; }
}

public class MyDbContext : DbContext
{
    public DbSet<MyObject> MyObjects { get; set; }
    public DbSet<TaxCategory> TaxCategories { get; set; }
    public DbSet<TaxRate> TaxRates { get; set; }

    /// <summary>
    /// The folder is put in front of the file name with no separator between them, so
    /// returnDBFolder must return a path that ends in a path separator.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}TaxRates.db;");
}
