// Stand-in for the Vectrosity line-drawing library: the enums the project binds for Lua; the
// VectorLine class joins with the components that draw.
namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }

    public enum Joins { Fill, Weld, None }

    public enum EndCap { Front, Both, Mirror, Back, None }
}
