using System;

namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Adds buttons to the nested expansion menus.
/// </summary>
public interface IMenuService
{
    /// <summary>
    /// Adds a button action to the generic expansion page.
    /// </summary>
    /// <param name="label">The label to display on the button.</param>
    /// <param name="onClick">The action to invoke when the button is clicked.</param>
    void AddGenericExpansionButton(string label, Action onClick);

    /// <summary>
    /// Adds a button action to the binder expansion page.
    /// </summary>
    /// <param name="label">The label to display on the button.</param>
    /// <param name="onClick">The action to invoke when the button is clicked.</param>
    void AddBinderExpansionButton(string label, Action onClick);
}
