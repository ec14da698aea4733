/*
 * Public-field container of coordinate tuples, each inner list holding one position's numeric
 * values.
 */
namespace GarvaRel.Shared.Model.Ssa
{
    using System.Collections.Generic;

    public class PolyCoordinates
    {
        public List<List<double>> Coordinates;
    }
}
