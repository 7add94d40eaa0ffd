namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// Stop window of the optimiser, opened by the window's Start on a thread of its own: its Stop button clears
    /// ga.running, so the GA ends after the solution it is evaluating; the text box shows the generation reached.
    /// </summary>
    public class StopDialog : Octopus.Utilities.StopDialog
    {
        public StopDialog(GA ga_, UserControl2 owner_)
            : base(() => ga_.running = false, () => "Octopus\r\n\r\nGeneration " + ga_.noOfGens + " of " + ga_.Generations)
        {
        }
    }
}
