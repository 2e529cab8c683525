using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace RealPresenceDesktop.Utilities.Animation.Double
{
    /// <summary>
    /// Animations of double-valued properties of views.
    /// </summary>
    public static class AnimationUtils
    {
        /// <summary>
        /// Animates element's Opacity from its current value to toValue in durationMs
        /// milliseconds; completed (may be null) runs when the animation ends. With a storyboard
        /// the animation is only added to it, targeted at element, and the caller begins the
        /// storyboard; without one it starts on element at once. args (may be null) is carried on
        /// the animation as RPDDoubleAnimation.Args.
        /// </summary>
        public static void ChangeOpacity(UIElement element, double toValue, EventHandler completed,
            Storyboard storyboard, double durationMs, Dictionary<string, object> args)
        {
            RPDDoubleAnimation animation = new RPDDoubleAnimation();
            animation.To = toValue;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(durationMs));
            animation.Args = args;
            if (completed != null)
            {
                animation.Completed += completed;
            }

            if (storyboard != null)
            {
                Storyboard.SetTarget(animation, element);
                Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(animation);
            }
            else
            {
                element.BeginAnimation(UIElement.OpacityProperty, animation);
            }
        }
    }
}
