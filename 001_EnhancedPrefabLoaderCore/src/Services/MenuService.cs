using EnhancedPrefabLoader.API.Services;
using static EnhancedPrefabLoader.Core.Components.NestedMenu;
using System;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Services
{
    /// <summary>
    /// Manages button registration for the nested expansion menus.
    /// </summary>
    internal class MenuService : IMenuService
    {
        /// <summary>
        /// Entries are kept in registration order, and duplicate labels are allowed.
        /// </summary>
        internal List<MenuEntry> GenericExpansionEntries { get; } = new();
        internal List<MenuEntry> BinderExpansionEntries { get; } = new();

        /// <summary>
        /// Adds a button action to the generic expansion page.
        /// </summary>
        /// <param name="label">The label to display on the button.</param>
        /// <param name="onClick">The action to invoke when the button is clicked.</param>
        public void AddGenericExpansionButton(string label, Action onClick)
        {
            // onClick is not checked here. A null action only fails with a NullReferenceException
            // when the button is clicked, not when it is added.
            GenericExpansionEntries.Add(new MenuEntry { Label = label, OnClick = () => onClick() });
        }

        /// <summary>
        /// Adds a button action to the binder expansion page.
        /// </summary>
        /// <param name="label">The label to display on the button.</param>
        /// <param name="onClick">The action to invoke when the button is clicked.</param>
        public void AddBinderExpansionButton(string label, Action onClick)
        {
            BinderExpansionEntries.Add(new MenuEntry { Label = label, OnClick = () => onClick() });
        }
    }
}
