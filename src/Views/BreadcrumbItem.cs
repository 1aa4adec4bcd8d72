/*
 * Plain data holder for one breadcrumb entry: display name, optional folder id, last-position
 * flag.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;

namespace DiskCatalog.Views;

public class BreadcrumbItem
{
    public string Name { get; set; } = string.Empty;
    public long? FolderId { get; set; }
    public bool IsLast { get; set; }
}
