/*
 * Gives stored objects an integer ID and an IOState flag set, which is marked IOIgnore.
 */
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical;

public interface IData
{
    int ID { get; set; }
    [IOIgnore] IOState IOState { get; set; }
}
