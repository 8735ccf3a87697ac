/*
 * Static WPF keyboard helpers: they report whether either Shift or either Ctrl key is down, and
 * they move keyboard focus to an element.
 */
using System.Windows;
using System.Windows.Input;
using Evvidor.Editors.Text;

namespace Evvidor.Editors
{
	public static class KeyboardHelper
	{
		#region IsShiftPressed

		public static bool IsShiftPressed()
		{
			// Checks whether either Shift key is held down.
			return
			(Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
			(Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down;
		}
		#endregion

		#region IsCtrlPressed

		public static bool IsCtrlPressed()
		{
			// Masking with Down ignores the Toggled bit, so a key that is toggled but released
			// reads as not pressed.
			return
				(Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down ||
				(Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down;
		}

		#endregion

		#region SetFocus

		public static void SetFocus(UIElement element)
		{
			Keyboard.Focus(element);
		}
		#endregion
	}
}
