/*
 * Declares the handler signature for events that carry SamplesReadyEventArgs.
 */
namespace audiotools
{
    public delegate void SamplesReadyEventHandler(object sender, SamplesReadyEventArgs e);
}
