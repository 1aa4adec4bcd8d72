/*
 * Describes a category with an id, name, hex color string and icon string, and builds the fixed
 * set of seven starter categories with ids 1 through 7.
 */
using System.Collections.Generic;

namespace DiskCatalog.Models;

public class Category
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Color { get; set; }
    public string Icon { get; set; }

    /// <summary>
    /// Returns default categories that are created for new databases.
    /// </summary>
    public static List<Category> GetDefaultCategories()
    {
        // Each call builds a new list of new objects, so a caller may edit the returned entries
        // without changing what later calls return.
        return
        [
            new Category { Id = 1, Name = "Backup", Color = "#4CAF50", Icon = "\uE74E" },
            new Category { Id = 2, Name = "Photos", Color = "#FFC107", Icon = "\uE722" },
            new Category { Id = 3, Name = "Videos", Color = "#9C27B0", Icon = "\uE714" },
            new Category { Id = 4, Name = "Music", Color = "#2196F3", Icon = "\uE8D6" },
            new Category { Id = 5, Name = "Documents", Color = "#607D8B", Icon = "\uE8A5" },
            new Category { Id = 6, Name = "Games", Color = "#F44336", Icon = "\uE7FC" },
            new Category { Id = 7, Name = "Other", Color = "#9E9E9E", Icon = "\uE8B7" }
        ];
    }
}
