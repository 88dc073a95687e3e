/*
 * Tests the game's parsing and state rules against the shared services from GameTest: content
 * links, report templates, article history, mystery answers, loading resources from a folder,
 * robot timing and help, and desktop windows. Most tests call a service and then check its state
 * right away. The robot test instead waits in real time on the scene tree, so its timing bounds
 * depend on frame delivery.
 */
using System;
using System.Linq;
using Crazy2026.Domain.Enums;
using Crazy2026.Domain.Mystery;
using Crazy2026.Domain.Navigation;
using Crazy2026.Infrastructure.Content;
using Crazy2026.Infrastructure.Resources;
using Godot;

namespace Crazy2026.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : GameTest
{
    [Fact]
    public void ContentLink_ParsesOnlyKnownSchemesWithATarget()
    {
        Assert.True(ContentLink.TryParse("image://carte", out var link));
        Assert.Equal((ContentLinkScheme.Image, "carte"), (link.Scheme, link.Target));
        // Only the first "://" splits scheme from target, so the target keeps any later separator.
        Assert.True(ContentLink.TryParse("article://a://b", out link));
        Assert.Equal((ContentLinkScheme.Article, "a://b"), (link.Scheme, link.Target));
        // These are rejected: null, blank, no separator, empty scheme, empty target, a wrongly
        // cased scheme and an unknown scheme.
        foreach (var href in new[] { null, " ", "welcome", "://welcome", "article://", "Article://welcome", "ftp://welcome" })
            Assert.False(ContentLink.TryParse(href, out _), href);
    }

    [Fact]
    public void ReportTemplateParser_SplitsBlanksFromTheTextAroundThem()
    {
        // Adjacent blanks become two segments. The empty "{{}}" has no id, so it stays literal
        // text joined to " B ".
        var segments = ReportTemplateParser.Parse("A {{x}}{{y}} B {{}}");
        // Blanks are written as "#" plus their id so one string list can compare both kinds of
        // segment.
        Assert.Equal(["A ", "#x", "#y", " B {{}}"], segments.Select(s => s.IsBlank ? "#" + s.BlankId : s.Text));
        Assert.Empty(ReportTemplateParser.Parse(""));
    }

    [Fact]
    public void ArticleHistory_StartsEmptyAfterClearingAndSkipsAMissingArticleOnTheWayBack()
    {
        var articles = Services.Articles;
        string missing = null;
        articles.ArticleNotFound += id => missing = id;
        // Clearing first keeps history left by earlier navigation from making CanGoBack true.
        articles.ClearHistory();
        Assert.True(articles.NavigateTo("welcome"));
        Assert.False(articles.CanGoBack);
        // An unknown id raises ArticleNotFound and leaves the current article at welcome.
        Assert.False(articles.NavigateTo("inconnu"));
        Assert.Equal(("inconnu", "welcome"), (missing, articles.CurrentArticle.Id));

        // The alias points to an id that has no article, so its history entry leads nowhere.
        Services.ArticlesRegistry.Add("alias", new ArticleResource { Id = "supprime" });
        articles.NavigateTo("alias");
        articles.NavigateTo("foret_valmorne");
        // Going back hits the dead entry, fails and stays put; the next back then reaches welcome,
        // so that entry was skipped.
        Assert.False(articles.NavigateBack());
        Assert.Equal("foret_valmorne", articles.CurrentArticle.Id);
        Assert.True(articles.NavigateBack());
        Assert.Equal("welcome", articles.CurrentArticle.Id);
        Assert.False(articles.NavigateBack());
    }

    [Fact]
    public void Answers_AreTrimmedComparedWithoutCaseOrAccentsAndOnlyForTheMysterysBlanks()
    {
        var mysteries = Services.Mysteries;
        // Only the outer spaces are trimmed, and the check ignores case.
        mysteries.SubmitAnswer("name", "  elise VANTIER ");
        Assert.Equal("elise VANTIER", mysteries.GetAnswer("name"));
        Assert.True(mysteries.IsAnswerCorrect("name"));
        // "inconnu" is not a blank of the current mystery, so the answer is not stored.
        mysteries.SubmitAnswer("inconnu", "x");
        Assert.Equal("", mysteries.GetAnswer("inconnu"));
        Assert.False(mysteries.IsAnswerCorrect("inconnu"));
        // This stays false until "place" is also answered.
        Assert.False(mysteries.VerifyAllAnswers());
        mysteries.SubmitAnswer("place", "Lac Noir");
        Assert.True(mysteries.VerifyAllAnswers());

        // A failed load keeps "disparition" current; the reset then clears its answers.
        Assert.False(mysteries.LoadMystery("inexistant"));
        mysteries.ResetCurrentMystery();
        Assert.Equal(("disparition", ""), (mysteries.CurrentMystery.Id, mysteries.GetAnswer("name")));
    }

    [Fact]
    public void ContentLoading_TakesOnlyTresFilesOfTheTypeInTheFolderAndTheLastOfTwoIds()
    {
        var repository = new GenericRepository<string, ArticleResource>();
        // The folder is expected to yield one article: the later of two sharing an id replaces the
        // earlier.
        repository.LoadFromDirectory("res://../tests/Data/Loading", article => article.Id);
        Assert.Equal("Second", Assert.Single(repository.GetAll()).Title);
        // A missing folder adds nothing and keeps what is already loaded.
        repository.LoadFromDirectory("res://../tests/Data/Absent", article => article.Id);
        Assert.Single(repository.GetAll());
    }

    [Fact]
    public void Robot_SmallTalksWithinItsIntervalAndHelpsAgainAfterTheSecondTime()
    {
        var robot = Services.Robot;
        robot.Initialize(new RobotAssistantResource
        {
            TaskThinkingSeconds = 0.1f,
            SmallTalkLines = [new DialogLine { Text = "Coucou" }],
            SmallTalkMinIntervalSeconds = 1f,
            SmallTalkMaxIntervalSeconds = 1.2f,
        });
        var started = DateTime.UtcNow;
        robot.StartSession();
        // 0.8 s is under the 1 s minimum interval, so no small talk can have appeared.
        Terminal.Wait(Tree, 0.8);
        Assert.DoesNotContain(robot.ChatHistory, m => m.Text == "Coucou");
        WaitUntil(() => robot.ChatHistory.Any(m => m.Text == "Coucou"));
        // At most the interval's maximum, then the 0.6 s of thinking, and a frame's lag.
        Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 1.6, 1.2 + 0.6 + 1.0);

        // Stopping the session keeps small talk out of the help exchange checked below.
        robot.StopSession();
        robot.RequestTask();
        WaitUntil(() => !robot.IsThinking);
        robot.RequestTask();
        WaitUntil(() => !robot.IsThinking);
        Services.Articles.NavigateTo("welcome");
        robot.RequestTask();
        WaitUntil(() => !robot.IsThinking);
        // After two earlier requests, the third puts this line three messages from the end and
        // opens the "cheat" article.
        Assert.Equal("Tu peux encore m'aider ?", robot.ChatHistory[^3].Text);
        Assert.Equal("cheat", Services.Articles.CurrentArticle.Id);
    }

    [Fact]
    public void Desktop_RegistersNoWindowForSoftwareWithoutAView()
    {
        Assert.Null(Services.Desktop.OpenWindow(new SoftwareResource { Id = SoftwareId.SearchView, DisplayName = "Vide" }));
        // Waiting a few frames lets any deferred window addition show up before the checks.
        Frames(0.02);
        Assert.False(Services.Desktop.IsWindowOpen(SoftwareId.SearchView));
        Assert.Equal(0, Windows.GetChildCount());
    }
}
