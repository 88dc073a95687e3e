/*
 * Renders a mystery's report template as text with clickable fill-in blanks, and edits each blank
 * through a popup that submits the answer to the mystery service. Blank lengths are cached per
 * mystery when it changes, and every answer update rebuilds the whole report. Red marking of wrong
 * blanks appears only after a failed submit and is cleared by the next answer change.
 */
using System.Collections.Generic;
using Crazy2026.Application.Services;
using Crazy2026.Domain.Desktop;
using Crazy2026.Domain.Mystery;
using Crazy2026.Infrastructure.Resources;
using Godot;

namespace Crazy2026.Application.Software.Report;


public partial class ReportView : Control, ISoftwareView
{
	/// <summary>
	/// Maps a blank id to its expected answer length, used both for underscore padding and as the
	/// editor's max length.
	/// </summary>
	private readonly Dictionary<string, int> _blankLengthsById = new();
	private readonly Dictionary<string, string> _blankAnswersById = new();
	[Export] private RichTextLabel _reportText;
	[Export] private Button _submitButton;

	public Control Root => this;
	private MysteryService _mysteryService;
	private bool _showValidation;
	private static readonly Color DefaultBlankColor = new Color(0.65f, 0.65f, 0.65f, 1);
	private static readonly Color IncorrectBlankColor = new Color(0.85f, 0.25f, 0.25f, 1);

	public void OnWindowOpened()
	{
		_mysteryService = GameServices.Instance.Mysteries;

		_mysteryService.MysteryChanged += OnMysteryChanged;
		_mysteryService.BlankUpdated += OnBlankUpdated;
		_mysteryService.MysteryCompleted += OnMysteryCompleted;

		// Builds the report right away from the mystery already current, rather than waiting for
		// the next change event.
		OnMysteryChanged(_mysteryService.CurrentMystery);
	}

	public void OnWindowClosed()
	{
		_mysteryService.MysteryChanged -= OnMysteryChanged;
		_mysteryService.BlankUpdated -= OnBlankUpdated;
		_mysteryService.MysteryCompleted -= OnMysteryCompleted;
	}

	public override void _Ready()
	{
		_reportText.MetaClicked += OnMetaClicked;
		_submitButton.Pressed += OnSubmitPressed;
	}

	private void OnMysteryChanged(MysteryResource mystery)
	{
		_blankLengthsById.Clear();
		_blankAnswersById.Clear();
		_showValidation = false;

		foreach (var blank in mystery.BlankAnswers)
		{
			_blankLengthsById[blank.Id] = blank.Answer.Length;
			_blankAnswersById[blank.Id] = blank.Answer;
		}

		BuildReport();
	}

	private void OnBlankUpdated(string blankId, string value)
	{
		_showValidation = false;
		BuildReport();
	}

	private void OnMysteryCompleted()
	{
		_showValidation = false;
	}

	private void OnSubmitPressed()
	{
		// A successful submit returns without redrawing; only a failed one turns on validation
		// colouring and rebuilds.
		if (_mysteryService.TrySubmitReport())
			return;

		_showValidation = true;
		BuildReport();
	}

	private void BuildReport()
	{
		_reportText.Clear();

		var template = _mysteryService.CurrentMystery.ReportTemplate;
		foreach (var segment in ReportTemplateParser.Parse(template))
		{
			if (segment.IsBlank)
				AppendBlank(segment.BlankId);
			else
				AppendText(segment.Text);
		}
	}

	private void AppendText(string text)
	{
		_reportText.AddText(text);
	}

	private void AppendBlank(string blankId)
	{
		// Unknown blank ids fall back to a width of ten characters.
		var length = _blankLengthsById.GetValueOrDefault(blankId, 10);
		var currentValue = _mysteryService.GetAnswer(blankId);
		string displayText;

		if (string.IsNullOrEmpty(currentValue))
		{
			displayText = new string('_', length);
		}
		else
		{
			// Example: an answer length of 6 with "abc" typed gives "abc___"; values as long or
			// longer are shown as typed.
			var padding = length - currentValue.Length;
			displayText = padding > 0
				? currentValue + new string('_', padding)
				: currentValue;
		}

		// The blank id is the meta payload that OnMetaClicked receives back to open the right
		// editor; the two Pops close colour, then meta.
		_reportText.PushMeta(blankId);
		_reportText.PushColor(IsBlankMarkedIncorrect(blankId, currentValue) ? IncorrectBlankColor : DefaultBlankColor);
		_reportText.AddText(displayText);
		_reportText.Pop();
		_reportText.Pop();
	}

	private bool IsBlankMarkedIncorrect(string blankId, string currentValue)
	{
		if (!_showValidation) return false;
		return !_mysteryService.IsAnswerCorrect(blankId);
	}

	private void OnMetaClicked(Variant meta)
	{
		var blankId = meta.AsString();
		OpenBlankEditor(blankId);
	}

	private void OpenBlankEditor(string blankId)
	{
		var length = _blankLengthsById.GetValueOrDefault(blankId, 10);
		
		var theme = GD.Load<Theme>("res://Themes/theme_button.tres");
		
		var fontMain = GD.Load<FontFile>("res://Assets/Fonts/MS-DOT.ttf");

		var popup = new AcceptDialog
		{
			Title = "SAISIE DE DONNÉES",
			DialogHideOnOk = true,
			Theme = theme,
			MinSize = new Vector2I(600, 250),
			Borderless = true
		};

		// MaxLength ties the input to the expected answer length, so typed values never exceed the
		// blank width.
		var input = new LineEdit
		{
			MaxLength = length,
			Text = _mysteryService.GetAnswer(blankId),
			PlaceholderText = "...",
			Alignment = HorizontalAlignment.Center,
			CustomMinimumSize = new Vector2(400, 50),
			SizeFlagsVertical = SizeFlags.ExpandFill
		};
		
		input.AddThemeFontOverride("font", fontMain);
		input.AddThemeFontSizeOverride("font_size", 32);
		
		popup.AddChild(input);

		// Confirm hands the text to the service and frees the dialog; cancel frees it too, so no
		// popup outlives its use.
		popup.Confirmed += () =>
		{
			_mysteryService.SubmitAnswer(blankId, input.Text);
			popup.QueueFree();
		};
		popup.Canceled += popup.QueueFree;

		// Added to the scene root rather than this view, then centered with the input focused for
		// typing.
		GetTree().Root.AddChild(popup);
		popup.PopupCentered();
		input.GrabFocus();
	}
}
