/*
 * Attached HasToolTip flag for ContentPresenters in a ListBox. Setting it to true wires the
 * presenter so that its ToolTip is placed on the presenter itself. Opening that tooltip closes the
 * tooltips of the other flagged presenters in the same ListBox. A left click selects the
 * presenter's data item in the ListBox.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evvidor.Editors
{
    public static class ToolTipBehavior
    {
        public static readonly DependencyProperty HasToolTipProperty =
                DependencyProperty.RegisterAttached("HasToolTip", typeof(bool), typeof(ToolTipBehavior), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ToolTipBehavior.HasToolTipPropertyChanged)));
        public static bool GetHasToolTip(ContentPresenter contentPresenter)
        {
            return (bool)contentPresenter.GetValue(HasToolTipProperty);
        }
        public static void SetHasToolTip(ContentPresenter contentPresenter, bool value)
        {
            contentPresenter.SetValue(HasToolTipProperty, value);
        }

        static void HasToolTipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true subscribes, and the presenter's ToolTip must be a ToolTip
            // object, not plain content, for the handlers below.
            if ((bool)e.NewValue)
            {
                var contentPresenter = d as ContentPresenter;
                contentPresenter.Loaded += ToolTipBehavior_Loaded;
                contentPresenter.MouseLeftButtonDown += contentPresenter_MouseLeftButtonDown;
            }
        }

        static void ToolTipBehavior_Loaded(object sender, RoutedEventArgs e)
        {
            var tip = (sender as ContentPresenter).ToolTip as ToolTip;
            // Setting PlacementTarget also lets ToolTip_Opened reach the ListBox from the tooltip.
            tip.PlacementTarget = sender as ContentPresenter;
            tip.Opened += ToolTip_Opened;
        }

        static void contentPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = (sender as ContentPresenter).FindAncestor<ListBox>();
            listBox.SelectedItem = (sender as ContentPresenter).DataContext;
            // The click is marked handled once the ListBox selection has been set here.
            e.Handled = true;
        }

        static void ToolTip_Opened(object sender, RoutedEventArgs e)
        {
            var placementTarget = (sender as ToolTip).PlacementTarget;
            var listBox = placementTarget.FindAncestor<ListBox>();
            // ToList copies the matches before their tooltips are closed, e.g. opening one of
            // three flagged tooltips closes the other two.
            listBox.GetAllChilds<ContentPresenter>().Where(C => GetHasToolTip(C) && C != placementTarget).ToList().ForEach(C => (C.ToolTip as ToolTip).IsOpen = false);
        }

    }
}
