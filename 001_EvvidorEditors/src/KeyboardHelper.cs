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
			// Bit 1 of KeyStates is Down, so this checks whether either Shift key is held.
			bool retVal =
			(byte)(((byte)Keyboard.GetKeyStates(Key.LeftShift)) & 1) > 0 ||
			(byte)(((byte)Keyboard.GetKeyStates(Key.RightShift)) & 1) > 0;
			return retVal;
		}
		#endregion

		#region IsCtrlPressed

		public static bool IsCtrlPressed()
		{
			bool retVal =
				(byte)(((byte)Keyboard.GetKeyStates(Key.LeftCtrl)) & 1) > 0 ||
				(byte)(((byte)Keyboard.GetKeyStates(Key.RightCtrl)) & 1) > 0;
			return retVal;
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
