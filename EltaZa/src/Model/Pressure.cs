/*
 * Plain holder of one numeric value and a text identifier.
 */
namespace EltaZa.Model
{
    public class Pressure
    {
        public double Num { get; set; }
        public string Id { get; set; }

    }
}
