/*
 * Hosts an AvalonEdit editor for a form-style specification and renders the parsed model as HTML
 * in a web browser control. Parsing is triggered on startup, on sample selection, on key release,
 * on a mode toggle and on file load. Every trigger funnels through AsyncParse, which queues
 * ParseAndRender on the dispatcher; ParseForm parses with QLSParser, validates with
 * QlsModelValidator, runs inference and binds the model to formStyleView. Later changes to that
 * bound model come back through Model_PropertyChanged, which revalidates and re-renders without
 * re-parsing the text. Errors fill lvErrors and mark a position in the editor through
 * TextMarkerService, while the parsing, parsingFlag and init flags keep parses from overlapping or
 * running during sample loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Indentation.CSharp;
using ICSharpCode.AvalonEdit.Rendering;

using obraRen.Editor;
using ObraRen.QLS.Parser;
using ObraRen.QLS;
using ObraRen.Validators;
using ObraRen.Generator;
using Evvidor.Onion.Parsing;
using Evvidor.Onion.Validation;

namespace obraRen
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>

	public partial class MainWindow : Window
	{
		/// <summary>
		/// Source text of the most recent ParseAndRender, stored whether or not a model came out of
		/// it.
		/// </summary>
		private String lastSource = null;
		
		/// <summary>
		/// Reentry guard for ParseForm alone; a nested call returns null instead of parsing.
		/// </summary>
		private	bool parsingFlag = false;
		
		public MainWindow()
		{
			InitializeComponent();
			// InitWindow creates _markerService and the folding manager, which error highlighting
			// and the folding timer use, so it runs before any sample is loaded or parsed.
			InitWindow();	
			// LoadSamples fills the editor with init set, so no parse happens there; the call
			// below parses that text once.
			LoadSamples();
			AsyncParse(textEditor.Text);
		}

		/// <summary>
		/// True only inside LoadSamples, so the selection change it causes fills the editor without
		/// queuing a parse.
		/// </summary>
		private bool init = false;

		/*##########################################*/


		private void InitWindow()
		{
			
			// Exposed to scripts in the rendered HTML through window.external.
			webBrowser.ObjectForScripting = new ScriptObject();

			
			//Load our custom highlighting definition
			IHighlightingDefinition customHighlighting;
			// The XSHD definition is an embedded resource; a missing resource fails window
			// construction with the exception below.
			using (Stream s = typeof(MainWindow).Assembly.GetManifestResourceStream("obraRen.CodeHighlighting.xshd")) {
				if (s == null)
					throw new InvalidOperationException("Could not find embedded resource");
				using (XmlReader reader = new System.Xml.XmlTextReader(s)) {
					customHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
				}
			}
			// and register it in the HighlightingManager
			HighlightingManager.Instance.RegisterHighlighting("Custom Highlighting", new string[]{".ql"}, customHighlighting);			
     
			textEditor.SyntaxHighlighting = customHighlighting;

						
			// Load error marker
			_markerService = new TextMarkerService(textEditor.TextArea);			
			// The marker service draws marker backgrounds as a renderer, takes part in line
			// transformation, and is registered as ITextMarkerService so other editor code can
			// look it up.
			textEditor.TextArea.TextView.BackgroundRenderers.Add(_markerService);
			textEditor.TextArea.TextView.LineTransformers.Add(_markerService);
			textEditor.TextArea.TextView.Services.AddService(typeof(ITextMarkerService), _markerService);

			
			// Indentation
			textEditor.TextArea.IndentationStrategy =  new ICSharpCode.AvalonEdit.Indentation.CSharp.CSharpIndentationStrategy(textEditor.Options);
			
			// Folding

			_foldingStrategy = new BraceFoldingStrategy();
			// The null check keeps a second FoldingManager from being installed on the same text
			// area.
			if (_foldingManager == null)
				_foldingManager = FoldingManager.Install(textEditor.TextArea);
			// Foldings are computed once now, then refreshed every two seconds by the timer, since
			// edits themselves do not update them.
			_foldingStrategy.UpdateFoldings(_foldingManager, textEditor.Document);		
			var foldingUpdateTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
			foldingUpdateTimer.Tick += FoldingUpdateTimerTick;
			foldingUpdateTimer.Start();
		}

		private void LoadSamples()
		{
			init = true;
			cboSamples.ItemsSource = SampleProvider.GetSamples();
			// Setting the index raises CboSamplesSelectionChanged, which copies the tenth sample's
			// Spec into the editor while init is still true.
			cboSamples.SelectedIndex = 9;
			init = false;
		}

		private void CboSamplesSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selected item that is not a QLSample yields null, and the editor is left
			// unchanged.
			QLSample sample = cboSamples.SelectedItem as QLSample;

			if (sample != null) {
				textEditor.Text = sample.Spec;
				if (!init) {					
					AsyncParse(textEditor.Text);
				}
			}
		}

		FoldingManager _foldingManager;
		AbstractFoldingStrategy _foldingStrategy;

		private void FoldingUpdateTimerTick(object sender, EventArgs e)
		{
			if (_foldingStrategy != null)
				_foldingStrategy.UpdateFoldings(_foldingManager, textEditor.Document);
		}
		
		/// <summary>
		/// Set by AsyncParse and cleared when ParseAndRender finishes; while set, new parse
		/// requests are dropped rather than queued, so text typed meanwhile waits for the next
		/// trigger.
		/// </summary>
		private bool parsing = false;

		/*##########################################*/

		private void textEditor_KeyUp(object sender, KeyEventArgs e)
		{
			// skip key up events not relevant for movement/modification intentions.
			switch(e.Key){
					
				// Caret-only keys do not change the text, so they skip the reparse; any other key,
				// modifiers included, triggers one.
				case Key.Up:
				case Key.Down:
				case Key.Left:
				case Key.Right:
				case Key.PageUp:
				case Key.PageDown:
					return;
			}
			
			AsyncParse(textEditor.Text);
		}

		/*##########################################*/

		private string lastHtmlSource;

		/*##########################################*/

		private delegate void ParserFDelegate(string source);

		private void AsyncParse(string source)
		{
			if (parsing) return;
			parsing = true;
			
			// The source text is captured now, and ParseAndRender runs later on the UI thread once
			// the current event handler has returned.
			this.Dispatcher.BeginInvoke(new ParserFDelegate(ParseAndRender), source);
		}

		private void ParseAndRender(string source)
		{
			try {
				// ParseForm returns null for a failed parse or for validation errors of Error or
				// Fatal level; RenderUI receives that null too, so the previous page is replaced
				// either way.
				var form = ParseForm(source);
				
				if (form != null) {
					RenderUI(form);
				}
				else {
					RenderUI(null);
				}
				
				lastSource = source;
			}
			finally {
				// Cleared in finally so that an exception in parsing or rendering does not block
				// every later AsyncParse.
				parsing = false;
			}
		}

		/*##########################################*/

		private FormStyle ParseForm(string source)
		{
			if (parsingFlag) return null;
			parsingFlag = true;
			try {
				var p = new QLSParser();
				FormStyle result = null;

				var errorReporter = new SimpleErrorReporter();
				var res = p.Parse(source, "", errorReporter);
				// Taken from the result before Success is checked; the branches below reset it to
				// null where the model must not be rendered.
				result = res.Model;
				
				// A successful parse that built no model is handled as a failed one.
				if (res.Success && res.Model != null) {
					res.Model.BuildModelIndexes();
					
					var validator = new QlsModelValidator();
					bool valid = validator.ValidateModel(res.Model, errorReporter);
					if (valid) {
						ReportNoError();
						
						ObraRen.Models.QLSInference.Infer(res.Model);
					}
					else {
						ReportErrors(errorReporter);
						
						// Entries typed Error or Fatal drop the model. Warning and info entries
						// still let inference and rendering go ahead.
						bool hasFatals = errorReporter.Errors.Any(e => e.ErrorType == ErrorType.Error || e.ErrorType == ErrorType.Fatal);
						if (hasFatals) {
							result = null;

						}
						else {
							ObraRen.Models.QLSInference.Infer(res.Model);
						}
					}
					
					// The model is bound to the view even when errors nulled result, so the
					// editor-side view still shows a model that has errors.
					this.formStyleView.DataContext = res.Model;
					// Each parse subscribes to its new model; the handler reads the view's
					// DataContext rather than the sender, so only the currently bound model is
					// checked.
					res.Model.PropertyChanged += Model_PropertyChanged;

				}
				else {
					result = null;
					
					// With no usable model, errors come from the parser's text output instead of
					// the error reporter.
					ReportError(res);
				}
				
				return result;
			}
			finally {
				// Reset in finally, so that an exception above does not block every later parse.
				parsingFlag = false;
			}
		}

		private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// ApplicationIdle defers the check until input and rendering work is done; any
			// exception from the check is swallowed so it never reaches the property setter.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => {
			                                                                                                    	try {
			                                                                                                    		ProyectionalModelCheckAndRender(this.formStyleView.DataContext as FormStyle);
			                                                                                                    	}
			                                                                                                    	catch {}
			                                                                                                    }));
		}

		/// <summary>
		/// Works on the bound model object without touching the editor text; only a fully valid
		/// model is re-rendered, so with errors the previous page stays visible.
		/// </summary>
		private void ProyectionalModelCheckAndRender(FormStyle model)
		{
			if (model != null) {
				var errorReporter = new SimpleErrorReporter();
				
				model.Model.BuildModelIndexes();
				
				var validator = new QlsModelValidator();
				bool valid = validator.ValidateModel(model, errorReporter);
				if (valid) {
					ReportNoError();
					
					ObraRen.Models.QLSInference.Infer(model);
					
					RenderUI(model);
				}
				else {
					ReportErrors(errorReporter);
					
					bool hasFatals = errorReporter.Errors.Any(e => e.ErrorType == ErrorType.Error || e.ErrorType == ErrorType.Fatal);
					if (!hasFatals) {
						// Warning- or info-only results still get inference, but the page is not
						// re-rendered.
						ObraRen.Models.QLSInference.Infer(model);
					}
				}
			}
		}

		/*##########################################*/
		
		private readonly Regex _errorRegex = new Regex(@"<(?<line>\d+),(?<column>\d+)>(?<level>\w+):(?<message>.*)$", RegexOptions.Multiline | RegexOptions.Compiled);

		/*##########################################*/

		private void ReportNoError()
		{
			// Hidden keeps the list's layout space while hiding it.
			lvErrors.Visibility = Visibility.Hidden;
			HighlightError(null);
		}

		private void ReportErrors(SimpleErrorReporter errorReporter)
		{
			lvErrors.Items.Clear();
			lvErrors.Visibility = Visibility.Visible;

			int i = 0;
			
			foreach (var input in errorReporter.Errors)
			{
				// Numbers start at 1 through the pre-increment; Size comes from the entry's Length
				// and later sets the marker width in HighlightError.
				var error = new ErrorEntry() {
					Number = ++i,
					Description = input.Message,
					Level = TranslateSeverity(input.ErrorType),
					Column = input.Column,
					Line = input.Line,
					Size = input.Length,
					ModelElement = input.ModelElement
				};

				lvErrors.Items.Add(error);
			}
			
			lvErrors.Visibility = Visibility.Visible;
		}

		private void ReportError(ParsingResult<FormStyle> result)
		{
			// Empty error text clears the list, hides it and removes all markers.
			if (string.IsNullOrEmpty(result.ErrorMessages))
			{
				lvErrors.Items.Clear();
				lvErrors.Visibility = Visibility.Hidden;
				HighlightError(null);
				return;
			}

			lvErrors.Items.Clear();
			lvErrors.Visibility = Visibility.Visible;

			IList<ErrorEntry> errorEntryList = new List<ErrorEntry>();

			int i = 0;

			foreach (Match m in _errorRegex.Matches(result.ErrorMessages)) {
				var error = new ErrorEntry() {
					Number = ++i,
					Column = int.Parse(m.Groups["column"].Value),
					Line = int.Parse(m.Groups["line"].Value),
					Description = m.Groups["message"].Value.TrimEnd('\r'),
					Level = TranslateLevel(m.Groups["level"].Value),
					Size = 1,
				};

				errorEntryList.Add(error);
				lvErrors.Items.Add(error);
			}

			lvErrors.Visibility = Visibility.Visible;
			// Only the first parsed entry is highlighted; if no line matched, the raw exception
			// message is added as a plain string, which the list's selection handlers ignore
			// because it is not an ErrorEntry.
			if (errorEntryList.Count > 0) {
				HighlightError(errorEntryList.First());
			}
			else if (result.Error != null) {
				lvErrors.Items.Add(result.Error.Message);
			}
		}

		/*##########################################*/

		private void RenderUI(FormStyle spec)
		{
			var renderer = new HtmlRenderer();
			
			// The debugMode flag is passed through to the renderer, and the HTML is kept for
			// CmdSource_OnClick.
			lastHtmlSource = renderer.Render(spec, debugMode);
			
      webBrowser.NavigateToString(lastHtmlSource);
		}

		private void LvErrorsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var error = lvErrors.SelectedItem as ErrorEntry;
			if (error != null) {
				HighlightError(error);
			}
		}

		/*##########################################*/
		private void LvErrors_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try {
				var error = lvErrors.SelectedItem as ErrorEntry;
				if (error != null) {
					// Selects the related model element in the view and puts the caret at the
					// entry's line and column; any exception, such as a position no longer in the
					// edited text, is swallowed.
					this.formStyleView.SelectElement(error.ModelElement);

					textEditor.SelectionStart = textEditor.TextArea.Document.GetOffset(error.Line, error.Column);
					textEditor.SelectionLength = 0;
			
					textEditor.Focus();
				}
			}
			catch (Exception) {}
		}

		/*##########################################*/
		private TextMarkerService _markerService;

		private void HighlightError(ErrorEntry error)
		{
			// Line and column are 1-based here; an entry without a positive position only clears
			// the existing markers.
			if (error != null && error.Line > 0 && error.Column > 0) {
				// All markers are removed first, so at most one error is marked at a time.
				_markerService.RemoveAll(m => true);

				int offset = textEditor.Document.GetOffset(error.Line, error.Column);
				int endOffset = textEditor.Document.GetOffset(error.Line, error.Column + error.Size);
				int length = endOffset - offset;

				var marker = _markerService.Create(offset, length);
				marker.Tag = error.Description;							                
				marker.BackgroundColor = Color.FromRgb(255, 150, 150);
				((TextMarker)marker).Redraw();

				textEditor.TextArea.TextView.Redraw();
			}
			else {
				if (_markerService != null)
					_markerService.RemoveAll(mkr => true);
			}
		}

		/*##########################################*/
		private static string TranslateLevel(String value)
		{
			// The comparison is case-sensitive: FATAL and ERROR both become Error, WARNING becomes
			// Warning, and any other word, e.g. INFO, passes through unchanged.
			if ("FATAL".Equals(value)) {
				return "Error";
			}
			else if ("ERROR".Equals(value)) {
				return "Error";
			}
			else if ("WARNING".Equals(value)) {
				return "Warning";
			}
			
			return value;
		}

		/*##########################################*/

		private static string TranslateSeverity(ErrorType errorType)
		{
			// Unlike TranslateLevel, Fatal keeps its own label; Undefined shows as "Not
			// specified", while a value outside the listed cases shows as "Undefined".
			switch(errorType) {
					
				case ErrorType.Fatal:
					return "Fatal";
				case ErrorType.Error:
					return "Error";
				case ErrorType.Warning:
					return "Warning";
				case ErrorType.Info:
					return "Info";
				
				case ErrorType.Undefined:
					return "Not specified";
				
				default:
					return "Undefined";
			}
		}

		/*##########################################*/
		private bool debugMode = true;

		/*##########################################*/
		private void CmdMode_OnClick(object sender, RoutedEventArgs e)
		{
			// The mode starts as debug, so the first click switches to render mode; the button
			// shows the new mode and the text is reparsed so the renderer gets the new flag.
			this.debugMode = !this.debugMode;
			if (this.debugMode) {
				cmdMode.Content = "Debug mode";
			}
			else {
				cmdMode.Content = "Render mode";
			}
			
			AsyncParse(textEditor.Text);
		}

		private void CmdSource_OnClick(object sender, RoutedEventArgs e)
		{
			// The relative path lands in the current working directory and overwrites any earlier
			// file; the shell then opens it with the default program for .txt files.
			File.WriteAllText("source.html.txt", lastHtmlSource);
			
			var startInfo = new ProcessStartInfo("source.html.txt") { UseShellExecute = true };
			Process.Start(startInfo);
		}

		/*##########################################*/

		private void CmdLoad_OnClick(object sender, RoutedEventArgs e)
		{
			var d = new System.Windows.Forms.OpenFileDialog();
			d.Title = "Load QL model";
			d.Filter = "QL definition files  (*.txt)|*.txt";
			// The selected file is loaded only if it still exists after the dialog closes, and the
			// new text is parsed at once.
			if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK
			    && File.Exists(d.FileName)) {
				textEditor.Text = File.ReadAllText(d.FileName);
				AsyncParse(textEditor.Text);
			}
		}

		private void CmdSave_OnClick(object sender, RoutedEventArgs e)
		{
			var d = new System.Windows.Forms.SaveFileDialog();
			d.Title = "Save QL model";
			d.Filter = "QL definition files (*.txt)|*.txt";
			if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				// An existing file at the chosen path is overwritten with the editor text,
				// unparsed.
				File.WriteAllText(d.FileName, textEditor.Text);
			}
		}

		/*##########################################*/
	}
}
