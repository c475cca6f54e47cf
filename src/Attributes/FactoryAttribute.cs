/*
 * An attribute that carries zero, one or two optional strings, set through its constructors or its
 * setters; a property the chosen constructor does not set stays null.
 */
namespace VALMELOR.Logical.Attributes
{
    public class FactoryAttribute : Attribute
    {
        public FactoryAttribute()
        {
        }

        public FactoryAttribute(string fieldName)
        {
            Field0 = fieldName;
        }

        public FactoryAttribute(string fieldName0, string fieldName1)
        {
            Field0 = fieldName0;
            Field1 = fieldName1;
        }

        public string? Field0
        {
            get;
            set;
        }

        public string? Field1
        {
            get;
            set;
        }
    }
}
