// Stand-in for the DeltaDNA SDK's PopupEventArgs: what a popup's dismiss or action reports.
using System;

namespace DeltaDNA.Messaging
{
	public class PopupEventArgs : EventArgs
	{
		public PopupEventArgs(string id, string type, string value)
		{
			ID = id;
			ActionType = type;
			ActionValue = value;
		}

		public string ID { get; private set; }
		public string ActionType { get; private set; }
		public string ActionValue { get; private set; }
	}
}
