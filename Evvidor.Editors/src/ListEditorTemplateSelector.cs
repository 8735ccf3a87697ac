/*
 * Chooses the DataTemplate for each item shown by a list editor. A null item stands for the
 * shortcut line and gets a shared template: a LinePanel holding one TextEditor whose Tag is the
 * shortcut string. Any other item gets the first template of the nearest ListEditor ancestor whose
 * ModelType accepts it. Otherwise the base selector decides.
 */
using Evvidor.Editors.Text;
using System.Windows.Controls;
using System.Windows;
using Evvidor.Onion;

namespace Evvidor.Editors
{
	public class ListEditorTemplateSelector : DataTemplateSelector
	{
		#region Properties

		/// <summary>
		/// Static, so the shortcut template is built on first use and then shared by every selector
		/// instance.
		/// </summary>
		private static DataTemplate shortcutDataTemplate;

		public DataTemplate ShortcutDataTemplate
		{
			get
			{
				if (shortcutDataTemplate == null)
				{
					FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Evvidor.Editors.Text.LinePanel));
					FrameworkElementFactory keywordEditor = new FrameworkElementFactory(typeof(Evvidor.Editors.Text.TextEditor));
					keywordEditor.SetValue(TextBox.TagProperty, Evvidor.Editors.Text.TextEditor.ShortcutString);
					factory.AppendChild(keywordEditor);
					shortcutDataTemplate = new DataTemplate();
					shortcutDataTemplate.VisualTree = factory;

				}
				return shortcutDataTemplate;
			}
		}

		#endregion


		public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
		{
			UIElement ui = container as UIElement;
			// A container that is not a UIElement cannot be walked up the visual tree, so the base
			// selector is used.
			if (ui == null) return base.SelectTemplate(item, container);		//--->
			if (item == null) return ShortcutDataTemplate;						//Shortcut line

			//поиск контроля с шаблонами (Для одной модели можно задать несколько шаблонов в зависимости от типа внутри коллекции
			TemplateCollection templates = VisualTreeHelperEx.FindAncestor<ListEditor>(ui).Templates;
			if (templates == null || templates.Count == 0) return base.SelectTemplate(item, container);		//--->

			// Order matters: a template for a base type listed earlier wins over a later one for a
			// derived type.
			foreach (var template in templates)
			{
				if (template.ModelType.IsInstanceOfType(item)) return template.DataTemplate;		//--->
			}

			return base.SelectTemplate(item, container);
		}
	}
}
