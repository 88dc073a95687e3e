/*
 * Identifies desktop software; DesktopService keys open windows by these values.
 */
namespace Crazy2026.Domain.Enums;

public enum SoftwareId
{
    ArticleBrowser,
    RobotAssistant,
    ReportDesk,
    SearchView,
    ImageViewer,
}
