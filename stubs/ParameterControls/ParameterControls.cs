/*
 * Stand-in of the host's ParameterControls assembly, with only the two types that the module uses:
 * the host's parameter text box is a plain TextBox here, and ParameterBase an empty class. The
 * host's parameter editing, validation and styling are left out.
 */
using System.Windows.Controls;

namespace ChromatixCommon
{
    /// <summary>
    /// The host's text box for a parameter value; here a plain TextBox.
    /// </summary>
    public class ParameterTextbox : TextBox
    {
    }
}

namespace Common.Parameter_Controls
{
    /// <summary>
    /// The host's base of parameter controls; the module only holds a field of it.
    /// </summary>
    public class ParameterBase
    {
    }
}
