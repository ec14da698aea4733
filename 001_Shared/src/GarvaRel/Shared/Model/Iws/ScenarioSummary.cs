/*
 * Listing data for one scenario: its id, names, alert title and description.
 */
namespace GarvaRel.Shared.Model.Iws
{
    public class ScenarioSummary
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string AlertTitle { get; set; }
        public string CommonName { get; set; }
        public string Description { get; set; }
    }
}
