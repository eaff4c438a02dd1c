/*
 * Delegate type used by every floor-added and dap-added event shown here.
 */
using System;
namespace IPDect.DrawingObjectsLibrary
{
	public delegate void AddedEventHandler(object sender, EventArgs e);
}
