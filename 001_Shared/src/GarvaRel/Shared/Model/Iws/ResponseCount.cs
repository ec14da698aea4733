/*
 * Number of replies for one response option, identified by id and text.
 */
namespace GarvaRel.Shared.Model.Iws
{
    public class ResponseCount
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public int Count { get; set; }
    }
}
