/*
 * Holds a name text and a value text, set by the constructor and writable afterwards.
 */
namespace EltaZa.Model
{
    public class Detail
    {
 

        public Detail(string name,string value)
        {
            this.Name = name;
            this.Value = value;
        }
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
