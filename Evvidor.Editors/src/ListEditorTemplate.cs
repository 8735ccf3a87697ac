/*
 * Describes one entry in a list editor's templates: the model type it applies to, the view type
 * that shows it, and an alias. Setting ViewType builds a fresh DataTemplate whose visual tree is a
 * single element of that type. Setting ModelType fills Alias with the type's short name, but only
 * while Alias is empty. TemplateCollection is a plain list of these entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Evvidor.Editors
{
	public class TemplateCollection : List<ListEditorTemplate>
	{
	}

	public class ListEditorTemplate : DependencyObject
	{
		#region Properties

		public static readonly DependencyProperty ModelTypeProperty =
			DependencyProperty.Register("ModelType",
			typeof(Type), typeof(ListEditorTemplate), new UIPropertyMetadata(OnModelTypePropertyChanged));

		public static readonly DependencyProperty ViewTypeProperty =
			DependencyProperty.Register("ViewType",
			typeof(Type), typeof(ListEditorTemplate), new UIPropertyMetadata(OnViewTypePropertyChanged));

		public static readonly DependencyProperty AliasProperty =
			DependencyProperty.Register("Alias",
			typeof(string), typeof(ListEditorTemplate));


		public Type ModelType
		{
			get { return (Type)GetValue(ModelTypeProperty); }
			set { SetValue(ModelTypeProperty, value); }
		}

		public Type ViewType
		{
			get { return (Type)GetValue(ViewTypeProperty); }
			set { SetValue(ViewTypeProperty, value); }
		}

		public string Alias
		{
			get { return (string)GetValue(AliasProperty); }
			set { SetValue(AliasProperty, value); }
		}

		/// <summary>
		/// A plain CLR property rather than a dependency property; it is replaced each time
		/// ViewType changes.
		/// </summary>
		public DataTemplate DataTemplate { get; set; }

		#endregion


		private static void OnViewTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ListEditorTemplate template = (ListEditorTemplate)d;
			template.DataTemplate = new DataTemplate();
			template.DataTemplate.VisualTree = new FrameworkElementFactory(template.ViewType);
		}

		private static void OnModelTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ListEditorTemplate template = (ListEditorTemplate)d;
			// An alias set before ModelType is kept; otherwise a model type named Bar gives the
			// alias "Bar".
			if (string.IsNullOrEmpty(template.Alias)) template.Alias = ((Type)e.NewValue).Name;
		}
	}
}
