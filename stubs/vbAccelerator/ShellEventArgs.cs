// Stand-ins for the vbAccelerator shell components' event argument classes, which HolidayField.cs's
// delegates name.
using System;

namespace vbAccelerator.Components.Shell
{
	public class SelectionChangedEventArgs : EventArgs
	{
	}

	public class ValidationFailedEventArgs : EventArgs
	{
	}
}
