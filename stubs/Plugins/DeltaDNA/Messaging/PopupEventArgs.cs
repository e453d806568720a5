// Stand-in for the DeltaDNA SDK's PopupEventArgs: the event of a popup's dismiss or action (the
// game reads none of its values, so it keeps none).
using System;

namespace DeltaDNA.Messaging
{
	public class PopupEventArgs : EventArgs
	{
		public PopupEventArgs(string id, string type, string value)
		{
		}
	}
}
