/*
 * Runs a scripted tutorial as a fading rich-text caption with a voiced line for each step. _Ready
 * builds the fixed step list, hides the label, subscribes to desktop, article and mystery events,
 * then shows the first step. Steps with no objective advance after six seconds. Other steps wait
 * for an event, and each handler checks the current step's objective and target before calling
 * AdvanceNextStep. After the last step the caption fades out and the robot session starts.
 */
using Crazy2026.Domain.Tutorial;
using Crazy2026.Infrastructure.Resources;
using Godot;
using System;
using System.Collections.Generic;

namespace Crazy2026.Scenes
{
    public partial class TutorialNode : RichTextLabel
    {
        private readonly List<TutorialStep> _steps = new List<TutorialStep>();
        /// <summary>
        /// -1 means no step has been shown yet. AdvanceNextStep increments before reading, so its
        /// first call shows index 0, and the handlers ignore events while the index is -1 or past
        /// the end.
        /// </summary>
        private int _currentStepIndex = -1;
        /// <summary>
        /// Seconds for each half of a step change, so a full swap takes 0.5 seconds: 0.25 out and
        /// 0.25 in.
        /// </summary>
        private const float FadeDuration = 0.25f;
        private SceneTreeTimer _activeTimer;
        /// <summary>
        /// Only one fade runs at a time, because FadeToStep and FadeOutAndHide kill this tween
        /// before creating the next one.
        /// </summary>
        private Tween _activeTween;
        private AudioStreamPlayer _dialogPlayer;

        public override void _Ready()
        {
            BuildTutorialSequence();

            // Starts fully transparent so the first step fades in instead of appearing at once.
            Modulate = new Color(1, 1, 1, 0);

            // Created here so PlayDialogAudio always has a player to stop and reuse, routed to the
            // Voice bus.
            _dialogPlayer = new AudioStreamPlayer { Bus = "Voice" };
            AddChild(_dialogPlayer);

            // These four subscriptions are removed in Dispose.
            GameServices.Instance.Desktop.WindowOpened += OnWindowOpened;
            GameServices.Instance.Articles.ArticleChanged += OnArticleChanged;
            GameServices.Instance.Mysteries.BlankUpdated += OnBlankUpdated;
            GameServices.Instance.Mysteries.MysteryCompleted += OnMysteryCompleted;

            AdvanceNextStep();
        }

        private void BuildTutorialSequence()
        {
            _steps.Add(new TutorialStep
            {
                Text = "Installez-vous, Inspecteur. On vient de vous configurer cet accès au terminal.",
                Objective = TutorialObjective.None,
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_01.mp3"
            });

            _steps.Add(new TutorialStep
            {
                Text = "Le dossier sur la disparition d'Élise Vantier est lourd. Il va falloir être méthodique.",
                Objective = TutorialObjective.None,
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_02.mp3"
            });

            _steps.Add(new TutorialStep
            {
                Text = "L'intégralité des archives locales a été centralisée sur votre poste. Commençons par le début.",
                Objective = TutorialObjective.None,
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_03.mp3"
            });

            // OnWindowOpened matches this TargetId as a substring of the opened view's type name.
            _steps.Add(new TutorialStep
            {
                Text = "Ouvrez l'application [b]Article Browser[/b] sur votre bureau pour charger les premières pièces du dossier.",
                Objective = TutorialObjective.OpenSoftware,
                TargetId = "Browser",
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_04.mp3"
            });

            // Matched exactly against the Id of the article being shown.
            _steps.Add(new TutorialStep
            {
                Text = "Bien. Lisez attentivement cette note de bienvenue. Les termes en bleu sont des liens : cliquez sur [color=#0058A3]Forêt de Valmorne[/color].",
                Objective = TutorialObjective.ReadArticle,
                TargetId = "foret_valmorne", 
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_05.mp3"
            });

            _steps.Add(new TutorialStep
            {
                Text = "Chaque fait avéré devra être consigné. Ouvrez l'application [b]Report Desk[/b] pour afficher le rapport de police.",
                Objective = TutorialObjective.OpenSoftware,
                TargetId = "Report",
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_06.mp3"
            });

            // Advances on any non-empty value entered into the blank whose id is "name".
            _steps.Add(new TutorialStep
            {
                Text = "Cliquez sur le premier emplacement vide dans le texte du rapport, puis saisissez le nom complet de la victime : [b]Élise Vantier[/b].",
                Objective = TutorialObjective.FillBlank,
                TargetId = "name",
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_07.mp3"
            });

            // Has no TargetId, because any MysteryCompleted event ends it.
            _steps.Add(new TutorialStep
            {
                Text = "La saisie est correcte. Vous avez compris le principe : croisez les témoignages, complétez le document et cliquez sur [b]ENVOYER[/b] quand vos conclusions tiendront la route.",
                Objective = TutorialObjective.SubmitReport,
                AudioPath = "res://Assets/Audio/SFX/Dialogs/step_08.mp3"
            });
        }

        private void AdvanceNextStep()
        {
            // With eight steps, index 7 is the last one, and the next call makes it 8, which
            // equals Count, so the tutorial ends.
            _currentStepIndex++;
            if (_currentStepIndex >= _steps.Count)
            {
                FadeOutAndHide();
                // The robot session starts right away, while the fade-out is still running.
                GameServices.Instance.Robot.StartSession();
                return;
            }

            var step = _steps[_currentStepIndex];
            FadeToStep(step);

            if (step.Objective == TutorialObjective.None)
            {
                // Each step without an objective gets its own one-shot six-second timer, so the
                // first three steps chain at six-second intervals.
                _activeTimer = GetTree().CreateTimer(6.0f);
                _activeTimer.Timeout += () =>
                {
                    // The timer is never cancelled. If an event has already moved past this step,
                    // the lambda sees that the captured step is no longer current and does
                    // nothing, so a stale timer cannot skip a step.
                    if (_currentStepIndex < _steps.Count && _steps[_currentStepIndex] == step)
                    {
                        AdvanceNextStep();
                    }
                };
            }
        }

        private void FadeToStep(TutorialStep step)
        {
            // This is needed because FadeOutAndHide may have hidden the label.
            Visible = true;

            _activeTween?.Kill();
            _activeTween = CreateTween();
            _activeTween.SetTrans(Tween.TransitionType.Sine).SetEase(Tween.EaseType.InOut);

            _activeTween.TweenProperty(this, "modulate:a", 0.0f, FadeDuration);
            // The text and audio change at the transparent midpoint between fade-out and fade-in,
            // so the old text is never replaced while it is visible.
            _activeTween.TweenCallback(Callable.From(() =>
            {
                Text = step.Text;
                PlayDialogAudio(step);
            }));
            _activeTween.TweenProperty(this, "modulate:a", 1.0f, FadeDuration);
        }

        private void PlayDialogAudio(TutorialStep step)
        {
            // Stops the previous line first so voice clips never overlap, even when the new step
            // has no audio.
            _dialogPlayer.Stop();
            if (string.IsNullOrEmpty(step.AudioPath))
            {
                return;
            }

            var stream = GD.Load<AudioStream>(step.AudioPath);
            // If the clip fails to load, the error is logged and the caption stays up without
            // sound.
            if (stream == null)
            {
                GD.PrintErr($"[TutorialNode] Could not load dialog audio at '{step.AudioPath}'.");
                return;
            }

            _dialogPlayer.Stream = stream;
            _dialogPlayer.Play();
        }

        private void FadeOutAndHide()
        {
            // Killing the pending tween also drops any text-swap callback that has not run yet.
            _activeTween?.Kill();
            _dialogPlayer.Stop();

            _activeTween = CreateTween();
            _activeTween.SetTrans(Tween.TransitionType.Sine).SetEase(Tween.EaseType.InOut);
            _activeTween.TweenProperty(this, "modulate:a", 0.0f, FadeDuration);
            // The label is hidden only after its alpha reaches zero.
            _activeTween.TweenCallback(Callable.From(() => Visible = false));
        }

        private void OnWindowOpened(Desktop.DesktopWindow window)
        {
            // The same bounds guard in every handler drops events that arrive before the first
            // step or after the last.
            if (_currentStepIndex < 0 || _currentStepIndex >= _steps.Count) return;
            var step = _steps[_currentStepIndex];
            // The match is on a substring of the view's runtime type name, so TargetId "Report"
            // matches any view type whose name contains Report.
            if (step.Objective == TutorialObjective.OpenSoftware && window.View.GetType().Name.Contains(step.TargetId))
            {
                AdvanceNextStep();
            }
        }

        private void OnArticleChanged(ArticleResource article)
        {
            if (_currentStepIndex < 0 || _currentStepIndex >= _steps.Count) return;
            var step = _steps[_currentStepIndex];
            if (step.Objective == TutorialObjective.ReadArticle && step.TargetId == article.Id)
            {
                AdvanceNextStep();
            }
        }

        private void OnBlankUpdated(string blankId, string value)
        {
            if (_currentStepIndex < 0 || _currentStepIndex >= _steps.Count) return;
            var step = _steps[_currentStepIndex];
            // The blank must match the target id and hold a non-empty value, so clearing the blank
            // does not advance.
            if (step.Objective == TutorialObjective.FillBlank && step.TargetId == blankId && !string.IsNullOrEmpty(value))
            {
                AdvanceNextStep();
            }
        }

        private void OnMysteryCompleted()
        {
            if (_currentStepIndex < 0 || _currentStepIndex >= _steps.Count) return;
            // Only the objective is checked here, since completion events carry no id.
            if (_steps[_currentStepIndex].Objective == TutorialObjective.SubmitReport)
            {
                AdvanceNextStep();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _activeTween?.Kill();
                // When GameServices.Instance is null at disposal, unsubscribing is skipped.
                if (GameServices.Instance != null)
                {
                    GameServices.Instance.Desktop.WindowOpened -= OnWindowOpened;
                    GameServices.Instance.Articles.ArticleChanged -= OnArticleChanged;
                    GameServices.Instance.Mysteries.BlankUpdated -= OnBlankUpdated;
                    GameServices.Instance.Mysteries.MysteryCompleted -= OnMysteryCompleted;
                }
            }
            base.Dispose(disposing);
        }
    }
}
