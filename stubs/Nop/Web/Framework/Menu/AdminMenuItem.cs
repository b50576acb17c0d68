// Stand-in for nopCommerce's Nop.Web.Framework.Menu.AdminMenuItem: a node of the admin menu tree.
namespace Nop.Web.Framework.Menu;

/// <summary>
/// Represents an admin menu item
/// </summary>
public partial class AdminMenuItem
{
    #region Properties

    /// <summary>Gets or sets the system name</summary>
    public string SystemName { get; set; }

    /// <summary>Gets or sets the title</summary>
    public string Title { get; set; }

    /// <summary>Gets or sets the URL</summary>
    public string Url { get; set; }

    /// <summary>Gets or sets the icon class</summary>
    public string IconClass { get; set; }

    /// <summary>Gets or sets a value indicating whether the item is shown</summary>
    public bool Visible { get; set; }

    /// <summary>Gets or sets the permissions of which the current customer needs one to see the item (none: everybody)</summary>
    public List<string> PermissionNames { get; set; } = new();

    /// <summary>Gets or sets the child items</summary>
    public List<AdminMenuItem> ChildNodes { get; set; } = new();

    #endregion

    #region Methods

    /// <summary>
    /// Finds this item or a descendant by system name
    /// </summary>
    /// <param name="systemName">System name</param>
    /// <returns>The item, or null</returns>
    public virtual AdminMenuItem GetItemBySystemName(string systemName)
    {
        if (string.IsNullOrEmpty(systemName))
            return null;

        if (string.Equals(SystemName, systemName, StringComparison.InvariantCultureIgnoreCase))
            return this;

        return ChildNodes.Select(node => node.GetItemBySystemName(systemName)).FirstOrDefault(item => item != null);
    }

    /// <summary>
    /// Inserts an item right after the descendant with the system name; appends it to the child items when there is none
    /// </summary>
    /// <param name="itemSystemName">System name of the item to insert after</param>
    /// <param name="newItem">Item to insert</param>
    public virtual void InsertAfter(string itemSystemName, AdminMenuItem newItem)
    {
        var parent = FindParentOf(itemSystemName);
        if (parent == null)
        {
            ChildNodes.Add(newItem);
            return;
        }

        var index = parent.ChildNodes.FindIndex(node => string.Equals(node.SystemName, itemSystemName, StringComparison.InvariantCultureIgnoreCase));
        parent.ChildNodes.Insert(index + 1, newItem);
    }

    /// <summary>
    /// Finds the item (this or a descendant) whose child items hold the system name
    /// </summary>
    /// <param name="systemName">System name of the child</param>
    /// <returns>The parent item, or null</returns>
    protected virtual AdminMenuItem FindParentOf(string systemName)
    {
        if (ChildNodes.Any(node => string.Equals(node.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)))
            return this;

        return ChildNodes.Select(node => node.FindParentOf(systemName)).FirstOrDefault(item => item != null);
    }

    #endregion
}
