// Stand-in of the game's window: the console. The screen is every visible node that shows something,
// one a line, indented by depth; each node that input can act on carries a number for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Godot
{
    public static class Terminal
    {
        private const double FrameSeconds = 1.0 / 60;
        private const string Usage = "press N | click N META | type N TEXT | ok N | cancel N | drag N DX DY | wait SECONDS | quit";

        private static readonly List<Node> Numbered = [];

        /// <summary>Prints the screen, then for each input line acts, runs a frame and prints it again.</summary>
        public static void Run(SceneTree tree, TextReader input, TextWriter output)
        {
            Wait(tree, 0.5);
            output.WriteLine(Render(tree));
            for (string line; (line = input.ReadLine()) != null && line.Trim() != "quit";)
            {
                if (!Execute(tree, line)) output.WriteLine(Usage);
                output.WriteLine(Render(tree));
            }
        }

        /// <summary>One input line, numbers as the last rendered screen gave them; false if it means nothing.</summary>
        public static bool Execute(SceneTree tree, string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "wait" && double.TryParse(words[1], CultureInfo.InvariantCulture, out double seconds))
            {
                Wait(tree, seconds);
                return true;
            }

            if (words.Length < 2 || !int.TryParse(words[1], out int number) || number < 1 || number > Numbered.Count) return false;
            string rest = words.Length > 2 ? words[2] : "";
            string[] delta = rest.Split(' ');
            switch (words[0], Numbered[number - 1])
            {
                case ("press", BaseButton button):
                    Press(button);
                    break;
                case ("click", RichTextLabel label):
                    Click(label, rest);
                    break;
                case ("type", LineEdit edit):
                    Type(edit, rest);
                    break;
                case ("ok", AcceptDialog dialog):
                    Ok(dialog);
                    break;
                case ("cancel", AcceptDialog dialog):
                    Cancel(dialog);
                    break;
                case ("drag", Control control) when delta.Length == 2:
                    Drag(control, new Vector2(float.Parse(delta[0], CultureInfo.InvariantCulture), float.Parse(delta[1], CultureInfo.InvariantCulture)));
                    break;
                default:
                    return false;
            }

            tree.Frame(FrameSeconds);
            return true;
        }

        /// <summary>Frames in real time, so the game's Task.Delay and its timers move together.</summary>
        public static void Wait(SceneTree tree, double seconds)
        {
            var last = DateTime.UtcNow;
            var end = last.AddSeconds(seconds);
            do
            {
                Thread.Sleep(15);
                var now = DateTime.UtcNow;
                tree.Frame((now - last).TotalSeconds);
                last = now;
            } while (DateTime.UtcNow < end);
        }

        public static void Press(BaseButton button)
        {
            // Only the Pressed signal is raised here. Unlike a click in Godot, it emits neither
            // button_down nor button_up, and a toggle button's pressed state does not change.
            if (!button.Disabled) button.EmitSignal("Pressed");
        }

        public static void Click(RichTextLabel label, string meta) => label.EmitSignal("MetaClicked", meta);

        /// <summary>Sets the text, cut at MaxLength, then submits it as Enter does.</summary>
        public static void Type(LineEdit edit, string text)
        {
            edit.Text = edit.MaxLength > 0 && text.Length > edit.MaxLength ? text[..edit.MaxLength] : text;
            edit.EmitSignal("TextSubmitted", edit.Text);
        }

        public static void Ok(AcceptDialog dialog)
        {
            if (dialog.DialogHideOnOk) dialog.Visible = false;
            dialog.EmitSignal("Confirmed");
        }

        public static void Cancel(AcceptDialog dialog)
        {
            dialog.Visible = false;
            dialog.EmitSignal("Canceled");
        }

        /// <summary>Left button pressed on the control, the mouse moved by delta, then released.</summary>
        public static void Drag(Control control, Vector2 delta)
        {
            var window = control.GetTree().Root;
            window.MousePosition = control.GlobalPosition;
            // The mouse events are sent with no position or relative movement set, and the pointer
            // moves only through the root window's MousePosition. Godot's own mouse events carry
            // their position, and its motion events carry their relative movement.
            control.EmitSignal("GuiInput", new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true });
            window.MousePosition += delta;
            control.EmitSignal("GuiInput", new InputEventMouseMotion());
            control.EmitSignal("GuiInput", new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = false });
        }

        public static string Render(SceneTree tree)
        {
            Numbered.Clear();
            var screen = new StringBuilder();
            Render(tree.Root, 0, screen);
            return screen.ToString();
        }

        private static void Render(Node node, int depth, StringBuilder screen)
        {
            if (node is CanvasItem { Visible: false } or Window { Visible: false }) return;
            var position = node is Control control ? control.Position : new Vector2(0, 0);
            string shown = Shows(node) ?? (position.X != 0 || position.Y != 0 ? "" : null);
            if (shown is not null)
            {
                string indent = new(' ', 2 * depth);
                if (node is BaseButton or LineEdit or AcceptDialog || (node is RichTextLabel label && label.Text.Contains("[url=")))
                {
                    Numbered.Add(node);
                    indent += $"[{Numbered.Count}] ";
                }

                screen.Append(indent).Append(shown.Replace("\n", "\n" + new string(' ', indent.Length)));
                if (position.X != 0 || position.Y != 0) screen.Append(" @").Append(position);
                screen.Append('\n');
            }

            foreach (var child in node.Children) Render(child, depth + 1, screen);
        }

        private static string Shows(Node node) => node switch
        {
            Label { Text.Length: > 0 } label => label.Text,
            RichTextLabel { Text.Length: > 0 } label => label.Text,
            Button button => $"<{button.Text}>" + (button.Disabled ? " (disabled)" : ""),
            TextureButton button => $"<{button.TextureNormal?.ResourcePath}>",
            TextureRect { Texture: not null } rect => "image " + rect.Texture.ResourcePath,
            LineEdit edit => edit.Text.Length > 0 ? $"[{edit.Text}]" : $"[({edit.PlaceholderText})]",
            AcceptDialog dialog => $"== {dialog.Title} ==",
            _ => null,
        };
    }
}
