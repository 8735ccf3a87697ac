/*
 * Implements an editable text field that sits among sibling editors arranged in LinePanels inside
 * one DocumentPanel, with its caret and selection drawn by adorners. The text lives in a
 * dependency property. The selection lives in three private fields: start, length, and an anchor
 * that can also hold -1 or int.MaxValue to mark editors lying after or before the editor where a
 * selection began. Key and mouse handlers move the caret or extend a selection across editor and
 * line boundaries by walking neighbours with the GetNext/GetPrev helpers. A static list captured
 * on each click lets a mouse drag span editors. A completion popup is built when the first
 * PopulateCompletion handler is added, and it is filled by raising that event.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Globalization;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using Evvidor.Editors.UI;

namespace Evvidor.Editors.Text
{
    /// <summary>
    /// Content written inside the element in XAML is assigned to Text.
    /// </summary>
    [ContentProperty("Text")]
    public class TextEditor : Control
    {
        /// <summary>
        /// Every editor of the document as captured by the latest mouse click on any editor. It is
        /// static, so all instances share it. OnMouseMove reads it to find the editor holding the
        /// drag anchor, and it stays null until a first click.
        /// </summary>
        private static List<TextEditor> cachedEditors;
        /// <summary>
        /// Start of the selection, and also the caret position that CaretIndex reports.
        /// </summary>
        private int selectionStart = 0;
        private int selectionLength = 0;
        /// <summary>
        /// Fixed end of a shift or drag selection, which the moving edge is compared against.
        /// Besides real indexes it holds -1 for an editor lying after the anchor editor and
        /// int.MaxValue for one lying before it, so SelectRight always extends on -1 and SelectLeft
        /// always extends on int.MaxValue.
        /// </summary>
        private int selectionInit = 0;

        /// <summary>
        /// Both panels are looked up lazily by their properties and then kept.
        /// </summary>
        private LinePanel linePanel;
        private DocumentPanel documentPanel;
        /// <summary>
        /// Placeholder of the form &lt;&lt;path&gt;&gt;, built once from the Text binding and then
        /// reused.
        /// </summary>
        private string propertyName;

        /// <summary>
        /// The popup and list exist only after InitializeAutoCompelete has run, so every use below
        /// is guarded by AutoComplete.
        /// </summary>
        private Popup popup;
        private ListBox completionList;
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Handler offering the current ClosedValues completion items. It is kept so it can be
        /// unsubscribed when ClosedValues changes.
        /// </summary>
        private PopulateCompletionHandler closedValuesHandler;

        /// <summary>
        /// Binds two-way by default and pushes to the source on every change. CoerceText may swap
        /// null or empty values for the placeholder, and OnTextPropertyChanged turns each change
        /// into a TextChanged event.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                       OnTextPropertyChanged, CoerceText, false, UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Changing it recolours the caret through OnIsReadOnlyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(false, OnIsReadOnlyPropertyChanged));

        public static readonly DependencyProperty CaretBrushProperty = DependencyProperty.Register(
            "CaretBrush",
            typeof(Brush),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register(
            "SelectionBrush",
            typeof(Brush),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(Brushes.DodgerBlue));

        public static readonly DependencyProperty SelectionOpacityProperty = DependencyProperty.Register(
            "SelectionOpacity",
            typeof(double),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(0.4));

        /// <summary>
        /// Reuses the TextAlignment property already defined by Block instead of registering a new
        /// one.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty = Block.TextAlignmentProperty.AddOwner(typeof(TextEditor));

        /// <summary>
        /// Message written by OnTextChanged when Text matches no ClosedValues entry, and emptied on
        /// a match.
        /// </summary>
        public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register(
            "Error",
            typeof(string),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Values accepted as valid text; CompletionItem entries among them are also offered in the
        /// completion popup.
        /// </summary>
        public static readonly DependencyProperty ClosedValuesProperty = DependencyProperty.Register(
            "ClosedValues",
            typeof(IList),
            typeof(TextEditor),
            new FrameworkPropertyMetadata(null, OnClosedValuesPropertyChanged));

        /// <summary>
        /// TextChanged and CaretIndexChanged bubble up the element tree, while SelectionChanged and
        /// PopulateCompletion are Direct and only reach handlers on this editor.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(TextChangedHandler), typeof(TextEditor));
        public static readonly RoutedEvent CaretIndexChangedEvent = EventManager.RegisterRoutedEvent("CaretIndexChanged", RoutingStrategy.Bubble, typeof(CaretIndexChangedHandler), typeof(TextEditor));
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TextEditor));
        public static readonly RoutedEvent PopulateCompletionEvent = EventManager.RegisterRoutedEvent("PopulateCompletion", RoutingStrategy.Direct, typeof(PopulateCompletionHandler), typeof(TextEditor));

        static TextEditor()
        {
            // Lets a theme style keyed on this type supply the template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
        }

        public TextEditor()
        {
            // Adorners and shortcut mode are set up on Loaded, when the editor sits in a visual
            // tree that can provide an adorner layer.
            this.Loaded += TextEditor_Loaded;
        }

        /// <summary>
        /// Tag value that turns an editor into a shortcut editor when it loads.
        /// </summary>
        public static string ShortcutString
        {
            get
            {
                return "Shortcut";
            }
        }

        #region properties
        [DefaultValue("")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Brush CaretBrush
        {
            get { return (Brush)GetValue(CaretBrushProperty); }
            set { SetValue(CaretBrushProperty, value); }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue(SelectionBrushProperty); }
            set { SetValue(SelectionBrushProperty, value); }
        }

        public double SelectionOpacity
        {
            get { return (double)GetValue(SelectionOpacityProperty); }
            set { this.SetValue(SelectionOpacityProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        public IList ClosedValues
        {
            get { return (IList)GetValue(ClosedValuesProperty); }
            set { SetValue(ClosedValuesProperty, value); }
        }

        [DefaultValue(0), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionStart
        {
            // Setting stores the new start, then Select trims the current length to fit. With Text
            // 'abcde' and length 3, setting 4 leaves a selection of length 1.
            get { return this.selectionStart; }
            set
            {
                this.selectionStart = value;
                Select(this.selectionStart, this.selectionLength);
            }
        }

        [DefaultValue(0), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionLength
        {
            get { return this.selectionLength; }
            set
            {
                // Setting goes through Select, so a length running past the text end is trimmed.
                this.selectionLength = value;
                Select(this.selectionStart, this.selectionLength);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectedText
        {
            // Throws from Substring if the stored range no longer fits inside Text, for example
            // after Text was shortened directly.
            get { return this.Text.Substring(this.selectionStart, this.selectionLength); }
            set
            {
                // Replaces the selected range and places the caret just past the inserted text.
                // 'hello' with start 1, length 3 and value 'X' becomes 'hXo' with the caret at 2.
                // Writing through Text runs coercion and OnTextChanged.
                this.Text = this.Text.Remove(this.selectionStart, this.selectionLength).Insert(this.selectionStart, value);
                Select(this.selectionStart + value.Length, 0);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int CaretIndex
        {
            // The caret is always the selection start, not the moving edge; setting it collapses
            // the selection.
            get { return this.selectionStart; }
            set { Select(value, 0); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string PropertyName
        {
            get
            {
                // Computed on first read and then kept, so later binding changes do not alter it.
                // With no binding on Text, GetBindingExpression returns null, the member access
                // throws, and the catch stores an empty string.
                if (this.propertyName == null)
                {
                    BindingExpression binding = BindingOperations.GetBindingExpression(this, TextProperty);
                    try
                    {
                        this.propertyName = "<<" + binding.ParentBinding.Path.Path + ">>";
                    }
                    catch
                    {
                        this.propertyName = string.Empty;
                    }
                }
                return this.propertyName;
            }
        }

        public LinePanel LinePanel
        {
            get
            {
                if (this.linePanel == null)
                {
                    // Found by walking up the visual tree, so it is null until the editor is
                    // placed inside a LinePanel.
                    this.linePanel = VisualTreeHelperEx.FindAncestor<LinePanel>(this);
                }
                return this.linePanel;
            }
        }

        public DocumentPanel DocumentPanel
        {
            get
            {
                if (this.documentPanel == null)
                {
                    // Reached through LinePanel, so it needs that ancestor to be present.
                    this.documentPanel = this.LinePanel.DocumentPanel;
                }
                return this.documentPanel;
            }
        }

        /// <summary>
        /// Set to true once a PopulateCompletion handler is added, and left true when handlers are
        /// removed.
        /// </summary>
        public bool AutoComplete { get; private set; }
        /// <summary>
        /// Decided in TextEditor_Loaded from Tag. Shortcut editors let Tab pass on, keep Return
        /// routing after a completion, open completion on focus, and do not get the placeholder for
        /// a null Text.
        /// </summary>
        public bool IsShortcut { get; private set; }
        #endregion

        #region event wireups
        public event TextChangedHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event CaretIndexChangedHandler CaretIndexChanged
        {
            add { AddHandler(CaretIndexChangedEvent, value); }
            remove { RemoveHandler(CaretIndexChangedEvent, value); }
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event PopulateCompletionHandler PopulateCompletion
        {
            add
            {
                AddHandler(PopulateCompletionEvent, value);
                // Each add rebuilds the completion list and popup, replacing any earlier pair, and
                // switches AutoComplete on.
                InitializeAutoCompelete();
            }
            remove { RemoveHandler(PopulateCompletionEvent, value); }
        }
        #endregion

        #region methods
        /// <summary>
        /// Central selection setter used throughout navigation. It rejects negative arguments and
        /// trims length so the range ends at Text.Length (start 3, length 10 on 'abcde' gives
        /// length 2). It then stores both values and raises SelectionChanged even if nothing
        /// changed.
        /// </summary>
        public void Select(int start, int length)
        {
            if (start < 0)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            if (start + length > this.Text.Length)
            {
                length = this.Text.Length - start;
            }
            this.selectionStart = start;
            this.selectionLength = length;
            OnSelectionChanged();
        }

        public void SelectAll()
        {
            Select(0, this.Text.Length);
        }

        public void SelectNone()
        {
            Select(0, 0);
        }

        /// <summary>
        /// Shift+Tab walks backwards, plain Tab forwards, skipping read-only editors across line
        /// boundaries. The target's whole text is selected after every other selection in the
        /// document is cleared. If no editable editor exists in that direction, nothing happens.
        /// </summary>
        public void MoveTab()
        {
            TextEditor nextEditor = null;
            if (KeyboardHelper.IsShiftPressed())
            {
                nextEditor = GetPrevEditableEditor();
            }
            else
            {
                nextEditor = GetNextEditableEditor();
            }
            if (nextEditor != null)
            {
                DocumentPanel.ClearSelection();
                nextEditor.SelectAll();
                KeyboardHelper.SetFocus(nextEditor);
            }
        }

        public override string ToString()
        {
            // Formats the owning line's index and the text, so it needs a LinePanel ancestor.
            return "Line: " + this.LinePanel.LineIndex.ToString() + ", Text: '" + this.Text + "'";
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Raises the routed event first, then updates completion and validation. An open popup is
        /// re-filtered against the new text. Text that has just become one character opens the
        /// popup instead.
        /// </summary>
        protected virtual void OnTextChanged(TextChangedArgs e)
        {
            RaiseEvent(e);
            if (AutoComplete && this.popup.IsOpen)
            {
                FilterCompletionList();
            }
            else if (AutoComplete && !this.popup.IsOpen && this.Text.Length == 1)
            {
                // Deferred at Input priority so the popup opens after the current text change and
                // input processing have finished.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    OpenAutoCompletion();
                }));
            }
            // Validation compares Text with each value's ToString. A match clears Error; an empty
            // list gives an error for any text; a null list leaves Error untouched.
            if (ClosedValues != null)
            {
                foreach (object item in ClosedValues)
                {
                    if (Text == item.ToString())
                    {
                        this.Error = string.Empty;
                        return;
                    }
                }
                this.Error = this.Text + " is undefined";
            }
        }

        protected virtual void OnCaretIndexChanged(CaretIndexChangedArgs e)
        {
            RaiseEvent(e);
        }

        protected virtual void OnSelectionChanged()
        {
            RoutedEventArgs handler = new RoutedEventArgs(SelectionChangedEvent);
            RaiseEvent(handler);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Each key below is routed to a caret move, a selection step or a completion action;
            // Shift and Ctrl are read through KeyboardHelper.
            base.OnKeyDown(e);

            switch (e.Key)
            {
                case Key.Left:
                    {
                        if (KeyboardHelper.IsShiftPressed() && KeyboardHelper.IsCtrlPressed())
                        {
                            SelectLeftWord();
                        }
                        else if (KeyboardHelper.IsShiftPressed())
                        {
                            SelectLeft();
                        }
                        else
                        {
                            MoveLeft();
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.Right:
                    {
                        if (KeyboardHelper.IsShiftPressed() && KeyboardHelper.IsCtrlPressed())
                        {
                            SelectRightWord();
                        }
                        else if (KeyboardHelper.IsShiftPressed())
                        {
                            SelectRight();
                        }
                        else
                        {
                            MoveRight();
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.Up:
                    {
                        if (AutoComplete && this.popup.IsOpen)
                        {
                            // While the popup is open, Up and Down move through the completion
                            // list, clamped to the first and last item, instead of moving the
                            // caret.
                            this.completionList.SelectedIndex = Math.Max(this.completionList.SelectedIndex - 1, 0);
                        }
                        else if (KeyboardHelper.IsShiftPressed())
                        {
                            SelectUp();
                        }
                        else
                        {
                            MoveUp();
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.Down:
                    {
                        if (AutoComplete && this.popup.IsOpen)
                        {
                            this.completionList.SelectedIndex = Math.Min(this.completionList.SelectedIndex + 1, this.completionList.Items.Count - 1);
                        }
                        else if (KeyboardHelper.IsShiftPressed())
                        {
                            SelectDown();
                        }
                        else
                        {
                            MoveDown();
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.End:
                    {
                        if (KeyboardHelper.IsShiftPressed())
                        {
                            SelectEnd();
                        }
                        else
                        {
                            MoveEnd();
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.Home:
                    {
                        if (KeyboardHelper.IsShiftPressed())
                        {
                            SelectHome();
                        }
                        else
                        {
                            MoveHome();
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.Tab:
                    {
                        // With the popup open, Tab accepts the highlighted item. Otherwise
                        // non-shortcut editors move to the next or previous editable editor, and
                        // shortcut editors leave Tab unhandled so it routes on.
                        if (AutoComplete && this.popup.IsOpen)
                        {
                            SetCompletionItem();
                            e.Handled = true;
                        }
                        else if (!IsShortcut)
                        {
                            MoveTab();
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.Space:
                    {
                        // Ctrl+Space opens completion if enabled, and is swallowed either way.
                        if (KeyboardHelper.IsCtrlPressed())
                        {
                            if (AutoComplete)
                            {
                                OpenAutoCompletion();
                            }
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.Escape:
                    {
                        // Escape is always marked handled, even when no popup is open.
                        if (AutoComplete && this.popup.IsOpen)
                        {
                            this.popup.IsOpen = false;
                        }
                        e.Handled = true;
                        break;
                    }
                case Key.Return:
                    {
                        // Return accepts the highlighted item. A shortcut editor keeps the key
                        // unhandled so it continues routing after the text is set.
                        if (AutoComplete && this.popup.IsOpen)
                        {
                            SetCompletionItem();
                            if (!IsShortcut)
                            {
                                e.Handled = true;
                            }
                        }
                        break;
                    }
                case Key.A:
                    {
                        // Ctrl+A selects the full text of every editor in the document; the key is
                        // not marked handled.
                        if (KeyboardHelper.IsCtrlPressed())
                        {
                            this.DocumentPanel.Editors.ForEach((E) =>
                            {
                                E.SelectAll();
                            });
                        }
                        break;
                    }
                case Key.Delete:
                    {
                        // Delete only acts when no editor has a selection or when the only
                        // selected editor is this one; other selections are left alone.
                        if (!IsReadOnly)
                        {
                            List<TextEditor> selectedEditors = this.DocumentPanel.SelectedEditors.ToList();
                            if (selectedEditors.Count() == 0 || (selectedEditors.Count() == 1 && selectedEditors[0] == this))
                            {
                                DeleteText();
                                e.Handled = true;
                            }
                        }
                        break;
                    }
                case Key.LeftShift:
                case Key.RightShift:
                    {
                        // On the first Shift press, not on auto-repeat, the caret becomes the
                        // anchor, unless a selection already exists and keeps its anchor.
                        if (!e.IsRepeat)
                        {
                            if (this.selectionLength == 0)
                            {
                                this.selectionInit = this.selectionStart;
                            }
                            e.Handled = true;
                        }
                        break;
                    }
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);

            // Typing is ignored when read-only, for a carriage return, for empty input, or while
            // any other editor holds a selection.
            if (!IsReadOnly && e.Text != "\r" && !string.IsNullOrEmpty(e.Text) && this.DocumentPanel.Editors.Count(E => E != this && E.selectionLength > 0) == 0)
            {
                // Character 8 is backspace. With no selection it first selects the character
                // before the caret, then deletes the selection; at index 0 with no selection the
                // text stays as it is.
                if (e.Text == ((char)8).ToString())
                {
                    if (selectionLength == 0 && selectionStart > 0)
                    {
                        Select(selectionStart - 1, 1);
                    }
                    this.SelectedText = string.Empty;
                }
                else
                {
                    // When the placeholder <<path>> is showing, it is selected first so the typed
                    // character replaces it entirely.
                    if (this.Text == this.PropertyName)
                    {
                        SelectAll();
                    }
                    SelectedText = e.Text;
                }
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Clears all selections in the document and records the sentinel anchors before the
            // caret is placed at the click. This editor then gets its real anchor, which
            // OnMouseMove uses to find it.
            HandleMouseClick();

            Select(GetCaretIndexFromPixels(e.GetPosition(this).X), 0);
            this.selectionInit = this.selectionStart;
            base.OnMouseDown(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            HandleMouseClick();

            // Places the caret under the pointer, walks left over letters and digits, then extends
            // right. In 'ab cd', a click between c and d gives start 3 and selects 'cd'. The
            // do-while always counts at least one character; Select trims that back to zero at the
            // text end.
            this.selectionStart = GetCaretIndexFromPixels(e.GetPosition(this).X);
            while (this.selectionStart > 0 && char.IsLetterOrDigit(this.Text[this.selectionStart - 1]))
            {
                this.selectionStart--;
            }
            this.selectionLength = 0;
            do
            {
                this.selectionLength++;
            }
            while (this.selectionStart + this.selectionLength < this.Text.Length && char.IsLetterOrDigit(this.Text[this.selectionStart + this.selectionLength]));
            Select(this.selectionStart, this.selectionLength);
            this.selectionInit = this.selectionStart;

            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Drag selection only runs while the left button is down and after a click has filled
            // the shared editor list.
            if (e.LeftButton == MouseButtonState.Pressed && cachedEditors != null)
            {
                int index = GetCaretIndexFromPixels(e.GetPosition(this).X);
                // The anchor editor is the one whose selectionInit is a real index rather than -1
                // or int.MaxValue. HandleMouseClick and OnMouseDown leave exactly one such editor.
                TextEditor initEditor = cachedEditors.First(E => E.selectionInit >= 0 && E.selectionInit < int.MaxValue);
                if (this == initEditor)
                {
                    // Inside the anchor editor the range runs between anchor and pointer. With
                    // anchor 2, pointer 5 selects (2,3); pointer 0 selects (0,2).
                    int cnt = index - this.selectionInit;
                    if (cnt >= 0)
                    {
                        Select(this.selectionInit, cnt);
                    }
                    else
                    {
                        Select(index, cnt * -1);
                    }
                }
                else
                {
                    int initIdx = cachedEditors.IndexOf(initEditor);
                    int selIdx = cachedEditors.IndexOf(this);
                    // Dragging into a later editor selects from the anchor to that editor's end
                    // and from this editor's start to the pointer. Dragging into an earlier editor
                    // selects the mirror ranges.
                    if (selIdx > initIdx)
                    {
                        initEditor.Select(initEditor.selectionInit, initEditor.Text.Length - initEditor.selectionInit);
                        Select(0, index);
                    }
                    else
                    {
                        initEditor.Select(0, initEditor.selectionInit);
                        Select(index, this.Text.Length - index);
                        // Swaps the indexes so initIdx is always the earlier editor for the loop
                        // below.
                        initIdx = selIdx;
                        selIdx = cachedEditors.IndexOf(initEditor);
                    }
                    // Editors strictly between the two ends are fully selected, and all others
                    // except the two ends are cleared.
                    for (int i = 0; i < cachedEditors.Count; i++)
                    {
                        if (i > initIdx && i < selIdx)
                        {
                            cachedEditors[i].SelectAll();
                        }
                        else if (i != initIdx && i != selIdx)
                        {
                            cachedEditors[i].SelectNone();
                        }
                    }
                }
                KeyboardHelper.SetFocus(this);
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Redraws the adorners, so the caret is shown on this editor.
            if (adornerLayer != null)
            {
                adornerLayer.InvalidateVisual();
            }
            if (this.DocumentPanel != null)
            {
                // Records this editor in the DocumentPanel as the one that last had focus.
                this.DocumentPanel.LastFocusedEditor = this;
            }
            if (this.IsShortcut)
            {
                OpenAutoCompletion();
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // The popup closes whenever focus leaves the editor.
            if (AutoComplete)
            {
                this.popup.IsOpen = false;
            }
            base.OnLostFocus(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // A triple click selects every editor on this line and stops the click from reaching
            // OnMouseDown. It reads the cached linePanel field, which an earlier LinePanel lookup
            // must have filled.
            if (e.ClickCount == 3)
            {
                this.linePanel.Editors.ForEach((E) => { E.SelectAll(); });
                e.Handled = true;
            }
        }
        #endregion

        #region internal handlers
        private static void OnTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Wraps old and new text in a routed TextChanged event and hands it to the instance
            // handler.
            TextChangedArgs handler = new TextChangedArgs((string)args.OldValue, (string)args.NewValue, TextChangedEvent);
            ((TextEditor)obj).OnTextChanged(handler);
        }

        private static object CoerceText(DependencyObject element, object value)
        {
            // Only null or empty text is changed. For a read-only editor the result is always an
            // empty string. For an editable, non-shortcut editor, null becomes the <<path>>
            // placeholder, which is also stored in a child TextBlock's Tag. In the designer, empty
            // text becomes the placeholder too.
            if (string.IsNullOrEmpty((string)value))
            {
                TextEditor textEditor = (TextEditor)element;
                if (!textEditor.IsReadOnly)
                {
                    if (value == null && !textEditor.IsShortcut)
                    {
                        TextBlock tb = VisualTreeHelperEx.FindChild<TextBlock>(textEditor);
                        if (tb != null)
                        {
                            tb.Tag = textEditor.PropertyName;
                        }
                        return textEditor.PropertyName;
                    }
                    if (DesignerProperties.GetIsInDesignMode(textEditor))
                    {
                        return textEditor.PropertyName;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            return value;
        }

        private static void OnCaretIndexPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Wraps old and new caret values in a routed CaretIndexChanged event.
            CaretIndexChangedArgs handler = new CaretIndexChangedArgs((int)args.OldValue, (int)args.NewValue, CaretIndexChangedEvent);
            ((TextEditor)obj).OnCaretIndexChanged(handler);
        }

        private static object CoerceCaretIndex(DependencyObject element, object value)
        {
            // Clamps a caret index into 0..Text.Length: -3 gives 0, and 12 on 'abc' gives 3.
            int index = (int)value;
            if (index < 0)
            {
                return 0;
            }
            else
            {
                TextEditor tb = (TextEditor)element;
                if (index > tb.Text.Length)
                {
                    return tb.Text.Length;
                }
                else
                {
                    return index;
                }
            }
        }

        private static void OnIsReadOnlyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TextEditor textEditor = (TextEditor)obj;
            // Read-only editors draw a red caret and editable ones a black one.
            textEditor.CaretBrush = textEditor.IsReadOnly ? Brushes.Red : Brushes.Black;
        }

        private static void OnClosedValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextEditor textEditor = (TextEditor)d;
            // The items of a list set before are no longer offered.
            if (textEditor.closedValuesHandler != null) textEditor.PopulateCompletion -= textEditor.closedValuesHandler;
            textEditor.closedValuesHandler = null;
            if (e.NewValue != null)
            {
                // Only CompletionItem entries are offered, copied into a new list when
                // ClosedValues is set. Later changes inside the same IList are not picked up,
                // although validation in OnTextChanged reads the live list.
                List<CompletionItem> items = ((IList)e.NewValue).OfType<CompletionItem>().ToList();
                if (items.Count > 0)
                {
                    textEditor.closedValuesHandler = (s, args) =>
                    {
                        items.ForEach((I) =>
                        {
                            args.Collection.Add(I);
                        });
                    };
                    // Subscribing goes through the PopulateCompletion accessor, so it also builds
                    // the popup and enables AutoComplete.
                    textEditor.PopulateCompletion += textEditor.closedValuesHandler;
                }
            }
        }

        private void TextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing is set up in the designer. The adornerLayer check means adorners are added
            // once; if no layer is found, the setup is retried on the next Loaded.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (this.adornerLayer == null)
                {
                    this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    if (this.adornerLayer != null)
                    {
                        this.adornerLayer.Add(new SelectionAdorner(this));
                        this.adornerLayer.Add(new CaretAdorner(this));
                    }
                    if (!this.IsShortcut)
                    {
                        // A Tag equal to ShortcutString makes this a shortcut editor whose
                        // completion offers the templates of the enclosing ListEditor.
                        this.IsShortcut = this.Tag != null && this.Tag.ToString() == TextEditor.ShortcutString;
                        if (this.IsShortcut)
                        {
                            this.PopulateCompletion += TextEditor_PopulateCompletion;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Measures every prefix of the text, from empty to full, and stops at the first one wider
        /// than x. It returns the nearer boundary of that character. With prefix widths 0, 7 and
        /// 14, x = 10 gives index 1 because the midpoint 10.5 lies right of it, and x = 11 gives
        /// index 2.
        /// </summary>
        private int GetCaretIndexFromPixels(double x)
        {
            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

            double prevCharWidth = 0;

            for (int i = 0; i <= this.Text.Length; i++)
            {
                FormattedText currentCharText = new FormattedText(this.Text.Substring(0, i), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, this.FontSize, this.Foreground);
                double currentCharWidth = currentCharText.WidthIncludingTrailingWhitespace;
                if (currentCharWidth > x)
                {
                    double midDiff = prevCharWidth + ((currentCharWidth - prevCharWidth) / 2);
                    if (midDiff > x)
                    {
                        return i - 1;
                    }
                    else
                    {
                        return i;
                    }
                }
                prevCharWidth = currentCharWidth;
            }

            // Reached when x lies at or beyond the full text width: the caret goes to the end.
            return this.Text.Length;
        }

        private void MoveLeft()
        {
            // An existing selection anywhere in the document collapses to the start of the first
            // selected editor. Otherwise the caret steps left, crossing into the previous editor
            // at index 0.
            TextEditor selectedEditor = this.DocumentPanel.Editors.FirstOrDefault(new Func<TextEditor, bool>(E => E.selectionLength > 0));

            if (selectedEditor != null)
            {
                int idx = selectedEditor.selectionStart;
                this.DocumentPanel.ClearSelection();
                selectedEditor.Select(idx, 0);
                KeyboardHelper.SetFocus(selectedEditor);
            }
            else if (this.selectionStart == 0)
            {
                TextEditor prevEditor = GetPrevEditor();
                if (prevEditor != null)
                {
                    // The field is written directly, so no SelectionChanged is raised and that
                    // editor's selection length is kept.
                    prevEditor.selectionStart = prevEditor.Text.Length;
                    KeyboardHelper.SetFocus(prevEditor);
                }
            }
            else
            {
                Select(this.selectionStart - 1, 0);
            }
        }

        /// <summary>
        /// The selection extends left when it is empty or lies left of the anchor; otherwise its
        /// right end shrinks. With the anchor at 2 and selection (2,3), the result is (2,2).
        /// </summary>
        private void SelectLeft()
        {
            if (selectionLength == 0)
            {
                SelectOneStepLeft();
            }
            else if (selectionInit > selectionStart)
            {
                SelectOneStepLeft();
            }
            else
            {
                Select(selectionStart, selectionLength - 1);
            }
        }

        private void SelectOneStepLeft()
        {
            // At index 0 the step continues in the previous non-empty editor. An unselected one
            // gets an int.MaxValue anchor and a caret at its end, so its own SelectLeft extends
            // leftwards and can recurse further back.
            if (selectionStart == 0)
            {
                TextEditor prevEditor = GetPrevNonEmptyEditor();
                if (prevEditor != null)
                {
                    if (prevEditor.selectionLength == 0)
                    {
                        prevEditor.selectionInit = int.MaxValue;
                        prevEditor.selectionStart = prevEditor.Text.Length;
                        prevEditor.selectionLength = 0;
                    }
                    KeyboardHelper.SetFocus(prevEditor);
                    prevEditor.SelectLeft();
                }
            }
            else
            {
                Select(selectionStart - 1, selectionLength + 1);
            }
        }

        private void MoveRight()
        {
            // Mirror of MoveLeft: an existing selection collapses to the end of the last selected
            // editor; at the text end the caret moves to index 0 of the next editor.
            TextEditor selectedEditor = this.DocumentPanel.Editors.LastOrDefault(new Func<TextEditor, bool>(E => E.selectionLength > 0));

            if (selectedEditor != null)
            {
                int idx = selectedEditor.selectionStart + selectedEditor.selectionLength;
                this.DocumentPanel.ClearSelection();
                selectedEditor.Select(idx, 0);
                KeyboardHelper.SetFocus(selectedEditor);
            }
            else if (selectionStart == this.Text.Length)
            {
                TextEditor nextEditor = GetNextEditor();
                if (nextEditor != null)
                {
                    nextEditor.Select(0, 0);
                    KeyboardHelper.SetFocus(nextEditor);
                }
            }
            else
            {
                Select(selectionStart + 1, 0);
            }
        }

        /// <summary>
        /// The selection extends right when it is empty or lies right of the anchor; otherwise its
        /// left end moves in by one.
        /// </summary>
        private void SelectRight()
        {
            if (selectionLength == 0)
            {
                SelectOneStepRight();
            }
            else if (selectionInit <= selectionStart)
            {
                SelectOneStepRight();
            }
            else
            {
                Select(selectionStart + 1, selectionLength - 1);
            }
        }

        private void SelectOneStepRight()
        {
            // When the selection already reaches the text end, the step continues in the next
            // non-empty editor. An unselected one gets a -1 anchor and a caret at 0, so its
            // SelectRight extends rightwards.
            if (selectionStart + selectionLength + 1 > this.Text.Length)
            {
                TextEditor nextEditor = GetNextNonEmptyEditor();
                if (nextEditor != null)
                {
                    if (nextEditor.selectionLength == 0)
                    {
                        nextEditor.selectionInit = -1;
                        nextEditor.selectionStart = 0;
                        nextEditor.selectionLength = 0;
                    }
                    KeyboardHelper.SetFocus(nextEditor);
                    nextEditor.SelectRight();
                }
            }
            else
            {
                Select(selectionStart, selectionLength + 1);
            }
        }

        private void MoveUp()
        {
            // An existing selection collapses to its start. The recursive call then finds no
            // selection and moves up from the editor that held it.
            TextEditor selectedEditor = this.DocumentPanel.Editors.FirstOrDefault(new Func<TextEditor, bool>(E => E.selectionLength > 0));

            if (selectedEditor != null)
            {
                int idx = selectedEditor.selectionStart;
                this.DocumentPanel.ClearSelection();
                selectedEditor.Select(idx, 0);
                selectedEditor.MoveUp();
            }
            else
            {
                // Without a selection, the caret goes to index 0 of the editor on the line above
                // that lies under the current horizontal caret offset.
                TextEditor verticalEditor = GetVerticalEditor(false);
                if (verticalEditor != null)
                {
                    verticalEditor.Select(0, 0);
                    KeyboardHelper.SetFocus(verticalEditor);
                }
            }
        }

        private void SelectUp()
        {
            // First extends the selection to the start of this line.
            SelectHome();

            TextEditor verticalEditor = GetVerticalEditor(false);
            if (verticalEditor != null)
            {
                List<TextEditor> cachedEditors = verticalEditor.LinePanel.Editors;
                // Unless this editor lies after the anchor, SelectLeft runs once for each
                // character in the upper line's editors from the vertical editor to the line end,
                // pushing the selection back by that many characters through the cross-editor
                // steps.
                if (selectionInit != -1)
                {
                    int prevEditorIndex = cachedEditors.IndexOf(verticalEditor);
                    cachedEditors.Where(E => cachedEditors.IndexOf(E) >= prevEditorIndex).ToList().ForEach(E =>
                    {
                        E.Text.ToList().ForEach(C => SelectLeft());
                    });
                }
                else
                {
                    // For an editor marked -1, focus goes to the upper line's last editor when
                    // that editor holds part of the selection.
                    if (cachedEditors.Last().selectionLength > 0)
                    {
                        KeyboardHelper.SetFocus(cachedEditors.Last());
                    }
                }
            }
        }

        private void MoveDown()
        {
            // Mirror of MoveUp: a selection collapses to its end; otherwise the caret goes to
            // index 0 of the editor below on the same horizontal offset.
            TextEditor selectedEditor = this.DocumentPanel.Editors.LastOrDefault(new Func<TextEditor, bool>(E => E.selectionLength > 0));

            if (selectedEditor != null)
            {
                int idx = selectedEditor.selectionStart + selectedEditor.selectionLength;
                this.DocumentPanel.ClearSelection();
                selectedEditor.Select(idx, 0);
                selectedEditor.MoveDown();
            }
            else
            {
                TextEditor verticalEditor = GetVerticalEditor(true);
                if (verticalEditor != null)
                {
                    verticalEditor.Select(0, 0);
                    KeyboardHelper.SetFocus(verticalEditor);
                }
            }
        }

        private void SelectDown()
        {
            SelectEnd();

            TextEditor verticalEditor = GetVerticalEditor(true);
            if (verticalEditor != null)
            {
                List<TextEditor> cachedEditors = verticalEditor.LinePanel.Editors;
                // Unless this editor lies before the anchor, SelectRight runs once per character
                // of the lower line's editors up to and including the vertical editor.
                if (selectionInit != int.MaxValue)
                {
                    cachedEditors.Take(cachedEditors.IndexOf(verticalEditor) + 1).ToList().ForEach(E =>
                    {
                        E.Text.ToList().ForEach(C => SelectRight());
                    });
                }
            }
        }

        private void MoveEnd()
        {
            // Jumps to the end of the last editor on the line that holds the last selection, or on
            // this editor's line if nothing is selected. All selections are cleared first.
            TextEditor selectedEditor = this.DocumentPanel.Editors.LastOrDefault(new Func<TextEditor, bool>(E => E.selectionLength > 0));

            if (selectedEditor == null)
            {
                selectedEditor = this;
            }
            selectedEditor = selectedEditor.LinePanel.Editors.Last();
            this.DocumentPanel.ClearSelection();
            selectedEditor.Select(selectedEditor.Text.Length, 0);
            KeyboardHelper.SetFocus(selectedEditor);
        }

        private void SelectEnd()
        {
            int idx = 0;
            // idx is the position of the moving edge: the selection end when it extends right, its
            // start when it lies left of the anchor. Stepping right Text.Length - idx times brings
            // that edge to this editor's end.
            if (selectionInit <= selectionStart)
            {
                idx = selectionStart + selectionLength;
            }
            else
            {
                idx = selectionStart;
            }
            for (var i = idx; i < this.Text.Length; i++)
            {
                SelectRight();
            }

            List<TextEditor> cachedEditors = this.LinePanel.Editors;
            int currentEditorIndex = cachedEditors.IndexOf(this);
            TextEditor lastEditor = null;
            // Each later editor on the line is swept one SelectRight per character. A rightward
            // selection steps from this editor, crossing boundaries, while a leftward one shrinks
            // through the later editor itself.
            for (var i = currentEditorIndex + 1; i < cachedEditors.Count; i++)
            {
                lastEditor = cachedEditors[i];
                if (selectionInit <= selectionStart)
                {
                    lastEditor.Text.ToList().ForEach(C => SelectRight());
                }
                else
                {
                    lastEditor.Text.ToList().ForEach(C => lastEditor.SelectRight());
                }
            }
            if (lastEditor != null)
            {
                KeyboardHelper.SetFocus(lastEditor);
            }
        }

        private void MoveHome()
        {
            // Mirror of MoveEnd: the caret goes to index 0 of the first editor on the line holding
            // the first selection, or on this line.
            TextEditor selectedEditor = this.DocumentPanel.Editors.FirstOrDefault(new Func<TextEditor, bool>(E => E.selectionLength > 0));

            if (selectedEditor == null)
            {
                selectedEditor = this;
            }
            selectedEditor = selectedEditor.LinePanel.Editors.First();
            this.DocumentPanel.ClearSelection();
            selectedEditor.Select(0, 0);
            KeyboardHelper.SetFocus(selectedEditor);
        }

        private void SelectHome()
        {
            int idx = 0;
            // idx is again the moving edge. For a -1 anchor the selection starts at 0, so its
            // length is the edge; otherwise it is the start when left of the anchor and the end
            // when right of it. The loop runs idx + 1 SelectLeft calls.
            if (selectionInit == -1)
            {
                idx = selectionLength;
            }
            else if (this.selectionInit > selectionStart)
            {
                idx = selectionStart;
            }
            else
            {
                idx = selectionStart + selectionLength;
            }
            for (var i = 0; i <= idx; i++)
            {
                SelectLeft();
            }

            List<TextEditor> cachedEditors = this.LinePanel.Editors;
            int currentEditorIndex = cachedEditors.IndexOf(this);
            // Earlier editors on the line are each swept one SelectLeft per character of their
            // text.
            for (var i = currentEditorIndex - 1; i >= 0; i--)
            {
                cachedEditors[i].Text.ToList().ForEach(C => cachedEditors[i].SelectLeft());
            }
            // Then one SelectRight is taken on the nearest non-empty editor before the line's
            // first editor, and focus ends on that first editor.
            TextEditor prevEditor = cachedEditors[0].GetPrevNonEmptyEditor();
            if (prevEditor != null)
            {
                prevEditor.SelectRight();
            }
            KeyboardHelper.SetFocus(cachedEditors[0]);
        }

        private void SelectRightWord()
        {
            // Extends by one character, then keeps extending while the last selected character of
            // the last selected editor is a letter or digit. It stops at the document end. The
            // closing SelectLeft drops the first non-word character, so with the caret at 0 in
            // 'foo bar' and the anchor at 0 the result is 'foo'. Focus moves back when that leaves
            // an editor empty.
            SelectRight();

            List<TextEditor> cachedEditors = this.DocumentPanel.Editors;
            TextEditor selectedEditor = cachedEditors.LastOrDefault(E => E.SelectionLength > 0);
            bool hasSelectedText = false;
            while (selectedEditor != null && char.IsLetterOrDigit(selectedEditor.SelectedText.Last()))
            {
                SelectRight();
                hasSelectedText = true;
                selectedEditor = cachedEditors.LastOrDefault(E => E.SelectionLength > 0);
                if (cachedEditors.Last() == selectedEditor && selectedEditor.selectionStart + selectedEditor.selectionLength >= selectedEditor.Text.Length)
                {
                    break;
                }
            }
            if (hasSelectedText)
            {
                selectedEditor.SelectLeft();
                if (selectedEditor.selectionLength == 0)
                {
                    TextEditor prevEditor = selectedEditor.GetPrevEditor();
                    if (prevEditor != null)
                    {
                        prevEditor.Focus();
                    }
                }
            }
        }

        private void SelectLeftWord()
        {
            // Mirror of SelectRightWord: it extends left while the first selected character is a
            // letter or digit, stops at the document start, then gives back the overshoot with one
            // SelectRight.
            SelectLeft();

            List<TextEditor> cachedEditors = this.DocumentPanel.Editors;
            TextEditor selectedEditor = cachedEditors.FirstOrDefault(E => E.SelectionLength > 0);
            bool hasSelectedText = false;
            while (selectedEditor != null && char.IsLetterOrDigit(selectedEditor.SelectedText.First()))
            {
                SelectLeft();
                hasSelectedText = true;
                selectedEditor = cachedEditors.FirstOrDefault(E => E.SelectionLength > 0);
                if (cachedEditors.First() == selectedEditor && selectedEditor.selectionStart == 0)
                {
                    break;
                }
            }
            if (hasSelectedText)
            {
                selectedEditor.SelectRight();
                if (selectedEditor.selectionLength == 0)
                {
                    TextEditor nextEditor = selectedEditor.GetNextEditor();
                    if (nextEditor != null)
                    {
                        nextEditor.Focus();
                    }
                }
            }
        }

        private void DeleteText()
        {
            // Delete removes the selection, or else the single character after the caret; at the
            // text end nothing changes.
            if (selectionLength > 0)
            {
                SelectedText = string.Empty;
            }
            else
            {
                if (CaretIndex < this.Text.Length)
                {
                    this.Text = this.Text.Remove(CaretIndex, 1);
                }
            }
        }

        private TextEditor GetNextEditor()
        {
            // Returns the following editor on this line, or else the first editor of the next line
            // that has any editors; null after the document's last editor.
            List<TextEditor> cachedEditors = this.LinePanel.Editors;
            if (this == cachedEditors.Last())
            {
                List<LinePanel> cachedLines = this.DocumentPanel.Lines;
                int lineIndex = cachedLines.IndexOf(this.LinePanel);
                LinePanel linePanel = cachedLines.FirstOrDefault(L => cachedLines.IndexOf(L) > lineIndex && L.Editors.Count() > 0);
                if (linePanel != null)
                {
                    return linePanel.Editors.First();
                }
            }
            else
            {
                return cachedEditors[cachedEditors.IndexOf(this) + 1];
            }
            return null;
        }

        private TextEditor GetPrevEditor()
        {
            // Returns the preceding editor on this line, or else the last editor of the nearest
            // earlier line that has editors; null before the first editor.
            List<TextEditor> cachedEditors = this.LinePanel.Editors;
            if (this == cachedEditors.First())
            {
                List<LinePanel> cachedLines = this.DocumentPanel.Lines;
                int lineIndex = cachedLines.IndexOf(this.LinePanel);
                LinePanel linePanel = cachedLines.LastOrDefault(L => cachedLines.IndexOf(L) < lineIndex && L.Editors.Count() > 0);
                if (linePanel != null)
                {
                    return linePanel.Editors.Last();
                }
            }
            else
            {
                return cachedEditors[cachedEditors.IndexOf(this) - 1];
            }
            return null;
        }

        private TextEditor GetPrevNonEmptyEditor()
        {
            // Skips editors with empty text; used by selection steps, so empty editors never hold
            // part of a selection crossing them.
            TextEditor prevEditor = GetPrevEditor();
            while (prevEditor != null)
            {
                if (prevEditor.Text.Length > 0)
                {
                    return prevEditor;
                }
                prevEditor = prevEditor.GetPrevEditor();
            }
            return null;
        }

        private TextEditor GetNextNonEmptyEditor()
        {
            TextEditor nextEditor = GetNextEditor();
            while (nextEditor != null)
            {
                if (nextEditor.Text.Length > 0)
                {
                    return nextEditor;
                }
                nextEditor = nextEditor.GetNextEditor();
            }
            return null;
        }

        public TextEditor GetNextEditableEditor()
        {
            // Skips read-only editors; MoveTab uses this and its mirror below.
            TextEditor nextEditor = GetNextEditor();
            while (nextEditor != null)
            {
                if (!nextEditor.IsReadOnly)
                {
                    return nextEditor;
                }
                nextEditor = nextEditor.GetNextEditor();
            }
            return null;
        }

        private TextEditor GetPrevEditableEditor()
        {
            TextEditor prevEditor = GetPrevEditor();
            while (prevEditor != null)
            {
                if (!prevEditor.IsReadOnly)
                {
                    return prevEditor;
                }
                prevEditor = prevEditor.GetPrevEditor();
            }
            return null;
        }

        /// <summary>
        /// Horizontal pixel position of the caret within the line: the widths of the editors before
        /// this one plus the measured width of the text before the caret.
        /// </summary>
        private double GetCaretOffset()
        {
            double distance = 0;
            foreach (TextEditor te in this.LinePanel.Editors)
            {
                if (te == this)
                {
                    break;
                }
                distance += te.ActualWidth;
            }
            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            var currentCharText = new FormattedText(this.Text.Substring(0, this.CaretIndex), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, this.FontSize, this.Foreground);
            distance += currentCharText.WidthIncludingTrailingWhitespace;
            return distance;
        }

        /// <summary>
        /// Picks the nearest line above or below that has editors. It returns that line's first
        /// editor whose right edge passes this caret's offset. With an offset of 120 and widths 50,
        /// 60, 40, the running sums 50, 110, 150 select the third editor. Beyond the line's end the
        /// last editor is returned.
        /// </summary>
        private TextEditor GetVerticalEditor(bool down)
        {
            List<LinePanel> allLines = this.DocumentPanel.Lines;
            int lineIndex = allLines.IndexOf(this.LinePanel);
            LinePanel verticalLine = null;
            if (down)
            {
                verticalLine = allLines.FirstOrDefault(L => allLines.IndexOf(L) > lineIndex && L.Editors.Count() > 0);
            }
            else
            {
                verticalLine = allLines.LastOrDefault(L => allLines.IndexOf(L) < lineIndex && L.Editors.Count() > 0);
            }
            if (verticalLine != null)
            {
                List<TextEditor> cachedEditors = verticalLine.Editors;
                double distance = GetCaretOffset();
                double cumDistance = 0;
                for (var i = 0; i < cachedEditors.Count; i++)
                {
                    cumDistance += cachedEditors[i].ActualWidth;
                    if (cumDistance > distance)
                    {
                        return cachedEditors[i];
                    }
                }
                return cachedEditors[cachedEditors.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Caches the document's editors for drag selection and clears every selection. Editors
        /// before this one are marked int.MaxValue and this and later ones -1, before OnMouseDown
        /// gives this editor a real anchor.
        /// </summary>
        private void HandleMouseClick()
        {
            cachedEditors = this.DocumentPanel.Editors;
            int selEditorIndex = cachedEditors.IndexOf(this);
            for (var i = 0; i < cachedEditors.Count; i++)
            {
                cachedEditors[i].SelectNone();
                cachedEditors[i].selectionInit = i < selEditorIndex ? int.MaxValue : -1;
            }
            KeyboardHelper.SetFocus(this);
        }

        #region auto complete
        /// <summary>
        /// Builds a list box with a bounded size and the theme's completion style, hosted in a
        /// popup placed below this editor. StaysOpen false closes the popup when the user clicks
        /// elsewhere.
        /// </summary>
        private void InitializeAutoCompelete()
        {
            this.AutoComplete = true;
            this.completionList = new ListBox();
            this.completionList.MaxHeight = 175;
            this.completionList.MinWidth = 175;
            this.completionList.Style = FindResource(new ComponentResourceKey(typeof(TextEditor), "CompletionListBoxStyle")) as Style;
            this.completionList.SelectionChanged += CompletionList_SelectionChanged;
            this.completionList.MouseDoubleClick += CompletionList_MouseDoubleClick;

            this.popup = new Popup();
            this.popup.Child = this.completionList;
            this.popup.IsOpen = false;
            this.popup.StaysOpen = false;
            this.popup.Placement = PlacementMode.Bottom;
            this.popup.PlacementTarget = this;
        }

        /// <summary>
        /// Raises PopulateCompletion so handlers fill the collection. The full collection is kept
        /// in the list's Tag as the source for later filtering, and a copy is shown. The popup
        /// opens even when no item was offered.
        /// </summary>
        private void OpenAutoCompletion()
        {
            PopulateCompletionEventArgs args = new PopulateCompletionEventArgs(PopulateCompletionEvent);
            RaiseEvent(args);
            completionList.Tag = args.Collection;
            this.completionList.ItemsSource = new List<CompletionItem>(args.Collection);
            if (args.Collection.Count > 0)
            {
                FilterCompletionList();
            }
            this.popup.IsOpen = true;
        }

        private void SetCompletionItem()
        {
            // Replaces the whole text with the chosen name and puts the caret at its end. The text
            // change runs OnTextChanged while the popup is still open, and only then is the popup
            // closed.
            CompletionItem item = this.completionList.SelectedItem as CompletionItem;
            if (item != null)
            {
                this.Text = item.Name;
                Select(this.Text.Length, 0);
            }
            this.popup.IsOpen = false;
        }

        private void FilterCompletionList()
        {
            // Keeps items whose name starts with the current text, ignoring case: 'ab' keeps 'Abc'
            // and 'abd' but not 'a'. Matches are shown with the first one highlighted. When
            // nothing matches, the full list is shown again with no item selected by this method.
            // The Tag must hold the ObservableCollection set by OpenAutoCompletion.
            List<CompletionItem> items = new List<CompletionItem>((from I in (ObservableCollection<CompletionItem>)this.completionList.Tag
                                                                   where I.Name.Length >= this.Text.Length && I.Name.Substring(0, this.Text.Length).ToLower() == this.Text.ToLower()
                                                                   select I));
            if (items.Count > 0)
            {
                this.completionList.ItemsSource = items;
                this.completionList.SelectedIndex = 0;
            }
            else
            {
                this.completionList.ItemsSource = new List<CompletionItem>((ObservableCollection<CompletionItem>)this.completionList.Tag);
            }
        }

        private void CompletionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetCompletionItem();
        }

        private void CompletionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Closes the tooltip on each item that lost selection; items without a generated
            // container are skipped.
            foreach (var item in e.RemovedItems)
            {
                ListBoxItem listBoxItem = this.completionList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (listBoxItem != null)
                {
                    ContentPresenter presenter = VisualTreeHelperEx.FindChild<ContentPresenter>(listBoxItem);
                    ((ToolTip)presenter.ToolTip).IsOpen = false;
                }
            }
            if (this.completionList.SelectedItem != null)
            {
                this.completionList.ScrollIntoView(this.completionList.SelectedItem);
                // The tooltip opens at Input priority after the scroll request. ContainerFromIndex
                // returns null for an item without a generated container, which OpenToolTip
                // checks.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    OpenToolTip();
                }));
            }
        }

        private void OpenToolTip()
        {
            if (this.completionList.SelectedIndex >= 0)
            {
                ListBoxItem listBoxItem = this.completionList.ItemContainerGenerator.ContainerFromIndex(this.completionList.SelectedIndex) as ListBoxItem;
                if (listBoxItem != null)
                {
                    ContentPresenter presenter = VisualTreeHelperEx.FindChild<ContentPresenter>(listBoxItem);
                    ((ToolTip)presenter.ToolTip).IsOpen = true;
                }
            }
        }

        private void TextEditor_PopulateCompletion(object sender, PopulateCompletionEventArgs e)
        {
            // Shortcut editors offer one completion per template of the enclosing ListEditor, each
            // named by the template's alias and described by its model type's full name. Without
            // such an ancestor nothing is added.
            ListEditor listEditor = VisualTreeHelperEx.FindAncestor<ListEditor>(this);
            if (listEditor != null)
            {
                listEditor.Templates.ForEach((T) =>
                {
                    e.Collection.Add(
                        new CompletionItem()
                        {
                            Name = T.Alias,
                            Type = CompletionItem.ItemType.AttributeType,
                            Description = T.ModelType.FullName
                        });
                });
            }
        }
        #endregion
    }
}
