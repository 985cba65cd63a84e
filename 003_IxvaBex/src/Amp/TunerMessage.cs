/*
 * Carries one tuner reading: the nearest note and how many cents the pitch is away from it.
 */
namespace IxvaBex.Amp
{
    public class TunerMessage
    {
        public enClosestNotes ClosestNote { get; set; }
        public int CentsAway { get; set; }
    }
}
