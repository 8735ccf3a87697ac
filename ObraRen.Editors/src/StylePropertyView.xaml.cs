namespace ObraRen.Editors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq;
    using Evvidor.Editors;
    using QLS;
    using Validators;
    using Evvidor.Editors.Text;

    public partial class StylePropertyView : UserControl
    {
        public StylePropertyView()
        {
            this.InitializeComponent();
            
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(StylePropertyView_DataContextChanged);            
        }

        /// <summary>
        /// A style property with no value gets an empty term expression when bound, so its value
        /// editor always has an expression to show.
        /// </summary>
        private void StylePropertyView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var styleProperty = this.DataContext as StyleProperty;

            // A removed item's view is left with a placeholder data context, not a style property.
            if (styleProperty != null && styleProperty.Value == null)
                styleProperty.Value = new QExp.TermExpression();
        }

        /// <summary>
        /// Offers the predefined values for the current key as keywords; no key, a key without
        /// predefined values, or a view with no style property adds no suggestions.
        /// </summary>
        private void Value_PopulateCompletion(object sender, PopulateCompletionEventArgs e)
        {
            var styleProperty = this.DataContext as StyleProperty;

            if (styleProperty != null && styleProperty.Key != null && PredefinedStyleProperties.Properties.ContainsKey(styleProperty.Key))
            {
                PredefinedStyleProperties.Properties[styleProperty.Key].Values.ToList().ForEach(V => e.Collection.Add(new CompletionItem { Name= V, Type= CompletionItem.ItemType.RoleType, Description = V}));
            }
        }
    }
}
