// Stand-in for the UIAComWrapper package, which is not served here: the control types the Yandex part names,
// with their UI Automation ids.
namespace UIAComWrapper;

public sealed class ControlType
{
    public static readonly ControlType ToolBar = new(50021, "ToolBar");
    public static readonly ControlType Custom = new(50025, "Custom");
    public static readonly ControlType Group = new(50026, "Group");

    private ControlType(int id, string programmaticName)
    {
        Id = id;
        ProgrammaticName = programmaticName;
    }

    public int Id { get; }

    public string ProgrammaticName { get; }

    public override string ToString() => ProgrammaticName;
}
