/*
 * Declares a handler type for events that pass a StatusUpdateEventArgs payload.
 */
namespace Galvirel.Applications
{
	public delegate void LoadStatusUpdateEventHandler(object sender, StatusUpdateEventArgs e);
}
