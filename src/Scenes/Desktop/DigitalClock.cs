/*
 * Shows the local time as HH:MM using BBCode. Each timer tick flips the colon between opaque and
 * fully transparent white, so it blinks while still taking up its space.
 */
using Godot;
using System;

namespace Crazy2026.Scenes.Desktop;

public partial class DigitalClock : RichTextLabel
{
    [Export] private Timer? _clockTimer;
    private bool _showColon = true;
    public override void _Ready()
    {
        _clockTimer!.Timeout += OnClockTimerTimeout;
        // Initialize clock immediately
        UpdateClockDisplay();
    }

    private void OnClockTimerTimeout()
    {
        _showColon = !_showColon; // Toggle for blinking effect
        UpdateClockDisplay();
    }

    private void UpdateClockDisplay()
    {
        var now = DateTime.Now;
        var hours = now.Hour.ToString("00");
        var minutes = now.Minute.ToString("00");

        var colonPart = _showColon
            ? "[color=#FFFFFF]:[/color]"
            : "[color=#FFFFFF00]:[/color]"; // Transparent when hidden

        // For 9:05 with the colon hidden, this produces 09, then a transparent colon, then 05.
        Text = $"{hours}{colonPart}{minutes}";
    }
}
