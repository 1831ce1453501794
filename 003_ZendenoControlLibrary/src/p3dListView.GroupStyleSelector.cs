/*
 * Picks the container style for the groups of an ItemsControl, choosing a grouped or a flat look
 * from the current grouping of its collection view. AttachTo takes the control's only GroupStyle,
 * moves that style's ContainerStyle into a new selector together with the resource
 * "ContainerStyleWithoutGrouping", and clears ContainerStyle. When a style is chosen, the view's
 * one GroupDescription is compared by reference with NoGroupingGroupDescriptionSingleton. Putting
 * that singleton into GroupDescriptions is what selects the flat style.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zendeno.ControlLibrary
{
    public sealed class OneLevelGroupingContainerStyleSelector : StyleSelector
    {
        public static bool IsAttachedTo(ItemsControl itemsControl)
        {
            // SingleOrDefault throws if more than one GroupStyle exists. With none, the
            // null-conditional gives null and the result is false.
            return itemsControl.GroupStyle.SingleOrDefault()?.ContainerStyleSelector is OneLevelGroupingContainerStyleSelector;
        }

        public static void AttachTo(ItemsControl itemsControl)
        {
            // The view is captured once. The selector keeps reading grouping from the default view
            // of the ItemsSource present at this moment.
            var view = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
            // This is null when the control has no GroupStyle, and groupStyle.ContainerStyle below
            // then throws. AttachTo therefore needs exactly one GroupStyle.
            var groupStyle = itemsControl.GroupStyle.SingleOrDefault();

            // The existing ContainerStyle becomes the grouped style. FindResource throws if the
            // flat-style key cannot be found from this control.
            var selector = new OneLevelGroupingContainerStyleSelector(
                view, groupStyle.ContainerStyle, (Style)itemsControl.FindResource("ContainerStyleWithoutGrouping"));
            groupStyle.ContainerStyleSelector = selector;
            // The original style now lives inside the selector, so it is removed here. That leaves
            // the selector as the only source of the container style.
            groupStyle.ContainerStyle = null;
        }

        private OneLevelGroupingContainerStyleSelector(ICollectionView view, Style styleWithGrouping, Style styleWithoutGrouping)
        {
            _view = view;
            _styleWithGrouping = styleWithGrouping;
            _styleWithoutGrouping = styleWithoutGrouping;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Single() throws unless the view has exactly one GroupDescription at this point. The
            // check is by reference, so only this exact singleton picks the flat style.
            return _view.GroupDescriptions.Single() == NoGroupingGroupDescriptionSingleton
                ? _styleWithoutGrouping
                : _styleWithGrouping;
        }

        /// <summary>
        /// A shared marker instance whose only role is to be recognised by reference in
        /// SelectStyle.
        /// </summary>
        public static GroupDescription NoGroupingGroupDescriptionSingleton { get; } = new GroupDescriptionWithoutGrouping();

        private sealed class GroupDescriptionWithoutGrouping : GroupDescription
        {
            /// <summary>
            /// Returns null as the group name for every item.
            /// </summary>
            public override object GroupNameFromItem(object item, int level, CultureInfo culture) => null;
        }

        private readonly ICollectionView _view;
        private readonly Style _styleWithGrouping;
        private readonly Style _styleWithoutGrouping;
    }
}
