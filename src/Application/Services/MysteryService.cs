/*
 * Runs a chain of fill-in-the-blank mysteries taken from the mystery registry, each linked to the
 * next through NextMysteryId. Loading a mystery resets completion and seeds an empty answer for
 * every blank. Submitted answers are trimmed and kept only for blanks of the current mystery.
 * Submitting a report checks every blank, ignoring case, surrounding spaces and accents, then
 * marks completion and either ends the case or notifies the player and loads the next mystery.
 */
using Crazy2026.Infrastructure.Resources;
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crazy2026.Application.Services;

public class MysteryService
{
    /// <summary>
    /// Its keys are exactly the blank ids of the current mystery, and SubmitAnswer uses this to
    /// reject unknown blanks.
    /// </summary>
    private readonly Dictionary<string, string> _userAnswers = new();

    public MysteryResource CurrentMystery { get; private set; }
    public bool IsCompleted { get; private set; }
    public bool HasNextMystery => CurrentMystery != null && !string.IsNullOrEmpty(CurrentMystery.NextMysteryId);

    public event Action<MysteryResource> MysteryChanged;
    public event Action<string, string> BlankUpdated;
    public event Action MysteryCompleted;
    public event Action CaseEnded;

    public bool LoadMystery(string mysteryId)
    {
        var myst = GameServices.Instance.MysteryRegistry.GetById(mysteryId);
        // On a failed lookup the current mystery, its answers and its completion flag stay as they
        // were.
        if (myst == null)
        {
            GD.PrintErr($"[MysteryService] Mystery with ID '{mysteryId}' not found.");
            return false;
        }

        CurrentMystery = myst;
        IsCompleted = false;
        _userAnswers.Clear();

        // Blanks that share an id end up as a single entry.
        foreach (var sol in myst.BlankAnswers)
        {
            _userAnswers[sol.Id] = string.Empty;
        }

        MysteryChanged?.Invoke(CurrentMystery);
        return true;
    }

    public bool AdvanceToNextMystery()
    {
        if (!HasNextMystery)
        {
            GD.PrintErr("[MysteryService] No next mystery to advance to.");
            return false;
        }

        return LoadMystery(CurrentMystery.NextMysteryId);
    }

    public void ResetCurrentMystery()
    {
        if (CurrentMystery == null) return;
        // Reloading by its own id empties every answer, clears completion and raises
        // MysteryChanged again.
        LoadMystery(CurrentMystery.Id);
    }

    /// <summary>
    /// An unknown blank reads as an empty answer instead of throwing.
    /// </summary>
    public string GetAnswer(string blankId) => _userAnswers.GetValueOrDefault(blankId, string.Empty);

    public void SubmitAnswer(string blankId, string answerText)
    {
        bool blankExists = CurrentMystery != null && _userAnswers.ContainsKey(blankId);
        if (!blankExists) return;

        // A null answer is stored as an empty string, so answers are never null.
        _userAnswers[blankId] = answerText?.Trim() ?? string.Empty;
        BlankUpdated?.Invoke(blankId, _userAnswers[blankId]);
    }

    public bool TrySubmitReport()
    {
        // After the final mystery is solved, IsCompleted stays true and later submissions return
        // false; for chained mysteries, LoadMystery clears the flag again.
        if (CurrentMystery == null || IsCompleted) return false;

        if (!VerifyAllAnswers())
        {
            GameServices.Instance.Notifications.ShowNotification("Rapport incorrect, vérifiez vos réponses et réessayez!", 2f);
            return false;
        }

        IsCompleted = true;
        MysteryCompleted?.Invoke();

        // The last mystery in the chain raises CaseEnded and shows no notification.
        if (!HasNextMystery)
        {
            CaseEnded?.Invoke();
            return true;
        }

        // The 8-second message changes when the mystery about to load is the final one.
        GameServices.Instance.Notifications.ShowNotification(
            IsNextMysteryTheLastOne()
                ? "Vous y êtes presque, clôturez l'affaire avec ce rapport final."
                : "Rapport envoyé avec succès. Préparez le prochain rapport.",
            8f);

        // Loading the next mystery resets answers and completion for it and raises MysteryChanged.
        AdvanceToNextMystery();

        return true;
    }

    /// <summary>
    /// Returns true only when the next mystery exists in the registry and has no successor itself;
    /// a next id missing from the registry gives false.
    /// </summary>
    private bool IsNextMysteryTheLastOne()
    {
        if (!HasNextMystery) return false;
        var nextMysteryResource = GameServices.Instance.MysteryRegistry.GetById(CurrentMystery.NextMysteryId);
        return nextMysteryResource != null && string.IsNullOrEmpty(nextMysteryResource.NextMysteryId);
    }

    /// <summary>
    /// Null becomes empty; the text is trimmed and passed through RemoveAccents, and callers then
    /// compare it ordinally ignoring case.
    /// </summary>
    private static string NormalizeForComparison(string text) => (text ?? string.Empty).Trim().RemoveAccents();

    public bool IsAnswerCorrect(string blankId)
    {
        var solution = CurrentMystery?.BlankAnswers.FirstOrDefault(s => s.Id == blankId);
        if (solution == null) return false;

        var current = NormalizeForComparison(GetAnswer(blankId));
        var correct = NormalizeForComparison(solution.Answer);
        return string.Equals(current, correct, StringComparison.OrdinalIgnoreCase);
    }

    public bool VerifyAllAnswers()
    {
        if (CurrentMystery == null) return false;

        // All over an empty BlankAnswers list is true, so a mystery with no blanks passes at once.
        return CurrentMystery.BlankAnswers.All(solution =>
        {
            var current = NormalizeForComparison(_userAnswers.GetValueOrDefault(solution.Id, string.Empty));
            var correct = NormalizeForComparison(solution.Answer);
            return string.Equals(current, correct, StringComparison.OrdinalIgnoreCase);
        });
    }
}
