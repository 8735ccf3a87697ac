/*
 * A TextBox that checks its text against an optional list of allowed values and offers a
 * completion popup. Attaching a PopulateCompletion handler turns on completion and builds the
 * popup and its list box. When the text becomes one character long, the editor raises
 * PopulateCompletion at idle priority and shows the items that handlers collected. As typing goes
 * on, it filters them by case-insensitive prefix. Setting ClosedValues drives the Error text on
 * each change and, if the list holds CompletionItem entries, registers a handler that feeds them
 * in. A double click writes the chosen item's name into the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Evvidor.Editors.UI
{
	public delegate void PopulateCompletionHandler(object sender, PopulateCompletionEventArgs e);

	/// <summary>
	/// Расширенная версия TextBox с выводом ошибок и возможностью задать список разрешенных значений
	/// </summary>
	public class TextEditor : TextBox
	{
		#region Dependency properties

		/// <summary>
		/// Описание ошибки
		/// </summary>
		public static readonly DependencyProperty ErrorProperty;
		/// <summary>
		/// Задает список допустимых значений для поля
		/// если поле не принадлежит списку, то в нем появляется пиктограмма ошибки
		/// </summary>
		public static readonly DependencyProperty ClosedValuesProperty;


		static TextEditor()
		{
			ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(TextEditor), new FrameworkPropertyMetadata(string.Empty));
			ClosedValuesProperty = DependencyProperty.Register("ClosedValues", typeof(IList), typeof(TextEditor), new FrameworkPropertyMetadata(null, OnClosedValuesPropertyChanged));
			PopulateCompletionEvent = EventManager.RegisterRoutedEvent
				("PopulateCompletion", RoutingStrategy.Direct, typeof(PopulateCompletionHandler), typeof(TextEditor));
			// Makes the theme style keyed by the TextEditor type apply instead of the TextBox
			// style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
		}

		#endregion


		public TextEditor()
		{
		}

		#region Properties

		/// <summary>
		/// Описание ошибки
		/// </summary>
		public string Error
		{
			get { return (string)GetValue(ErrorProperty); }
			set { SetValue(ErrorProperty, value); }
		}

		/// <summary>
		/// Задает список допустимых значений для поля
		/// если поле не принадлежит списку, то в нем появляется пиктограмма ошибки
		/// </summary>
		public IList ClosedValues
		{
			get { return (IList)GetValue(ClosedValuesProperty); }
			set { SetValue(ClosedValuesProperty, value); }
		}
	
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PropertyName
		{
			get
			{
				// The value is cached on first read, so a Text binding set after that read is not
				// picked up. Binding to a path Name gives "<<Name>>", and no binding gives an
				// empty string.
				if (propertyName == null)
				{
					BindingExpression expression = BindingOperations.GetBindingExpression(this, TextProperty);
					if (expression != null)
					{
						try
						{
							propertyName = string.Format("<<{0}>>", expression.ParentBinding.Path.Path);
						}
						catch
						{
							propertyName = string.Empty;
						}
					}
					else
					{
						propertyName = string.Empty;
					}
				}

				return propertyName;
			}
		}

		/// <summary>
		/// Stays false until a PopulateCompletion handler is added; until then popup and
		/// completionList are null, which is why OnTextChanged checks this first.
		/// </summary>
		public bool AutoComplete { get; private set; }

		#endregion

		#region Events

		private string propertyName;
		private Popup popup;
		private ListBox completionList;
		private PopulateCompletionHandler closedValuesHandler;

		public event PopulateCompletionHandler PopulateCompletion
		{
			add
			{
				AddHandler(PopulateCompletionEvent, value);
				// Runs again for every added handler, each time replacing the list box and popup
				// with new ones.
				InitializeAutoCompelete();
			}
			remove { RemoveHandler(PopulateCompletionEvent, value); }
		}

		/// <summary>
		/// Routed event PopulateCompelete registration
		/// </summary>
		public static readonly RoutedEvent PopulateCompletionEvent;


		/// <summary>
		/// Lets the text box raise TextChanged first, then updates the completion popup and then
		/// the Error check.
		/// </summary>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			//объявление автокомплита
			if (AutoComplete && popup.IsOpen)
			{
				FilterCompletionList();
			}
			else if (AutoComplete && popup.IsOpen == false && Text.Length == 1)
			{
				// Opens only when the text is exactly one character long, so typing "a" into an
				// empty box opens the list but pasting "ab" does not. The call is deferred to idle
				// priority so it runs after the current input is processed.
				Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => { OpenAutoCompletion(); }));
			}
			//проверка значений
			if (ClosedValues != null)
			{
				// Matching uses each item's ToString with exact, case-sensitive equality. An empty
				// list therefore always sets the "is undefined" error.
				foreach (object item in ClosedValues)
				{
					if (Text == item.ToString())
					{
						Error = string.Empty;
						return;			//--->
					}
				}
				Error = string.Format("{0} is undefined", Text);
			}
		}

		private static void OnClosedValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TextEditor editor = (TextEditor)d;
			// The handler of a list set before is removed, so only the new list's items are offered.
			if (editor.closedValuesHandler != null) editor.PopulateCompletion -= editor.closedValuesHandler;
			editor.closedValuesHandler = null;
			if (e.NewValue != null)
			{
				// Only CompletionItem entries are offered, so a list of plain strings adds no
				// completion handler. The entries are copied now, so later changes to the list
				// reach the Error check but not the completion list.
				List<CompletionItem> items = ((IList)e.NewValue).OfType<CompletionItem>().ToList();
				if (items.Count > 0)
				{
					editor.closedValuesHandler = delegate(object sender, PopulateCompletionEventArgs args)
					{
						items.ForEach(delegate(CompletionItem I) { args.Collection.Add(I); });
					};
					// Goes through the event's add accessor, which also turns on completion.
					editor.PopulateCompletion += editor.closedValuesHandler;
				}
			}
		}

		#endregion

		private void InitializeAutoCompelete()
		{
			AutoComplete = true;
			completionList = new ListBox
			{
				MaxHeight = 175,
				MinWidth = 175,
				Style = FindResource(new ComponentResourceKey(typeof(TextEditor), "CompletionListBoxStyle")) as Style,
			};
			completionList.SelectionChanged += CompletionList_SelectionChanged;
			completionList.MouseDoubleClick += CompletionList_MouseDoubleClick;
			popup = new Popup
			{
				Child = completionList,
				IsOpen = false,
				StaysOpen = false,
				Placement = PlacementMode.Bottom,
				PlacementTarget = this,
			};
		}


		private void OpenAutoCompletion()
		{
			PopulateCompletionEventArgs args = new PopulateCompletionEventArgs(PopulateCompletionEvent);
			RaiseEvent(args);
			// Tag keeps the full collected list for FilterCompletionList to filter from, while
			// ItemsSource gets a copy.
			completionList.Tag = args.Collection;
			completionList.ItemsSource = new List<CompletionItem>(args.Collection);
			// If no items were collected, the popup still opens, with an empty list.
			if (args.Collection.Count > 0)
			{
				FilterCompletionList();
			}
			popup.IsOpen = true;
		}

		private void SetCompletionItem()
		{
			if (completionList.SelectedItem is CompletionItem)
			{
				CompletionItem item = (CompletionItem)completionList.SelectedItem;
				Text = item.Name;
				// Puts the caret after the inserted name with nothing selected.
				Select(Text.Length, 0);
			}
			popup.IsOpen = false;
		}

		private void FilterCompletionList()
		{
			List<CompletionItem> items = new List<CompletionItem>(
				((System.Collections.ObjectModel.ObservableCollection<CompletionItem>)completionList.Tag).Where(
				delegate(CompletionItem I)
				{
					// Case-insensitive prefix match: typing "na" keeps "Name" and "Namespace" but
					// drops "N", which is shorter than the text.
					return (
						I.Name.Length >= Text.Length &&
						I.Name.Substring(0, Text.Length).ToLower() == Text.ToLower());
				})
				);
			if (items.Count > 0)
			{
				completionList.ItemsSource = items;
				// Selecting the first match raises SelectionChanged, which opens that item's
				// tooltip.
				completionList.SelectedIndex = 0;
			}
			else
			{
				// When nothing matches, the full list is shown again rather than an empty one.
				completionList.ItemsSource = new List<CompletionItem>(
					(System.Collections.ObjectModel.ObservableCollection<CompletionItem>)completionList.Tag);
			}
		}

		private void CompletionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SetCompletionItem();
		}

		private void CompletionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//для элемента закрытия подсказки
			foreach (object item in e.RemovedItems)
			{
				// ContainerFromItem returns null for an item whose container has not been
				// generated, so no tooltip is closed for it.
				ListBoxItem lbItem = completionList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
				if (lbItem != null)
				{
					ContentPresenter presenter = VisualTreeHelperEx.FindChild<ContentPresenter>(lbItem);
					ToolTip toolTip = (ToolTip)presenter.ToolTip;
					toolTip.IsOpen = false;
				}
			}
			//для выведенного элемента открытия подсказки
			if (completionList.SelectedItem != null)
			{
				completionList.ScrollIntoView(completionList.SelectedItem);
				//открытие подсказки
				Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => { OpenToolTip(); }));
			}
		}

		private void OpenToolTip()
		{
			// SelectedIndex is -1 when nothing is selected.
			if (completionList.SelectedIndex >= 0)
			{
				ListBoxItem item = completionList.ItemContainerGenerator.ContainerFromIndex(completionList.SelectedIndex) as ListBoxItem;
				if (item != null)
				{
					ContentPresenter presenter = VisualTreeHelperEx.FindChild<ContentPresenter>(item);
					ToolTip toolTip = (ToolTip)presenter.ToolTip;
					toolTip.IsOpen = true;
				}
			}
		}
	}
}
