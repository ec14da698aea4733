/*
 * Plain data for one numbered FAQ question and its answer.
 */
namespace GarvaRel.Shared.ViewModel
{
    public class FaqItem
    {
        public int Number { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
