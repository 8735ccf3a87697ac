/*
 * Edits a list of model elements that are rendered as lines inside a DocumentPanel. Any IList
 * assigned as ItemsSource is coerced into a ModelCollection, and the list keeps a null placeholder
 * item whenever it would otherwise be empty. Enter and Tab insert new items, built either from the
 * single template or from a template whose Alias matches the text typed into a placeholder line.
 * Delete removes items, and Ctrl+C, X and V go through ClipboardHelper. Follow-up work is queued
 * on the Dispatcher at ApplicationIdle so the new item's containers and LinePanels exist before
 * focus moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Evvidor.Onion;
using System.Collections.ObjectModel;

namespace Evvidor.Editors.Text
{
    public class ListEditor :
            ItemsControl
    {
        #region Private fields

        /// <summary>
        /// Cached by the Templates getter.
        /// </summary>
        private TemplateCollection templates;
        private Text.DocumentPanel documentPanel;

        #endregion

        /// <summary>
        /// Registered as an attached property but read through the Templates property of this
        /// control.
        /// </summary>
        public static readonly DependencyProperty TemplatesProperty =
                           DependencyProperty.RegisterAttached("Templates", typeof(TemplateCollection),
                           typeof(ListEditor));

        static ListEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ListEditor), new FrameworkPropertyMetadata(typeof(ListEditor)));

            FrameworkPropertyMetadata itemsSource = new FrameworkPropertyMetadata();
            // Coercion wraps lists before the value is stored, and the changed callback then seeds
            // the placeholder.
            itemsSource.CoerceValueCallback = CoerceItemsSource;
            itemsSource.PropertyChangedCallback = ItemsSourcePropertyChanged;
            ItemsSourceProperty.OverrideMetadata(typeof(ListEditor), itemsSource);
        }

        public ListEditor()
        {
            // Each instance gets its own collection rather than a shared default.
            this.SetValue(TemplatesProperty, new TemplateCollection());
            this.ItemTemplateSelector = new ListEditorTemplateSelector();
        }

        #region Public properties

        public TemplateCollection Templates
        {
            get
            {
                if (this.templates == null)
                    this.templates = (TemplateCollection)this.GetValue(TemplatesProperty);
                // Falls back to a fresh collection when the property holds null.
                if (this.templates == null)
                    this.templates = new TemplateCollection();
                return this.templates;
            }
        }
        public DocumentPanel DocumentPanel
        {
            get
            {
                if (documentPanel == null)
                    this.documentPanel = this.FindAncestor<Text.DocumentPanel>();
                return this.documentPanel;
            }
        }

        public ModelCollection Collection
        {
            // Coercion turns any IList into a ModelCollection; any other ItemsSource makes this
            // cast throw.
            get { return (ModelCollection)this.ItemsSource; }
        }

        #endregion

        #region Overrides

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            var textEditor = e.OriginalSource as TextEditor;
            // Only the first press of a held key acts, and only when the key came from a
            // TextEditor.
            if (e.IsRepeat || textEditor == null) return;

            switch (e.Key)
            {
                // Read-only editors leave Tab unhandled, so normal focus navigation applies.
                case Key.Tab:
                    //if not readonly, treat it as shortcut
                    if (!textEditor.IsReadOnly) goto case Key.Return;
                    break;

                case Key.Return:
                    //new element
                    if (!textEditor.IsShortcut)
                    {
                        //add empty ModelElement instance to the next collection position
                        if (textEditor != null && this.Templates.Count > 0)
                        {
                            ModelElement modelElement = null;
                            if (this.Templates.Count == 1) modelElement = (ModelElement)Activator.CreateInstance(this.Templates[0].ModelType);
                            // Invoke blocks until the dispatcher reaches ApplicationIdle, so
                            // pending layout has run before the insertion.
                            this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => AddNewItem(textEditor, modelElement)));
                        }
                    }

                    //shortcut
                    else
                    {
                        //or try to insert item from shortcut, otherwise deselect and go to the next
                        if (!textEditor.IsReadOnly)
                        {
                            //try to get shortcut
                            string shortcut = textEditor.Text;
                            //read template or select by searching name in shortcuts, otherwise null
                            var template = this.Templates.Count == 1 ? this.Templates[0] : this.Templates.Where(T => T.Alias == shortcut).FirstOrDefault();

                            if (template != null)
                            {
                                // The new item goes after the placeholder's item, then the first
                                // null item is removed, e.g. items [A, null] become [A, null, New]
                                // and then [A, New].
                                AddNewItem(textEditor, (ModelElement)Activator.CreateInstance(template.ModelType));

                                var index = GetItemIndex(null);
                                if (index >= 0) this.Collection.RemoveAt(index);
                            }

                            //go to next
                            else if (textEditor != this.DocumentPanel.Editors.LastOrDefault(E => !E.IsReadOnly))
                            {
                                textEditor.Text = string.Empty;
                                textEditor.MoveTab();
                            }
                        }
                    }
                    // Marks Return, and Tab from an editable editor, as handled so ancestors do
                    // not act on them as well.
                    e.Handled = true;
                    break;

                case Key.Delete:
                    // Without any selection, the item bound to the last focused editor is removed.
                    // Otherwise each selected editor's item is removed if the collection still
                    // holds it, and that editor's selection is cleared.
                    var editors = this.DocumentPanel.SelectedEditors.ToList();
                    if (editors.FirstOrDefault() == null)
                    {
                        var itemModel = this.DocumentPanel.LastFocusedEditor.DataContext as ModelElement;
                        if (itemModel != null)
                            this.Collection.RemoveAt(this.Collection.TypicalIndexOf(itemModel));
                        e.Handled = true;
                    }
                    else
                    {
                        foreach (var editor in editors)
                        {
                            var itemModel = editor.DataContext as ModelElement;
                            if (itemModel != null && this.Collection.TypicalContains(itemModel))
                                this.Collection.RemoveAt(this.Collection.TypicalIndexOf(itemModel));
                            editor.SelectNone();
                        }
                    }
                    break;

                case Key.C:
                    // Shortcut editors are left to the plain-text copy. The key is marked handled
                    // only once the selected items were gathered, which keeps DocumentPanel from
                    // also copying text.
                    if (KeyboardHelper.IsCtrlPressed() && !textEditor.IsShortcut && this.TakeToClipboard())
                    {
                        ClipboardHelper.Mode = ClipboardMode.Copy;
                        e.Handled = true;
                    }
                    break;

                case Key.X:
                    if (KeyboardHelper.IsCtrlPressed() && !textEditor.IsShortcut && this.TakeToClipboard())
                    {
                        ClipboardHelper.Mode = ClipboardMode.Cut;
                        // Cut gathers the items as copy does, then takes them out of this
                        // collection through ClipboardHelper.
                        ClipboardHelper.CutFromCollection(this.Collection);
                        e.Handled = true;
                    }
                    break;

                case Key.V:
                    if (KeyboardHelper.IsCtrlPressed())
                    {
                        // The paste position is the focused item's index in Items, or -1 when it
                        // is not found, and is passed to ClipboardHelper.Paste as it is.
                        ClipboardHelper.Paste(this.Collection, this.GetItemIndex(textEditor.DataContext));
                        e.Handled = true;
                    }
                    break;
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // Only an object whose type is exactly ModelCollection is subscribed, and the old
            // source is unsubscribed, so the empty check follows the current source only.
            if (oldValue != null && oldValue.GetType() == typeof(ModelCollection))
                ((ModelCollection)oldValue).CollectionChanged -= ListEditor_CollectionChanged;
            if (newValue != null && newValue.GetType() == typeof(ModelCollection))
                ((ModelCollection)newValue).CollectionChanged += ListEditor_CollectionChanged;
        }

        #endregion

        #region Static

        #region CoerceItemsSource

        private static object CoerceItemsSource(DependencyObject d, object value)
        {
            var list = value as IList;
            if (list != null)
            {
                var listEditor = (ListEditor)d;
                // Assigning a list with equal items keeps the existing ModelCollection and its
                // subscription; otherwise a new ModelCollection is built from the list. Values
                // that are not lists pass through unchanged.
                if (listEditor.ItemsSource is ModelCollection && (listEditor.ItemsSource as ModelCollection).HasEqualItems(list))
                    return listEditor.ItemsSource;
                return new ModelCollection(list);
            }
            return value;
        }

        #endregion

        #region ItemsSourcePropertyChanged

        private static void ItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listEditor = (ListEditor)d;
            // BeginInvoke queues the placeholder for idle time without focusing it.
            if (listEditor.Collection != null && listEditor.Collection.Count == 0)
                listEditor.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => listEditor.AddNullElement(false)));
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Inserts after the sender's item; when that item is not found, the index is -1 and the
        /// insert goes to position 0.
        /// </summary>
        private void AddNewItem(TextEditor sender, ModelElement modelElement)
        {
            //get last linepanel index before addition of new collection item
            var index = this.GetItemIndex(sender.DataContext);
            var oldLinesCount = this.DocumentPanel.Lines.Count;
            this.Collection.Insert(index + 1, modelElement);
            // Waiting for ApplicationIdle lets the generator create the new item's LinePanel
            // before GoToLine searches for it.
            this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => this.GoToLine(sender, modelElement, oldLinesCount)));
        }

        private int GetItemIndex(object item)
        {
            // Compares by reference, so a null argument finds the first null placeholder.
            int index = 0;
            foreach (var listItem in this.Items)
            {
                if (listItem == item) return index;
                index++;
            }

            return -1;
        }

        private void GoToLine(TextEditor textEditor, object dataContext, int oldLinesCount)
        {
            var allLines = this.DocumentPanel.Lines;

            var lineIndex = allLines.IndexOf(textEditor.LinePanel);

            //searching for next line
            var newLine = allLines.FirstOrDefault(L =>
                allLines.IndexOf(L) > lineIndex &&
                L.Editors.Count() > 0 &&
                L.DataContext == dataContext);
            if (newLine != null)
            {
                var firstEditor = newLine.Editors.FirstOrDefault(E => !E.IsReadOnly);
                if (firstEditor != null)
                {
                    // Clears every editor's selection so that only the new line's first editable
                    // editor shows selected text.
                    this.DocumentPanel.ClearSelection();
                    firstEditor.SelectAll();
                    KeyboardHelper.SetFocus(firstEditor);
                }
            }

            // A placeholder line is removed again once the last focused editor loses focus while
            // it is still bound to null.
            if (dataContext == null)
                this.DocumentPanel.LastFocusedEditor.LostFocus += LastFocusedEditor_LostFocus;
        }

        private void LastFocusedEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            var editor = (TextEditor)sender;
            // The handler runs once: unsubscribing first keeps later focus losses from removing
            // other items.
            editor.LostFocus -= LastFocusedEditor_LostFocus;
            if (editor.DataContext == null)
            {
                // With a null DataContext this finds the first null item.
                var index = this.GetItemIndex(editor.DataContext);
                this.Collection.RemoveAt(index);
            }
        }

        private void ListEditor_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // When the last item is removed, a placeholder is added and focused so the list always
            // has a line to type into.
            if (this.Collection.Count == 0)
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => this.AddNullElement(true)));
        }

        private void AddNullElement(bool focus)
        {
            this.Collection.Add(null);
            if (focus)
                this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => this.FocusOnNewElement()));
        }

        private void FocusOnNewElement()
        {
            // Picks the first editable editor bound to null, which is the placeholder line.
            var emptyEditor = this.DocumentPanel.Editors.FirstOrDefault(E => E.DataContext == null && !E.IsReadOnly);
            if (emptyEditor != null) KeyboardHelper.SetFocus(emptyEditor);
        }

        /// <summary>
        /// Returns true after loading ClipboardHelper with the models of the selected lines.
        /// Returns false when nothing is selected or the selection reaches outside this list's
        /// lines.
        /// </summary>
        private bool TakeToClipboard()
        {
            var editors = this.DocumentPanel.Editors;
            var firstSelectedEditor = editors.FirstOrDefault(E => E.SelectionLength > 0);
            if (firstSelectedEditor == null) return false;

            var lastSelectedEditor = editors.LastOrDefault(E => E.SelectionLength > 0);
            //all lines
            var lines = this.DocumentPanel.Lines;
            //lines contains selected items
            var firstLineIndex = lines.IndexOf(firstSelectedEditor.LinePanel);
            var lastLineIndex = lines.IndexOf(lastSelectedEditor.LinePanel);
            //borders
            var firstItem = this.ItemContainerGenerator.ContainerFromIndex(0);
            var firstEditor = firstItem.FindChild<TextEditor>();
            if (firstEditor != null)
            {
                var firstLine = lines.IndexOf(firstEditor.LinePanel);
                var lastItem = this.ItemContainerGenerator.ContainerFromIndex(this.Collection.Count - 1);
                var lastEditor = lastItem.FindChild<TextEditor>();
                if (lastEditor != null)
                {
                    var lastLine = lines.IndexOf(lastEditor.LinePanel);
                    if (firstLineIndex >= firstLine && lastLineIndex <= lastLine)
                    {
                        ClipboardHelper.Clear();
                        for (int i = firstLineIndex; i <= lastLineIndex; i++)
                        {
                            var model = lines[i].DataContext as ModelElement;
                            // Lines bound to other lists, or to something other than a
                            // ModelElement, are skipped by this check.
                            if (this.Collection.TypicalContains(model))
                                ClipboardHelper.Take(model);
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

    }
}
