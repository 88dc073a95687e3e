/*
 * Fixed resource paths: four content directories ending in a slash and one single resource file.
 */
namespace Crazy2026.Infrastructure.Godot;

public class GodotPaths
{
	public const string ArticlesDirectory  = "res://Resources/Articles/";
	public const string SoftwaresDirectory = "res://Resources/Softwares/";  
	public const string MysteriesDirectory = "res://Resources/Mysteries/";
	public const string ImagesDirectory = "res://Resources/Images/";
	public const string RobotAssistantPath = "res://Resources/RobotAssistant.tres";
}
