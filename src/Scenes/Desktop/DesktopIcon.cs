/*
 * Shows one desktop shortcut for a software resource. Setup fills the button icon and title, and a
 * press prints the name and asks the desktop service to open that resource's window. Setup must
 * run before any press.
 */
using Crazy2026.Infrastructure.Resources;
using Godot;

namespace Crazy2026.Scenes.Desktop
{
    public partial class DesktopIcon : Control
    {
        [Export] private TextureButton _button;
        [Export] private RichTextLabel _titleLabel;
        private SoftwareResource _resource;

        public void Setup(SoftwareResource resource)
        {
            _resource = resource;
            _button.TextureNormal = _resource.Icon;
            _titleLabel.Text = _resource.DisplayName;
        }

        public override void _Ready()
        {
            _button.Pressed += OnPressed;
        }

        private void OnPressed()
        {
            GD.Print(_resource.DisplayName);

            GameServices.Instance.Desktop.OpenWindow(_resource);
        }
    }
}
