/*
 * Delegate types for text-changed and caret-index-changed handlers, matching the casts in their
 * args classes.
 */
using System.Windows;
using System.Windows.Controls;
using Evvidor.Editors.UI;

namespace Evvidor.Editors
{
	public delegate void TextChangedHandler(object sender, TextChangedArgs e);
	public delegate void CaretIndexChangedHandler(object sender, CaretIndexChangedArgs e);
}
