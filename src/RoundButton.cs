/*
 * Button subclass that points its default style key at its own type, so WPF looks up a RoundButton
 * style rather than reusing the Button look.
 */
using System.Windows;
using System.Windows.Controls;

namespace NekoChord
{
    class RoundButton : Button
    {

        static RoundButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RoundButton), new FrameworkPropertyMetadata(typeof(RoundButton)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }


    }

}
