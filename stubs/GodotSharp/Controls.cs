// Stand-in of GodotSharp's CanvasItem, Control and the widgets the game uses: stored values and
// events, no drawing and no layout.
using System;
using System.Collections.Generic;

namespace Godot
{
    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = new(1, 1, 1);

        public Rect2 GetViewportRect() => new(new Vector2(0, 0), GetTree().Root.SizeAsVector());

        public Vector2 GetGlobalMousePosition() => GetTree().Root.MousePosition;
    }

    public class Node2D : CanvasItem;

    public class Control : CanvasItem
    {
        public delegate void GuiInputEventHandler(InputEvent @event);

        public enum SizeFlags { ExpandFill = 3 }

        public enum TextDirection { Auto }

        public event GuiInputEventHandler GuiInput;

        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public Vector2 CustomMinimumSize { get; set; }
        public SizeFlags SizeFlagsVertical { get; set; }
        public Theme Theme { get; set; }

        public Vector2 GlobalPosition
        {
            get => GetParent() is Control parent ? parent.GlobalPosition + Position : Position;
            set => Position = GetParent() is Control parent ? value - parent.GlobalPosition : value;
        }

        /// <summary>
        /// Does nothing in this stub, while Godot gives the control keyboard focus.
        /// </summary>
        public void GrabFocus()
        {
        }

        /// <summary>
        /// This override and the next one are ignored in this stub, while Godot applies the font or
        /// size to the control's drawing.
        /// </summary>
        public void AddThemeFontOverride(StringName name, Font font)
        {
        }

        public void AddThemeFontSizeOverride(StringName name, int fontSize)
        {
        }
    }

    public class MarginContainer : Control;

    public class VBoxContainer : Control;

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    /// <summary>Keeps its content as BBCode: the text set, and what the Push/Add calls appended.</summary>
    public class RichTextLabel : Control
    {
        public delegate void MetaClickedEventHandler(Variant meta);

        [NonSerialized] private readonly Stack<string> _openTags = new();
        private string _content = "";

        public event MetaClickedEventHandler MetaClicked;

        public string Text
        {
            get => _content;
            set
            {
                _content = value ?? "";
                _openTags.Clear();
            }
        }

        public void Clear() => Text = "";

        public void AddText(string text) => _content += text;

        public void AppendText(string bbcode) => _content += bbcode;

        public void PushMeta(Variant data) => Push($"url={data.AsString()}", "url");

        public void PushColor(Color color) => Push($"color={color.ToHtml()}", "color");

        /// <summary>
        /// Every argument is ignored here: the paragraph is only written as a bare [p] tag, while
        /// Godot applies the alignment, direction, language and justification.
        /// </summary>
        public void PushParagraph(HorizontalAlignment alignment, TextDirection baseDirection, string language,
            TextServer.StructuredTextParser stParser, TextServer.JustificationFlag justificationFlags) => Push("p", "p");

        public void Pop()
        {
            if (_openTags.Count > 0) _content += $"[/{_openTags.Pop()}]";
        }

        private void Push(string open, string close)
        {
            _content += $"[{open}]";
            _openTags.Push(close);
        }
    }

    public class BaseButton : Control
    {
        public event Action Pressed;

        public bool Disabled { get; set; }
    }

    public class Button : BaseButton
    {
        public string Text { get; set; } = "";
    }

    public class TextureButton : BaseButton
    {
        public Texture2D TextureNormal { get; set; }
    }

    public class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public class LineEdit : Control
    {
        public delegate void TextSubmittedEventHandler(string newText);

        public event TextSubmittedEventHandler TextSubmitted;

        public string Text { get; set; } = "";
        public int MaxLength { get; set; }
        public string PlaceholderText { get; set; } = "";
        public HorizontalAlignment Alignment { get; set; }
    }

    public class Range : Control
    {
        public event Action Changed;

        public double MaxValue { get; set; } = 100;
    }

    public class VScrollBar : Range;

    public class ScrollContainer : Control
    {
        [NonSerialized] private readonly VScrollBar _vScrollBar = new();

        public int ScrollVertical { get; set; }

        public VScrollBar GetVScrollBar() => _vScrollBar;
    }

    public class Viewport : Node;

    public class Window : Viewport
    {
        public string Title { get; set; } = "";
        public bool Visible { get; set; } = true;
        public Vector2I Size { get; set; } = new(100, 100);
        public Vector2I MinSize { get; set; }
        public bool Borderless { get; set; }
        public Theme Theme { get; set; }

        /// <summary>Where the stand-in's mouse is; the terminal's drag moves it.</summary>
        internal Vector2 MousePosition { get; set; }

        /// <summary>
        /// Only makes the window visible; unlike Godot, it neither centers the window nor applies
        /// minsize.
        /// </summary>
        public void PopupCentered(Vector2I? minsize = null) => Visible = true;

        internal Vector2 SizeAsVector() => new(Size.X, Size.Y);
    }

    public class AcceptDialog : Window
    {
        public event Action Confirmed;
        public event Action Canceled;

        public AcceptDialog() => Visible = false;

        public bool DialogHideOnOk { get; set; } = true;
    }
}
