/*
 * Declares a handler type for events that carry a StatusUpdateEventArgs payload.
 */
namespace Galvirel.Applications
{
	public delegate void TempStatusTextEventHandler(object sender, StatusUpdateEventArgs e);
}
