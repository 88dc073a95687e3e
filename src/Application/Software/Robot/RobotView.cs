/*
 * Shows a chat log for the robot service. On opening, it subscribes to the service's message and
 * thinking events, rebuilds the log from the stored chat history and matches the current thinking
 * state. Each message becomes a copy of either the send or the receive bubble template. Both
 * request buttons stay disabled while the robot is thinking.
 */
using Crazy2026.Application.Services;
using Crazy2026.Domain.Desktop;
using Godot;

namespace Crazy2026.Application.Software.Robot;

public partial class RobotView : Control, ISoftwareView
{
    public Control Root => this;

    [Export] private MarginContainer _receiveTemplate;
    [Export] private MarginContainer _sendTemplate;
    [Export] private Button _howToPlayButton;
    [Export] private Button _taskButton;
    [Export] private VBoxContainer _chatLog;
    [Export] private ScrollContainer _scrollContainer;
    [Export] private Control _thinkingIndicator;

    private RobotService Robot => GameServices.Instance.Robot;

    public override void _Ready()
    {
        _howToPlayButton.Pressed += OnHowToPlayPressed;
        _taskButton.Pressed += OnTaskButtonPressed;
        _thinkingIndicator.Visible = false;
        // Adding a bubble changes the scrollbar's range, so scrolling on that signal keeps the
        // newest message in view.
        _scrollContainer.GetVScrollBar().Changed += ScrollChatToBottom;
    }

    public void OnWindowOpened()
    {
        Robot.StartSession();
        Robot.MessageAppended += OnMessageAppended;
        Robot.ThinkingStateChanged += OnThinkingStateChanged;

        // Clearing before re-rendering the history keeps a reopened window from showing old
        // messages twice, because the log is rebuilt on every open.
        ClearChatLog();
        foreach (var msg in Robot.ChatHistory)
        {
            RenderMessage(msg.Text, msg.IsPlayer);
        }

        _thinkingIndicator.Visible = Robot.IsThinking;
        SetInteractionsEnabled(!Robot.IsThinking);
    }

    public void OnWindowClosed()
    {
        // Handlers are added on every open, so removing them here stops a later open from
        // rendering each new message twice.
        Robot.MessageAppended -= OnMessageAppended;
        Robot.ThinkingStateChanged -= OnThinkingStateChanged;
    }

    private void OnMessageAppended(string text, bool isPlayer)
    {
        RenderMessage(text, isPlayer);
    }

    private void OnThinkingStateChanged(bool isThinking)
    {
        _thinkingIndicator.Visible = isThinking;
        SetInteractionsEnabled(!isThinking);
    }

    private void OnHowToPlayPressed()
    {
        Robot.RequestHowToPlay();
    }

    private void OnTaskButtonPressed()
    {
        Robot.RequestTask();
    }

    private void SetInteractionsEnabled(bool enabled)
    {
        _howToPlayButton.Disabled = !enabled;
        _taskButton.Disabled = !enabled;
    }

    private void ClearChatLog()
    {
        foreach (var child in _chatLog.GetChildren())
            child.QueueFree();
    }

    private void RenderMessage(string text, bool isPlayerMessage)
    {
        var template = isPlayerMessage ? _sendTemplate : _receiveTemplate;
        // Each message gets its own copy of the template, and the label is found by a path
        // relative to that copy.
        var bubble = template.Duplicate();
        bubble.GetNode<RichTextLabel>("MarginContainer/Label").Text = text;
        _chatLog.AddChild(bubble);
    }

    private void ScrollChatToBottom()
    {
        _scrollContainer.ScrollVertical = (int)_scrollContainer.GetVScrollBar().MaxValue;
    }

}
