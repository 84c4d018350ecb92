/*
 * Item pairs a display name with any value; ToString returns only Name.
 */
namespace XmlCom
{
    public class Item
    {
        public string Name;
        public object Value;
        public Item(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
