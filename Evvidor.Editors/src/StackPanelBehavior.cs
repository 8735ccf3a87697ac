/*
 * Gives StackPanels an attached Indent level and sums the levels of nested panels into a total
 * indentation.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evvidor.Editors
{
    public static class StackPanelBehavior
    {
        /// <summary>
        /// Changing Indent remeasures and rearranges both the panel and its parent.
        /// </summary>
        public static readonly DependencyProperty IndentProperty =
                DependencyProperty.RegisterAttached("Indent", typeof(int), typeof(StackPanelBehavior), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static int GetIndent(StackPanel stackPanel)
        {
            return (int)stackPanel.GetValue(IndentProperty);
        }
        public static void SetIndent(StackPanel stackPanel, int value)
        {
            stackPanel.SetValue(IndentProperty, value);
        }

        /// <summary>
        /// Adds the Indent of each StackPanel ancestor reached through FindAncestor, recursing
        /// upward from each one found, e.g. a panel of level 1 inside one of level 2 gives 3.
        /// Returns 0 when there is no StackPanel ancestor.
        /// </summary>
        public static int GetAncestorsIndents(UIElement element)
        {
            var ancestor = element.FindAncestor<StackPanel>();
            if (ancestor != null)
                return GetIndent(ancestor) + GetAncestorsIndents(ancestor);
            return 0;
        }
    }
}
