/*
 * Runs a scripted chat assistant. It keeps a message history, raises events for each new message
 * and for a thinking flag, and posts a notification when the assistant window is closed. A session
 * greets the player once on an empty history, then posts random small-talk lines at random
 * intervals until it is stopped. Help requests step through stages: the first gives a hint, and
 * each later one opens the article browser on a fixed page. Delays use Task.Delay, and flags are
 * shared between these async flows.
 */
using Crazy2026.Domain.Enums;
using Crazy2026.Infrastructure.Resources;
using Godot;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Crazy2026.Application.Services;

public class RobotService
{
    /// <summary>
    /// One chat entry: its text and whether the player sent it.
    /// </summary>
    public struct ChatMessage
    {
        public string Text { get; set; }
        public bool IsPlayer { get; set; }
    }

    private const float ShortThinkingSeconds = 0.6f;

    private readonly List<ChatMessage> _chatHistory = [];
    private readonly Random _random = new();

    private RobotAssistantResource _dialogue;
    private bool _isThinking;
    private bool _sessionActive;
    private CancellationTokenSource _smallTalkCts;
    /// <summary>
    /// Counts RequestTask calls and is never reset, so from the second call on every request opens
    /// the cheat page.
    /// </summary>
    private int _helpStage = 0;

    public event Action<string, bool> MessageAppended;
    public event Action<bool> ThinkingStateChanged;

    public IReadOnlyList<ChatMessage> ChatHistory => _chatHistory;
    public bool IsThinking => _isThinking;

    /// <summary>
    /// Must run before RequestHowToPlay or RequestTask, which read _dialogue without a null check;
    /// small-talk scheduling does check it.
    /// </summary>
    public void Initialize(RobotAssistantResource dialogue)
    {
        _dialogue = dialogue;
    }

    public void StartSession()
    {
        // Repeated starts are ignored, and the greeting is added only to an empty history, so a
        // restart after StopSession does not repeat it.
        if (_sessionActive) return;

        _sessionActive = true;

        if (_chatHistory.Count == 0)
        {
            AddMessage("Salut, je suis là pour t'aider ! (soi-disant)", isPlayerMessage: false);
        }

        ScheduleNextSmallTalk();
    }

    public void StopSession()
    {
        _sessionActive = false;
        // Cancelling ends a pending small-talk delay; a line already being sent still appears, but
        // the loop then stops at its token check.
        _smallTalkCts?.Cancel();
        _smallTalkCts = null;
    }

    public void RequestHowToPlay()
    {
        AddMessage("Quelles sont les règles du jeu ?", isPlayerMessage: true);
        // The reply task is not awaited, so this returns at once and the answer arrives after the
        // thinking delay.
        SendRobotReplyAsync(_dialogue.HowToPlayText);
    }

    public async void RequestTask()
    {
        // The stage rises before any await, so two quick calls take stages 1 and 2 and their
        // scripts run at the same time.
        _helpStage++;

        // First time: non-spoiling server investigation message.
        if (_helpStage == 1)
        {
            SetThinking(true);
            AddMessage("T'as deux minutes pour m'aider ?", isPlayerMessage: true);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            AddMessage("Bien sûr. Donne-moi une petite seconde...", isPlayerMessage: false);
            await Task.Delay(TimeSpan.FromSeconds(_dialogue.TaskThinkingSeconds));
            AddMessage("Je n'ai pas réussi à joindre le serveur.\nEn revanche, un index des pages semble disponible sur celui-ci.", isPlayerMessage: false);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            AddMessage("N'hésite pas à me redemander de l'aide, je devrais pouvoir le récupérer.", isPlayerMessage: false);
            SetThinking(false);
        }
        // Second time: the robot has "retrieved" the index and grants access.
        else if (_helpStage == 2)
        {
            SetThinking(true);
            AddMessage("Alors, t'as réussi à le récupérer ?", isPlayerMessage: true);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            AddMessage("Je vérifie...", isPlayerMessage: false);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            AddMessage("C'est bon, j'ai récupéré l'index. Je te l'envoie tout de suite.", isPlayerMessage: false);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            SetThinking(false);
            OpenCheat();
        }
        // Subsequent times: the robot cheats.
        else
        {
            SetThinking(true);
            AddMessage("Tu peux encore m'aider ?", isPlayerMessage: true);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            AddMessage("Bien sûr, voilà.", isPlayerMessage: false);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            AddMessage("Cette fois, essaie de ne pas le perdre à nouveau.", isPlayerMessage: false);
            await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
            SetThinking(false);
            OpenCheat();
        }
    }

    private void OpenCheat()
    {
        // Opening an already open browser only focuses it; navigation then goes to the "cheat"
        // page. Nothing happens if the browser is not registered.
        var browser = GameServices.Instance.SoftwareRegistry.GetById(SoftwareId.ArticleBrowser);
        if (browser != null)
        {
            GameServices.Instance.Desktop.OpenWindow(browser);
            GameServices.Instance.Articles.NavigateTo("cheat");
        }
    }

    private void ScheduleNextSmallTalk()
    {
        // No loop starts without an active session, while a reply is in progress, without a
        // dialogue, or with no lines to say.
        if (!_sessionActive || _isThinking || _dialogue == null || _dialogue.SmallTalkLines.Length == 0)
        {
            return;
        }

        // Cancelling the previous source keeps at most one small-talk loop waiting at a time.
        _smallTalkCts?.Cancel();
        _smallTalkCts = new CancellationTokenSource();
        RunSmallTalkLoopAsync(_smallTalkCts.Token);
    }

    private async Task RunSmallTalkLoopAsync(CancellationToken token)
    {
        // Picks a delay in [min, max): with min 20, max 60 and a random 0.25, the delay is 0.25 *
        // 40 + 20 = 30 seconds.
        double delay = (_random.NextDouble() * (_dialogue.SmallTalkMaxIntervalSeconds - _dialogue.SmallTalkMinIntervalSeconds))
                       + _dialogue.SmallTalkMinIntervalSeconds;

        try
        {
            await Task.Delay(TimeSpan.FromSeconds(delay), token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        if (token.IsCancellationRequested) return;
        // A line due while the robot is replying waits for another interval instead.
        if (_isThinking)
        {
            // The retry draws a new random interval and keeps the same token, so StopSession still
            // ends it.
            await RunSmallTalkLoopAsync(token);
            return;
        }

        // The upper bound of Next is exclusive, so the index always falls inside the array.
        int index = _random.Next(0, _dialogue.SmallTalkLines.Length);
        await SendRobotReplyAsync(_dialogue.SmallTalkLines[index].Text);

        if (token.IsCancellationRequested) return;
        // Rescheduling cancels this loop's own, already finished source and starts a fresh loop
        // with a new one.
        ScheduleNextSmallTalk();
    }

    private async Task SendRobotReplyAsync(string text)
    {
        // The thinking flag stays on through the delay, which also holds back any small-talk line
        // that comes due meanwhile.
        SetThinking(true);
        await Task.Delay(TimeSpan.FromSeconds(ShortThinkingSeconds));
        AddMessage(text, isPlayerMessage: false);
        SetThinking(false);
    }

    public void AddMessage(string text, bool isPlayerMessage)
    {
        _chatHistory.Add(new ChatMessage { Text = text, IsPlayer = isPlayerMessage });
        MessageAppended?.Invoke(text, isPlayerMessage);

        // Show notification if the Robot Assistant window is not currently open
        if (!GameServices.Instance.Desktop.IsWindowOpen(SoftwareId.RobotAssistant))
        {
            GameServices.Instance.Notifications.ShowNotification("L'Assistant IA a généré une nouvelle réponse.");
        }
    }

    public void SetThinking(bool thinking)
    {
        // Listeners hear only real changes, so the nested SetThinking calls inside the help
        // scripts raise nothing extra.
        if (_isThinking == thinking) return;
        _isThinking = thinking;
        ThinkingStateChanged?.Invoke(_isThinking);
    }
}
