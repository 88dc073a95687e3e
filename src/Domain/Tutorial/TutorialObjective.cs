/*
 * Kinds of tutorial goal; None is the default value zero.
 */
namespace Crazy2026.Domain.Tutorial;

public enum TutorialObjective
{
    None,
    OpenSoftware,
    ReadArticle,
    FillBlank,
    SubmitReport,
}
