using Godot;

namespace Crazy2026.Scenes.Desktop
{
    public partial class DesktopRoot : Node2D
    {
	    
    }
}
